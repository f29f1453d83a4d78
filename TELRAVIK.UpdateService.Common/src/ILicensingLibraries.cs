namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Result of asking whether remote administration is allowed. ServerDown is kept separate from
    /// Disabled so that an unreachable server is not treated as an explicit refusal.
    /// </summary>
    public enum RemoteAdminMode
    {
        /// <summary>
        /// Zero is Enabled, so a default-initialized value reads as enabled.
        /// </summary>
        Enabled = 0,
        /// <summary>
        /// Remote administration is explicitly turned off.
        /// </summary>
        Disabled = 1,
        /// <summary>
        /// The state could not be determined because the server did not answer.
        /// </summary>
        ServerDown = 2
    }

    /// <summary>
    /// Access to the licensing library's remote-administration setting.
    /// </summary>
    public interface ILicensingLibraries
    {
        /// <summary>
        /// Returns whether remote administration of Update Service is enabled.
        /// </summary>
        RemoteAdminMode UpdateServiceRemoteEnabled();
    }
}
