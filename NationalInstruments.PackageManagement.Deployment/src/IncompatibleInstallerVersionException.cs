using NationalInstruments.PackageManagement.Core;
using System;
using System.Linq;

namespace NationalInstruments.PackageManagement.Deployment
{
    /// <summary>
    /// An exception that is thrown when the installer version is not compatible with the arguments that were attempted.
    /// </summary>
    public class IncompatibleInstallerVersionException : NIPkgException
    {
        /// <summary>
        /// Constructs an IncompatibleInstallerVersionException with the version of the incompatible installer and the packageManager.
        /// </summary>
        /// <param name="installerVersion">The version of the incompatible installer</param>
        /// <param name="packageManager">The PackageManager used to decode the Error Code error message.</param>
        /// <param name="innerExceptions">The exceptions that caused this exception.</param>
        public IncompatibleInstallerVersionException(Version installerVersion, PackageManager packageManager, params Exception[] innerExceptions)
            : base(NIPkgResult.IncompatibleInstallerVersion, packageManager, Enumerable.Empty<string>(), innerExceptions)
        {
            // The version is kept as a property because the base message takes no format
            // arguments, so callers can only read it from here.
            InstallerVersion = installerVersion;
        }
        /// <summary>
        /// Stores the installer version
        /// </summary>
        public Version InstallerVersion { get; }
    }
}
