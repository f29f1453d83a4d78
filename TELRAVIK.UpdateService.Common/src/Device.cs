using System.Text;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Device class wraps a System Device.
    /// </summary>
    public class Device
    {
        //The itemuri of this device
        public string ItemUri { get; protected set; }

        //Whether the device is physically present or not
        public bool IsPresent { get; protected set; }

        //The device model name
        public string ModelName { get; protected set; }

        //The device model number
        public string ModelNumber { get; protected set; }

        //Whether the device supports firmware updates through the calls to system API
        public bool SupportsFirmwareUpdates { get; protected set; }

        //The firmware version
        public FirmwareRevision FirmwareRevision { get; protected set; }

        //The hardware version
        public string HardwareRevision { get; protected set; }

        //The bus type this device provides eg PCI-Express
        public string ProvidesBusType { get; protected set; }

        //The bus type this device connects to eg GigE
        public string ConnectsToBusType { get; protected set; }

        //Constructor to be run
        public Device(string uri, bool isPresent, string modelName, string modelNumber, bool supportsFirmwareUpdates, FirmwareRevision firmwareRevision, string hardwareRevision, string providesBus, string connectsBus)
        {
            this.ItemUri = uri;
            this.IsPresent = isPresent;
            this.ModelName = modelName;
            this.ModelNumber = modelNumber;
            this.SupportsFirmwareUpdates = supportsFirmwareUpdates;
            this.FirmwareRevision = firmwareRevision;
            this.HardwareRevision = hardwareRevision;
            this.ProvidesBusType = providesBus;
            this.ConnectsToBusType = connectsBus;
        }

        /// <summary>
        /// Keeps a Device from being created with none of its fields set.
        /// </summary>
        private Device()
        {
        }

        //Description for logging
        public string LogDescription
        {
            get
            {
                StringBuilder description = new StringBuilder();

                description.Append("ItemUri = ");
                description.Append(string.IsNullOrEmpty(this.ItemUri) ? "(none)" : this.ItemUri);
                description.Append("; IsPresent = ");
                description.Append(this.IsPresent);
                description.Append("; ModelName = ");
                description.Append(string.IsNullOrEmpty(this.ModelName) ? "(none)" : this.ModelName);
                description.Append("; ModelNumber = ");
                description.Append(string.IsNullOrEmpty(this.ModelNumber) ? "(none)" : this.ModelNumber);
                description.Append("; SupportsFirmwareUpdates = ");
                description.Append(this.SupportsFirmwareUpdates);
                description.Append("; FirmwareRevision = ");
                description.Append(FirmwareRevision.IsNullOrEmpty(this.FirmwareRevision) ? "(none)" : this.FirmwareRevision.ToString());
                description.Append("; HardwareRevision = ");
                description.Append(string.IsNullOrEmpty(this.HardwareRevision) ? "(none)" : this.HardwareRevision);
                description.Append("; ProvidesBusType = ");
                description.Append(string.IsNullOrEmpty(this.ProvidesBusType) ? "(none)" : this.ProvidesBusType);
                description.Append("; ConnectsBusType = ");
                description.Append(string.IsNullOrEmpty(this.ConnectsToBusType) ? "(none)" : this.ConnectsToBusType);

                return description.ToString();
            }
        }
    }
}
