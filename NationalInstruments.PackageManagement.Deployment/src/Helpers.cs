using System;
using System.Globalization;
using System.IO;

namespace NationalInstruments.PackageManagement.Deployment
{
    internal static class Helpers
    {
        private static string _longpathUncPrefix = @"\\?\UNC\";
        private static string _longpathPrefix = @"\\?\";

        /// <summary>
        /// Turns a feed path inside outputDir into a path starting with "..", e.g. C:\Out
        /// with C:\Out\Feeds\Pkg gives ..\Feeds\Pkg (case kept: file systems may be case-sensitive).
        /// </summary>
        public static string ToSuiteFileFeedRelativeFormat(string absoluteFeedPath, string outputDir)
        {
            if (string.IsNullOrEmpty(absoluteFeedPath))
            {
                throw new ArgumentException("Empty string", nameof(absoluteFeedPath));
            }

            if (string.IsNullOrEmpty(outputDir))
            {
                throw new ArgumentException("Empty string", nameof(outputDir));
            }

            // Long-path prefixes are dropped on both paths so their full names can be compared.
            var outputDirInfo = new DirectoryInfo(RemoveLongPathPrefixes(outputDir));
            var feedDirInfo = new DirectoryInfo(RemoveLongPathPrefixes(absoluteFeedPath));

            // A prefix test that must end at a folder boundary, so a sibling folder sharing the start of the name fails.
            if (!feedDirInfo.FullName.StartsWith(outputDirInfo.FullName, StringComparison.InvariantCultureIgnoreCase)
                || (feedDirInfo.FullName.Length > outputDirInfo.FullName.Length
                    && !outputDirInfo.FullName.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)
                    && feedDirInfo.FullName[outputDirInfo.FullName.Length] != Path.DirectorySeparatorChar))
            {
                throw new ArgumentException("The feed is not located in the specified output directory.", nameof(outputDir));
            }

            var relativeFeedPath = feedDirInfo.FullName.Substring(outputDirInfo.FullName.Length);

            return string.Format(CultureInfo.InvariantCulture, @"..{0}", relativeFeedPath);
        }

        private static string RemoveLongPathPrefixes(string path)
        {
            // The UNC form is tested first because it also begins with the shorter prefix.
            if (path.StartsWith(_longpathUncPrefix, StringComparison.InvariantCultureIgnoreCase))
            {
                return @"\\" + path.Substring(_longpathUncPrefix.Length);
            }
            if (path.StartsWith(_longpathPrefix, StringComparison.InvariantCultureIgnoreCase))
            {
                return path.Substring(_longpathPrefix.Length);
            }
            return path;
        }
    }
}
