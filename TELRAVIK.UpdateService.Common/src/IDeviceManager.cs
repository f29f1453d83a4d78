using System;
using System.Collections.Generic;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// The devices on this system whose firmware the update service can update.
    /// </summary>
    public interface IDeviceManager
    {
        event EventHandler<FirmwareUpdateProgressEventArgs> FirmwareUpdateProgressReported;

        IEnumerable<Device> Devices { get; }

        IEnumerable<Device> UpdateableDevices { get; }

        void PopulateDevices();

        void UpdateFirmware(Device device, string firmwarePath);
    }
}
