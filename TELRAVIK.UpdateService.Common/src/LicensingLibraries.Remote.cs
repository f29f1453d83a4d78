namespace TELRAVIK.UpdateService.Common
{
    public partial class LicensingLibraries
    {
        /// <summary>
        /// No remote administration is configured on this machine.
        /// </summary>
        public RemoteAdminMode UpdateServiceRemoteEnabled()
        {
            return RemoteAdminMode.Disabled;
        }
    }
}
