/*
 * Holds one installed distribution's id, version and language. The id text is wrapped in an
 * AstGuid and the version text is converted through VersionUtils.ConvertToVersion.
 */
namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// An installed distribution as MIFSystemUtility lists it.
    /// </summary>
    public class Distribution
    {
        public Distribution(string id, string version, string language)
        {
            Id = new AstGuid(id);
            Version = VersionUtils.ConvertToVersion(version, false);
            Language = language;
        }

        public AstGuid Id { get; private set; }

        public AstVersion Version { get; private set; }

        public string Language { get; private set; }
    }
}
