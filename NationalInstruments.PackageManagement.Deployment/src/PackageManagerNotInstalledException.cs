using NationalInstruments.PackageManagement.Core;
using System;
using System.Linq;

namespace NationalInstruments.PackageManagement.Deployment
{
    /// <summary>
    /// An exception that is thrown when there is no other version of Package Manager installed.
    /// </summary>
    public class PackageManagerNotInstalledException : NIPkgException
    {
        /// <summary>
        /// Constructs a PackageManagerNotInstalledException with an inner exception and a packageManager.
        /// </summary>
        /// <param name="packageManager">The PackageManager used to decode the Error Code error message.</param>
        /// <param name="innerExceptions">The exceptions that caused this exception.</param>
        public PackageManagerNotInstalledException(PackageManager packageManager, params Exception[] innerExceptions)
            : base(NIPkgResult.PackageManagerNotInstalled, packageManager, Enumerable.Empty<string>(), innerExceptions)
        {
        }
    }
}
