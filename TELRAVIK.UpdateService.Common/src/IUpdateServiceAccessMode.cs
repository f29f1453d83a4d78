namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Interface for providing access to Update Service settings
    /// </summary>
    public interface IUpdateServiceAccessMode
    {
        /// <summary>
        /// Checks that Update Service is enabled or not on this machine, always true except on LabVIEW RT machines
        /// </summary>
        /// <returns>
        /// true  Update Service is enabled.
        /// false  Update Service is disabled.
        /// </returns>
        bool IsEnabled();

        /// <summary>
        /// Returns the access mode for this machine
        /// </summary>
        AccessMode AccessMode { get; }

        /// <summary>
        /// Tells whether the trigger is enabled.
        /// </summary>
        bool IsTriggerEnabled { get; }
    }
}
