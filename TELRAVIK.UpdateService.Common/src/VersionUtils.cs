/*
 * Parses version strings into AstVersion, either rethrowing parse failures or, with throwException
 * false, turning empty or unparsable input into 0.0.
 */
namespace TELRAVIK.UpdateService.Common
{
    public static class VersionUtils
    {
        public static AstVersion ConvertToVersion(string version)
        {
            return ConvertToVersion(version, true);
        }
        
        public static AstVersion ConvertToVersion(string version, bool throwException)
        {
            if(string.IsNullOrEmpty(version) && !throwException)
            {
                return new AstVersion(0, 0);
            }

            // A dotless string such as 7 is passed on as 7.0.
            if (!string.IsNullOrEmpty(version) && !version.Contains("."))
            {
                version += ".0";
            }

            try
            {
                return new AstVersion(version);
            }
            catch
            {
                if (throwException)
                {
                    throw;
                }
            }

            return new AstVersion(0, 0);
        }
    }
}
