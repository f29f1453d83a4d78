using System;
using System.Collections.Generic;

namespace TELRAVIK.UpdateService.Common.Interfaces
{
   public interface IHardwareProvider
   {
      /// <summary>
      /// Raised by the <see cref="UpdateFirmware"/> method when the firmware update tool
      /// reports progress.
      /// </summary>
      event EventHandler<FirmwareUpdateProgressEventArgs> FirmwareUpdateProgressReported;

      IEnumerable<Device> LoadDevices();

      /// <summary>
      /// Subscribe to FirmwareUpdateProgressReported before calling this, or progress raised during
      /// the update is not received.
      /// </summary>
      void UpdateFirmware(Device device, string firmwarePath);
   }
}
