// Stand-in for the maker's System API device host (SysFramework), as 008 SystemApiHardwareProvider
// calls it: a plain host with no devices unless the file named by the environment variable
// SYSTEMAPI_DEVICES lists some. That file is UTF-8 text, one device per line, fields separated by
// TABs, lines starting with '#' ignored:
//
//   <itemUri> <modelName> <modelNumber> <firmwareRevision> <hardwareRevision> <supportsUpdate 0|1> <present 0|1> <providesBusType> <connectsToBusType> <simulated 0|1>
//
// modelNumber is a number; bus types are AttrBusType names (e.g. PXIe, USB); every listed device
// is the maker's product (IsProductNI). A firmware update (BeginFirmwareChange,
// UpdateFirmwareImageAsync, then CheckFirmwareStatus polls) reads the new revision from the
// image: a line "FirmwareRevision=<revision>" in it, else a version number in its file name. It
// reports UpdateInProgress at 25, 50 and 75 percent over three polls, then UpdateSuccessful at 100
// and writes the new revision into the device's line of the file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace NationalInstruments.Internal.SystemApi
{
    /// <summary>
    /// A session with the System API on a host.
    /// </summary>
    public class SysFramework : IDisposable
    {
        const int ItemNotExist = unchecked((int)0x80040375);
        const int FirmwareWrongState = unchecked((int)0x80040385);
        const int FirmwareBadImage = unchecked((int)0x80040387);
        const int ProgressStep = 25;

        readonly string host;
        string transactionId;
        string updatingUri;
        string newRevision;
        int percentComplete;

        /// <summary>
        /// This stub uses the host only in error messages, and every session reads the same local
        /// devices file; the real System API opens its session with the system on the named host.
        /// </summary>
        public SysFramework(string host)
        {
            this.host = host;
        }

        static string DevicesFile => Environment.GetEnvironmentVariable("SYSTEMAPI_DEVICES");

        public List<PropertyBag> SearchForItemsAndProperties(PropertyBag criteria, FilterMode mode)
        {
            return ReadDevices()
                .Where(device => criteria.Values.All(c => Equals(device.GetPropertyOrDefault(c.Key, null), c.Value)))
                .Select(device =>
                {
                    var found = new PropertyBag();
                    found.SetProperty(AttributeTag.ItemURI, device.Values[AttributeTag.ItemURI], true);
                    foreach (AttributeTag tag in criteria.Values.Keys)
                    {
                        found.SetProperty(tag, device.Values[tag], true);
                    }

                    return found;
                })
                .ToList();
        }

        public void PopulateOrRefreshProperties(PropertyBag bag, bool refresh, IEnumerable<int> attributes)
        {
            PropertyBag device = FindDevice((string)bag.GetPropertyOrDefault(AttributeTag.ItemURI, string.Empty));
            foreach (AttributeTag tag in attributes.Cast<AttributeTag>())
            {
                if (device.Values.TryGetValue(tag, out object value))
                {
                    bag.SetProperty(tag, value, true);
                }
            }
        }

        public string BeginFirmwareChange(string itemUri, bool exclusive, int timeout)
        {
            PropertyBag device = FindDevice(itemUri);
            if (transactionId != null || !(bool)device.Values[AttributeTag.FirmwareSupportUpdate])
            {
                throw new SysApiException("The device cannot take a firmware change now: " + itemUri, FirmwareWrongState);
            }

            transactionId = Guid.NewGuid().ToString("B");
            updatingUri = itemUri;
            return transactionId;
        }

        public void UpdateFirmwareImageAsync(string itemUri, string transaction, bool autoReboot, string imageName, Stream image)
        {
            if (transaction != transactionId || itemUri != updatingUri || newRevision != null)
            {
                throw new SysApiException("No firmware change was begun for " + itemUri, FirmwareWrongState);
            }

            string text = new StreamReader(image, Encoding.UTF8).ReadToEnd();
            Match inImage = Regex.Match(text, @"^FirmwareRevision=(\S+)", RegexOptions.Multiline);
            Match inName = Regex.Match(imageName ?? string.Empty, @"\d+(\.\d+)+");
            newRevision = inImage.Success ? inImage.Groups[1].Value : inName.Success ? inName.Value : null;
            if (newRevision == null)
            {
                throw new SysApiException("The firmware image names no revision: " + imageName, FirmwareBadImage);
            }

            percentComplete = 0;
        }

        public FirmwareStatus CheckFirmwareStatus(string itemUri, out int percent, out string currentStatus)
        {
            if (itemUri != updatingUri || newRevision == null)
            {
                throw new SysApiException("No firmware update is running on " + itemUri, FirmwareWrongState);
            }

            percentComplete = Math.Min(100, percentComplete + ProgressStep);
            percent = percentComplete;
            if (percentComplete < 100)
            {
                currentStatus = "Writing firmware " + newRevision;
                return FirmwareStatus.UpdateInProgress;
            }

            WriteRevision(itemUri, newRevision);
            currentStatus = "Firmware " + newRevision + " written";
            transactionId = updatingUri = newRevision = null;
            return FirmwareStatus.UpdateSuccessful;
        }

        public void Dispose()
        {
        }

        PropertyBag FindDevice(string itemUri)
        {
            return ReadDevices().FirstOrDefault(d => (string)d.Values[AttributeTag.ItemURI] == itemUri)
                ?? throw new SysApiException("No such device on " + host + ": " + itemUri, ItemNotExist);
        }

        static IEnumerable<string[]> ReadLines()
        {
            string file = DevicesFile;
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return Enumerable.Empty<string[]>();
            }

            return File.ReadAllLines(file)
                .Where(line => line.Trim().Length > 0 && !line.StartsWith("#"))
                .Select(line => line.Split('\t'));
        }

        static List<PropertyBag> ReadDevices()
        {
            var devices = new List<PropertyBag>();
            foreach (string[] fields in ReadLines())
            {
                string Field(int index) => index < fields.Length ? fields[index].Trim() : string.Empty;
                var device = new PropertyBag();
                device.SetProperty(AttributeTag.ItemURI, Field(0), true);
                device.SetProperty(AttributeTag.ModelName, Field(1), true);
                device.SetProperty(AttributeTag.ModelNumber, uint.TryParse(Field(2), out uint number) ? number : 0U, true);
                device.SetProperty(AttributeTag.FirmwareRevision, Field(3), true);
                device.SetProperty(AttributeTag.HardwareRevision, Field(4), true);
                device.SetProperty(AttributeTag.FirmwareSupportUpdate, Field(5) == "1", true);
                device.SetProperty(AttributeTag.IsPresentStatus, Field(6) == "0" ? 0 : 1, true);
                device.SetProperty(AttributeTag.ProvidesBusType, (uint)BusType(Field(7)), true);
                device.SetProperty(AttributeTag.ConnectsToBusType, (uint)BusType(Field(8)), true);
                device.SetProperty(AttributeTag.SimulatedVirtual, Field(9) == "1", true);
                device.SetProperty(AttributeTag.IsProductNI, true, true);
                devices.Add(device);
            }

            return devices;
        }

        static AttrBusType BusType(string name)
        {
            return Enum.TryParse(name, true, out AttrBusType type) ? type : AttrBusType.None;
        }

        static void WriteRevision(string itemUri, string revision)
        {
            string[] lines = File.ReadAllLines(DevicesFile);
            for (int i = 0; i < lines.Length; i++)
            {
                string[] fields = lines[i].Split('\t');
                if (!lines[i].StartsWith("#") && fields[0].Trim() == itemUri && fields.Length > 3)
                {
                    fields[3] = revision;
                    lines[i] = string.Join("\t", fields);
                }
            }

            File.WriteAllLines(DevicesFile, lines);
        }
    }
}
