/*
 * Event payload describing firmware update progress: description and details text, a percentage,
 * and flags for completion, error, a reboot in progress and a required reboot. Every value is
 * fixed at construction through private setters, so handlers cannot change what the sender
 * reported.
 */
using System;

namespace TELRAVIK.UpdateService.Common
{
    public class FirmwareUpdateProgressEventArgs : EventArgs
    {
        public string Description { get; private set; }
        public string Details { get; private set; }
        public int PercentComplete { get; private set; }
        public bool IsComplete { get; private set; }
        public bool IsError { get; private set; }
        public bool Rebooting { get; private set; }
        public bool RebootRequired { get; private set; }

        public FirmwareUpdateProgressEventArgs(
            string description, 
            string details, 
            int percentComplete, 
            bool isComplete, 
            bool isError, 
            bool rebooting, 
            bool rebootRequired)
        {
            Description = description;
            Details = details;
            PercentComplete = percentComplete;
            IsComplete = isComplete;
            IsError = isError;
            Rebooting = rebooting;
            RebootRequired = rebootRequired;
        }
    }
}
