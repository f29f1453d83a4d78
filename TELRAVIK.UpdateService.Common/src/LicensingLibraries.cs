namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// This class manages the licensing library
    /// </summary>
    public partial class LicensingLibraries : ILicensingLibraries
    {
    }
}
