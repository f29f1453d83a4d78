using NationalInstruments.PackageManagement.Core;
using System;
using System.Linq;

namespace NationalInstruments.PackageManagement.Deployment
{
    /// <summary>
    /// An exception that is thrown when the installer is not a valid packaging installer.
    /// </summary>
    public class InvalidInstallerException : NIPkgException
    {
        /// <summary>
        /// Constructs an InvalidInstallerException with an inner exception and a packageManager.
        /// </summary>
        /// <param name="packageManager">The PackageManager used to decode the Error Code error message.</param>
        /// <param name="innerExceptions">The exceptions that caused this exception.</param>
        public InvalidInstallerException(PackageManager packageManager, params Exception[] innerExceptions)
            : base(NIPkgResult.InvalidInstaller, packageManager, Enumerable.Empty<string>(), innerExceptions)
        {
        }
    }
}
