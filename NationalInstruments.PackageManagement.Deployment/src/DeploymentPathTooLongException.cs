using NationalInstruments.PackageManagement.Core;
using System;
using System.Globalization;

namespace NationalInstruments.PackageManagement.Deployment
{
    /// <summary>
    /// An exception returned when the calculated path lengths result in any single path being too long.
    /// </summary>
    public class DeploymentPathTooLongException : NIPkgException
    {
        /// <summary>
        /// Constructs a DeploymentPathTooLongException.
        /// </summary>
        /// <param name="maxTotalPathLength">The max path length of all of the paths added together in the feed source.</param>
        /// <param name="path">The path that was too long.</param>
        /// <param name="packageManager">The PackageManager used to decode the Error Code error message.</param>
        /// <param name="innerExceptions">The exceptions that caused this exception.</param>
        public DeploymentPathTooLongException(int maxTotalPathLength, string path, PackageManager packageManager, params Exception[] innerExceptions)
            : base(NIPkgResult.DeploymentPathTooLong, packageManager, new[] {maxTotalPathLength.ToString(CultureInfo.InvariantCulture), path}, innerExceptions)
        {
        }
    }
}
