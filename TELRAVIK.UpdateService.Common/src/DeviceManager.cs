/*
 * Finds hardware devices and starts firmware updates through a provider that is loaded by
 * reflection only when the registry reports a new enough system API. The constructor reads that
 * version, records it in statistics, and loads and instantiates the first concrete
 * IHardwareProvider type from the named assembly. Any failure is reported rather than thrown,
 * which leaves the provider null. PopulateDevices then refills the shared device list with only
 * the usable devices. The event accessors and UpdateFirmware forward to the provider and do
 * nothing when it is null.
 */
using System;
using System.Reflection;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using TELRAVIK.UpdateService.Common.Interfaces;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Class to handle all communication with devices for finding devices and updating device firmware.
    /// </summary>
    public class DeviceManager : IDeviceManager
    {
        //Minimum version of the System API required to load the provider
        static readonly AstVersion SystemApiVersionMin = new AstVersion(17, 5, 0);

        /// <summary>
        /// Registry value name under the system API key that holds the installed version.
        /// </summary>
        const string SystemApiVersionKey = "Version";

        //List of devices this class is aware of
        List<Device> devices;

        IContext context;

        /// <summary>
        /// Set only in the constructor. Null means the system API is missing, too old or failed to
        /// load, and every member then degrades to a no-op or an empty result.
        /// </summary>
        IHardwareProvider systemApiProvider;

        /// <summary>
        /// Constructor
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exception will be logged and reported")]
        public DeviceManager(IContext context)
        {
            RefUtils.Validate(context, nameof(context));
            this.context = context;

            devices = new List<Device>();
            systemApiProvider = null;

            try
            {
                // A null Registry makes this call throw, and the general catch below then reports
                // the error and leaves the provider null.
                string systemApiProviderVersion = context?.Registry.GetRegistryKey(true, RegistryUtils.USRegKey.SystemApi, SystemApiVersionKey, string.Empty);
                AstVersion systemApiProviderVersionCast;
                // An empty or unparsable value becomes MinValue, so a non-empty but malformed
                // version falls into the "too old" branch below.
                if (!AstVersion.TryParse(systemApiProviderVersion, out systemApiProviderVersionCast))
                {
                    systemApiProviderVersionCast = AstVersion.MinValue;
                }
                // The flag records whether any version string was found, separately from the
                // parsed value.
                context.Statistics?.LogSystemApiVersion(!string.IsNullOrEmpty(systemApiProviderVersion), systemApiProviderVersionCast.ToString());

                if (string.IsNullOrEmpty(systemApiProviderVersion))
                {
                    Record.Log(context.Logger, "DeviceFinder.DeviceFinder", "SystemAPI not registered");
                }
                else
                {
                    if (systemApiProviderVersionCast < SystemApiVersionMin)
                    {
                        Record.Log(context.Logger, "DeviceFinder.DeviceFinder", "SystemAPI version less than {0}", SystemApiVersionMin.ToString());
                    }
                    else
                    {
                        Record.Log(context.Logger, "DeviceFinder.DeviceFinder", "SystemAPI version is {1} or later. Assembly can be loaded. (Version={0})", systemApiProviderVersionCast.ToString(), SystemApiVersionMin.ToString());

                        // Loading by display name; a missing assembly throws and ends in the
                        // general catch.
                        var providerAssemblyName = Assembly.Load("niussapi");

                        // Takes the first non-abstract class implementing IHardwareProvider. If
                        // there is none, the null type makes CreateInstance throw, which is also
                        // caught. The chosen type needs a constructor accepting the context.
                        Type providerType = providerAssemblyName.GetTypes()
                                            .Where(type => type.IsClass && !type.IsAbstract && typeof(IHardwareProvider).IsAssignableFrom(type))
                                            .FirstOrDefault();
                        systemApiProvider = (IHardwareProvider)Activator.CreateInstance(providerType, this.context);
                    }
                }
            }
            catch (ReflectionTypeLoadException e)
            {
                Record.ReportError(context.Report, ErrorCode.DeviceFinder_PopulateDevicesFailed, "DeviceFinder constructor", false, e, "Creating instance of SysFramework failed.");
                // GetTypes throws this exception when some types fail to load, and each inner
                // loader exception is reported on its own.
                foreach (var loaderException in e.LoaderExceptions)
                {
                    Record.ReportError(context.Report, ErrorCode.DeviceFinder_PopulateDevicesFailed, "DeviceFinder constructor", false, loaderException, "Loading type failed.");
                }
            }
            catch (Exception e)
            {
                Record.ReportError(context.Report, ErrorCode.DeviceFinder_PopulateDevicesFailed, "DeviceFinder constructor", false, e, "Creating instance of SysFramework failed.");
            }
        }

        public event EventHandler<FirmwareUpdateProgressEventArgs> FirmwareUpdateProgressReported
        {
            add
            {
                // Handlers added while the provider is null are discarded, not queued, so
                // subscribing later has no effect.
                if (this.systemApiProvider != null)
                {
                    this.systemApiProvider.FirmwareUpdateProgressReported += value;
                }
            }
            remove
            {
                if (this.systemApiProvider != null)
                {
                    this.systemApiProvider.FirmwareUpdateProgressReported -= value;
                }
            }
        }

        public IEnumerable<Device> Devices
        {
            get
            {
                // Returns the live list, so a later PopulateDevices call changes what an earlier
                // caller sees.
                return this.devices;
            }
        }

        /// <summary>
        /// Gets the list of devices in the property Devices that support firmware updates
        /// </summary>
        public IEnumerable<Device> UpdateableDevices
        {
            // The filter runs lazily at each enumeration, so it always reflects the list's current
            // contents.
            get { return this.devices.Where(d => d.SupportsFirmwareUpdates); }
        }
        
        /// <summary>
        /// Uses systemapi to find all devices on the host machine to populate the list Devices in this class.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exception will be logged and reported")]
        public void PopulateDevices()
        {
            try
            {
                // Clearing first keeps repeated calls from duplicating devices. If loading throws
                // partway, the list keeps the devices added before the failure.
                devices.Clear();
                // A null provider gives an empty sequence, leaving the list empty.
                foreach (Device device in this.systemApiProvider?.LoadDevices() ?? Enumerable.Empty<Device>())
                {
                    // A device is kept only if it is present, has an ItemUri, has a firmware or a
                    // hardware revision, and has a model name or a model number. The checks run in
                    // that order and only the first failing one is logged.
                    if (!device.IsPresent)
                    {
                        Record.Log(context.Logger, "DeviceManager.PopulateDevices", "SystemAPI returned a device that is not present. This device cannot be used.");
                    }
                    else if (string.IsNullOrEmpty(device.ItemUri))
                    {
                        Record.Log(context.Logger, "DeviceManager.PopulateDevices", "SystemAPI returned a device that does not have an ItemUri. This device cannot be used.");
                    }
                    else if (FirmwareRevision.IsNullOrEmpty(device.FirmwareRevision) && string.IsNullOrEmpty(device.HardwareRevision))
                    {
                        Record.Log(context.Logger, "DeviceManager.PopulateDevices", "SystemAPI returned a device that does not have a FirmwareRevision or HardwareRevision. This device cannot be used.");
                    }
                    else if (string.IsNullOrEmpty(device.ModelName) && string.IsNullOrEmpty(device.ModelNumber))
                    {
                        Record.Log(context.Logger, "DeviceManager.PopulateDevices", "SystemAPI returned a device that does not have a ModelName or ModelNumber. This device cannot be used.");
                    }
                    else
                    {
                        Record.Log(context.Logger, "DeviceManager.PopulateDevices", "Found a device.");
                        devices.Add(device);
                    }
                    // Every returned device is described in the log, whether accepted or rejected.
                    Record.Log(context.Logger, "DeviceManager.PopulateDevices", device.LogDescription);
                }
            }
            catch (Exception e)
            {
                Record.ReportError(context.Report, ErrorCode.DeviceFinder_PopulateDevicesFailed, "DeviceFinder.PopulateDevices", false, e, "Unable to call System API to populate devices.");
            }
        }

        /// <summary>
        /// Uses systemapi to start firmware update on the passed in device.
        /// Should only be called on devices from UpdateableDevices.
        /// </summary>
        /// <param name="device">a device from the UpdateableDevices property in this class.</param>
        /// <param name="firmwarePath">path to the firmware to use in the update of device.</param>
        public void UpdateFirmware(Device device, string firmwarePath)
        {
            RefUtils.Validate(device, nameof(device));
            // Only the device is validated; the firmware path goes to the provider unchecked.
            // Without a provider the call does nothing.
            this.systemApiProvider?.UpdateFirmware(device, firmwarePath);
        }
    }
}
