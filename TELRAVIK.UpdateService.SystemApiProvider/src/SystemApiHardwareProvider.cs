using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Internal.SystemApi;
using TELRAVIK.UpdateService.Common;
using TELRAVIK.UpdateService.Common.Interfaces;

namespace TELRAVIK.UpdateService.SystemApiProvider
    {
    /// <summary>
    /// This class provides an implementation of the IHardwareProvider interface, and exposes facilities for communication between the generic Update Service and System API.
    /// </summary>
    public class SystemApiHardwareProvider : IHardwareProvider
        {
        private IContext context;

        /// <summary>
        /// This constructor instantiates a SystemApiHardwareProvider.
        /// </summary>
        /// <param name="context"></param>
        public SystemApiHardwareProvider(IContext context)
            {
            // The constructor rejects a null context because LoadDevices reports per-device errors
            // through context.Report.
            RefUtils.Validate(context, nameof(context));

            this.context = context;
            }

        /// <summary>
        /// This event handler will be raised periodically during firmware updates, to report progress.
        /// </summary>
        public event EventHandler<FirmwareUpdateProgressEventArgs> FirmwareUpdateProgressReported;

        // ============================== Device Discovery ==============================

        /// <summary>
        /// These API attributes are required to instantiate a Device object, and will be queried as a group after property bag searches.
        /// </summary>
        private static IEnumerable<AttributeTag> RequiredAttributeTags
            {
            // This is an iterator, so each access yields a fresh sequence. The order only matters
            // to the query and not to the Device constructor.
            get
                {
                // NOTE: keep this list in sync with the constructors for Device!
                yield return AttributeTag.IsPresentStatus;
                yield return AttributeTag.FirmwareSupportUpdate;
                yield return AttributeTag.FirmwareRevision;
                yield return AttributeTag.HardwareRevision;
                yield return AttributeTag.ModelName;
                yield return AttributeTag.ModelNumber;
                yield return AttributeTag.ProvidesBusType;
                yield return AttributeTag.ConnectsToBusType;
                }
            }

        /// <summary>
        /// This method searches for and creates device objects which represent any supported devices found in the system.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Device> LoadDevices()
            {
            try
                {
                using (SysFramework sysFramework = new SysFramework("localhost"))
                    {
                    PropertyBag criteriaBag = new PropertyBag();

                    // search for TELRAVIK Hardware
                    criteriaBag.SetProperty(AttributeTag.IsProductNI, true, true);

                    // eliminate any simulated/virtual devices
                    criteriaBag.SetProperty(AttributeTag.SimulatedVirtual, false, true);

                    List<PropertyBag> matches = sysFramework.SearchForItemsAndProperties(criteriaBag, FilterMode.MatchLimitedToSpecified);

                    // instantiate Device objects for each value, and add them to the list
                    List<Device> devices = new List<Device>();

                    foreach (var bag in matches)
                        {
                        // A SysApiException for one device is reported and that device is left
                        // out. The remaining matches are still processed.
                        try
                            {
                            // pass in the list of required attributes
                            sysFramework.PopulateOrRefreshProperties(bag, false, RequiredAttributeTags.Select(a => (int)a));

                            // When the attribute is missing, the default of 1 treats the device as
                            // present. Any nonzero value also counts as present.
                            bool present = (int)bag.GetPropertyOrDefault(AttributeTag.IsPresentStatus, 1) != 0;
                            // ItemURI is not among the required attributes. When it is absent, the
                            // device is built with an empty URI, and UpdateFirmware later passes
                            // that URI to every SystemAPI call.
                            string itemUri = (string)bag.GetPropertyOrDefault(AttributeTag.ItemURI, string.Empty);

                            // stats
                            bool supportsUpdate = (bool)bag.GetPropertyOrDefault(AttributeTag.FirmwareSupportUpdate, false);
                            FirmwareRevision firmwareRev = new FirmwareRevision((string)bag.GetPropertyOrDefault(AttributeTag.FirmwareRevision, string.Empty));
                            string hardwareRev = (string)bag.GetPropertyOrDefault(AttributeTag.HardwareRevision, string.Empty);
                            string modelName = (string)bag.GetPropertyOrDefault(AttributeTag.ModelName, string.Empty);

                            // The default is boxed as uint so that the (uint) unbox succeeds when
                            // the property is missing. A plain 0 would box as int and the cast
                            // would throw.
                            uint modelNumber = (uint)bag.GetPropertyOrDefault(AttributeTag.ModelNumber, (uint)0);
                            // A model number of 0, whether reported or defaulted, becomes an empty
                            // string, so callers cannot tell the two cases apart.
                            string modelNumString = modelNumber == 0 ? string.Empty : StringUtils.ToStringInvariant(modelNumber);

                            // The boxed value must be unboxed as uint before it can become
                            // AttrBusType, and the default must be 0U rather than 0, because
                            // unboxing a boxed int as uint throws InvalidCastException.
                            AttrBusType providesBusType = (AttrBusType)(int)(uint)bag.GetPropertyOrDefault(AttributeTag.ProvidesBusType, 0U);
                            AttrBusType connectsToBusType = (AttrBusType)(int)(uint)bag.GetPropertyOrDefault(AttributeTag.ConnectsToBusType, 0U);

                            devices.Add(new Device(itemUri, present, modelName, modelNumString, supportsUpdate, firmwareRev, hardwareRev, providesBusType.ToString(), connectsToBusType.ToString()));
                            }
                        catch (SysApiException sae)
                            {
                            Record.ReportError(context.Report, ErrorCode.LoadDevicesPropertyBagError, "SystemApiHardwareProvider.LoadDevices", false, null, "SystemAPI returned an error while getting device info from the property bag: {0}", GetSysApiExceptionDescription(sae));
                            }
                        }

                    // This is empty when nothing matches or every match failed. It is never null.
                    return devices;
                    }
                }
            catch (SysApiException sae)
                {
                // Only SysApiException is wrapped here. Any other exception, including one raised
                // by Device, propagates unchanged.
                throw new UpdateServiceException(ErrorType.SystemApi, "SystemAPI returned an error loading the property bags: {0}", GetSysApiExceptionDescription(sae));
                }
            }

        // ============================== Update Firmware ==============================

        /// <summary>
        /// This method causes the specified firmware image to be written to the specified device.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="firmwarePath"></param>
        public void UpdateFirmware(Device device, string firmwarePath)
            {
            RefUtils.Validate(device, nameof(device));
            RefUtils.Validate(firmwarePath, nameof(firmwarePath));
            // A missing file is reported before any firmware change is begun on the device.
            if (!System.IO.File.Exists(firmwarePath))
                {
                throw new System.IO.FileNotFoundException("The specified firmware file could not be located", firmwarePath);
                }

            try
                {
                using (SysFramework sysFramework = new SysFramework("localhost"))
                    {
                    // begin change
                    string transactionID = sysFramework.BeginFirmwareChange(device.ItemUri, true, 0);
                    // The stream stays open until polling ends, so the write started below can
                    // keep reading from it.
                    using (System.IO.FileStream fileStream = System.IO.File.OpenRead(firmwarePath))
                        {
                        // update the firmware image
                        sysFramework.UpdateFirmwareImageAsync(device.ItemUri, transactionID, true, System.IO.Path.GetFileName(firmwarePath), fileStream);

                        int percentComplete = 0;
                        string currentStatus = string.Empty;
                        // This initial value is never tested. The do-while always runs at least
                        // once and overwrites it.
                        FirmwareStatus status = FirmwareStatus.UpdateFailed;

                        // The loop has no time limit. It ends only when IsDone returns true or an
                        // exception escapes.
                        do
                            {
                            // Each status check waits 100 ms first, so a finished update is seen
                            // at least 100 ms after it starts.
                            UIUtils.ThreadSleep(100); // arbitrary
                            status = sysFramework.CheckFirmwareStatus(device.ItemUri, out percentComplete, out currentStatus);

                            if (FirmwareUpdateProgressReported != null)
                                {
                                FirmwareUpdateProgressEventArgs eventArgs = new FirmwareUpdateProgressEventArgs(status.ToString(),
                                    currentStatus,
                                    percentComplete,
                                    IsDone(status),
                                    IsError(status),
                                    IsRebooting(status),
                                    IsRebootRequired(status));

                                // Handlers run synchronously on this thread, so a slow handler
                                // delays the next status check. An exception from a handler is not
                                // wrapped below.
                                FirmwareUpdateProgressReported(this, eventArgs);
                                }
                            }
                        while (!IsDone(status));
                        }
                    }
                }
            catch (SysApiException sae)
                {
                throw new UpdateServiceException(ErrorType.SystemApi, "SystemAPI returned an error performing a firmware update: {0}", GetSysApiExceptionDescription(sae));
                }
            }

        // ============================== Helpers ==============================

        /// <summary>
        /// In the context of update status, this method indicates whether or not an update or query has concluded.
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        protected static bool IsDone(FirmwareStatus status)
            {
            switch (status)
                {
                // Reboot states count as finished, so the method returns without waiting for the
                // device to come back. Callers learn of the reboot from the rebooting and
                // reboot-required flags in the last event.
                case FirmwareStatus.AllUpdatesFailed:
                case FirmwareStatus.QueryCompleted:
                case FirmwareStatus.RebootingOnFailure:
                case FirmwareStatus.RebootingToApplyUpdate:
                case FirmwareStatus.RebootRequired:
                case FirmwareStatus.UpdateFailed:
                case FirmwareStatus.UpdateSuccessful:
                    return true;

                case FirmwareStatus.QueryInProgress:
                case FirmwareStatus.ReadyToUpdate:
                case FirmwareStatus.UpdateInProgress:
                    return false;

                default:
                    // Any status not listed above ends polling when its numeric value is zero or
                    // more. Negative values keep the loop running.
                    return status >= 0;
                }
            }

        /// <summary>
        /// In the context of update status, this method indicates whether or not an error has occurred.
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        protected static bool IsError(FirmwareStatus status)
            {
            // RebootingOnFailure is both done and an error, so a device rebooting after a failure
            // ends the update as failed.
            return status == FirmwareStatus.AllUpdatesFailed // this could occur in response to a QueryFirmware call, or during an update, and it means no supported update is present
                || status == FirmwareStatus.RebootingOnFailure // any time we hit a soft failure during an update, we reboot
                || status == FirmwareStatus.UpdateFailed; // hard failure
            }

        /// <summary>
        /// In the context of update status, this method indicates whether or not the device is rebooting.
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        protected static bool IsRebooting(FirmwareStatus status)
            {
            // Only a reboot that applies the update counts here. RebootingOnFailure is reported
            // through IsError instead.
            return status == FirmwareStatus.RebootingToApplyUpdate;
            }

        /// <summary>
        /// In the context of update status, this method indicates whether or not an update will not be applied until the device is power-cycled or reset.
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        protected static bool IsRebootRequired(FirmwareStatus status)
            {
            return status == FirmwareStatus.RebootRequired;
            }

        /// <summary>
        /// These constants convert an SystemApi error code to a string which can be displayed.
        /// </summary>
        private static readonly Dictionary<int, string> SysApiErrorCodeNames = new Dictionary<int, string>
            {
                {unchecked((int)0x80040379), "E_SYSAPI_CALLBACK_INSTALLED" },
                {unchecked((int)0x80040381), "E_SYSAPI_CANCELLED" },
                {unchecked((int)0x80004005), "E_SYSAPI_FAIL" },
                {unchecked((int)0x80040387), "E_SYSAPI_FIRMWARE_BAD_IMAGE" },
                {unchecked((int)0x80040388), "E_SYSAPI_FIRMWARE_BAD_VERSION" },
                {unchecked((int)0x80040389), "E_SYSAPI_FIRMWARE_OLDER_VERSION" },
                {unchecked((int)0x80040386), "E_SYSAPI_FIRMWARE_WRONG_ITEM" },
                {unchecked((int)0x80040385), "E_SYSAPI_FIRMWARE_WRONG_STATE" },
                {unchecked((int)0x80040376), "E_SYSAPI_INV_MODE" },
                {unchecked((int)0x80040375), "E_SYSAPI_ITEM_NOT_EXIST" },
                {unchecked((int)0x80040383), "E_SYSAPI_ITEM_NOT_PRESENT" },
                {unchecked((int)0x80040384), "E_SYSAPI_ITEM_SIMULATED" },
                {unchecked((int)0x8004037b), "E_SYSAPI_NAME_COLLISION" },
                {unchecked((int)0x8004037e), "E_SYSAPI_NAME_HAS_DEPENDENCIES" },
                {unchecked((int)0x8004037a), "E_SYSAPI_NAME_SYNTAX" },
                {unchecked((int)0x8004037c), "E_SYSAPI_NO_TAG_VALIDATED" },
                {unchecked((int)0x80040378), "E_SYSAPI_NOT_INSTALLED" },
                {unchecked((int)0x80004001), "E_SYSAPI_NOTIMPL" },
                {unchecked((int)0x80004003), "E_SYSAPI_POINTER" },
                {unchecked((int)0x80040370), "E_SYSAPI_PROP_MISMATCH" },
                {unchecked((int)0x80040371), "E_SYSAPI_PROP_NOT_EXIST" },
                {unchecked((int)0x80040377), "E_SYSAPI_REFRESH_PENDING" },
                {unchecked((int)0x80040382), "E_SYSAPI_RESPONSE_SYNTAX" },
                {unchecked((int)0x80040420), "E_SYSAPI_TIMEOUT" },
                {unchecked((int)0x80040374), "E_SYSAPI_URI_EXPERT_NOT_EXIST" },
                {unchecked((int)0x80040372), "E_SYSAPI_URI_ILLEGAL_SYNTAX" },
                {unchecked((int)0x80040373), "E_SYSAPI_URI_TARGET_NOT_EXIST" },
                {unchecked((int)0x8004037d), "E_SYSAPI_URI_UNAUTHORIZED" },
                {unchecked((int)0x80040380), "E_SYSAPI_VALIDATION_INCONSISTENT" },
                {unchecked((int)0x8004037f), "E_SYSAPI_VALIDATION_VALUE" },
                {unchecked((int)0x80070057), "E_SYSAPI_INVALIDARG" },
                {unchecked((int)0x8007000e), "E_SYSAPI_OUTOFMEMORY" },
                {unchecked((int)0x8000ffff), "E_SYSAPI_UNEXPECTED" },
            };

        /// <summary>
        /// This helper method returns a formatted string describing a SystemAPI exception.
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        private static string GetSysApiExceptionDescription(SysApiException exception)
            {
            // A null exception yields a fixed message, so the error paths never fail while
            // describing an error.
            if (exception == null)
                {
                return "Exception is null";
                }
            string errorCodeName;
            // TryGetValue leaves errorCodeName null for unknown codes, and the check below
            // replaces that null.
            SysApiErrorCodeNames.TryGetValue(exception.ErrorCode, out errorCodeName);
            if (string.IsNullOrEmpty(errorCodeName))
                {
                errorCodeName = "Unrecognized error code (check mxSystemApi.idl)";
                }
            // {0:X} prints the two's-complement bits of the negative int. For example, -2147467259
            // prints as 80004005 and matches the E_SYSAPI_FAIL key.
            return exception.Message + Environment.NewLine +
                   StringUtils.FormatInvariant("   SystemApi returned error code = {0:X} ({1})", exception.ErrorCode, errorCodeName);
            }
        }
    }
