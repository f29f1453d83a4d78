namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Interface for TELRAVIK Licensing Manager Client
    /// </summary>
    public interface INiLmClient
    {
        /// <summary>
        /// Returns whether Update Service is allowed to run or not on this machine.
        /// </summary>
        AccessMode IsUpdateServiceAllowed();
    }
}
