using System.Collections.Generic;
using System.Linq;

namespace TELRAVIK.UpdateService.Common.Types
{
    /// <summary>
    /// A package known to the package manager (installed, or an upgrade offered by a feed).
    /// </summary>
    public class Package
    {
        public Package(string name, string version, string architecture, string displayName, string displayVersion, string section,
            string description, string releaseNotes, ulong size, AstVersion compatibilityVersion, bool requiresImmediateReboot,
            bool requiresForceUpgrade, bool simulatedInstallFailed, IEnumerable<IncludedPackage> includedPackages)
        {
            Name = name;
            Version = version;
            Architecture = architecture;
            DisplayName = displayName;
            DisplayVersion = displayVersion;
            Section = section;
            Description = description;
            ReleaseNotes = releaseNotes;
            Size = size;
            CompatibilityVersion = compatibilityVersion;
            RequiresImmediateReboot = requiresImmediateReboot;
            RequiresForceUpgrade = requiresForceUpgrade;
            SimulatedInstallFailed = simulatedInstallFailed;
            IncludedPackages = includedPackages.ToList();
        }

        public string Name { get; private set; }
        public string Version { get; private set; }
        public string Architecture { get; private set; }
        public string DisplayName { get; private set; }
        public string DisplayVersion { get; private set; }
        public string Section { get; private set; }
        public string Description { get; private set; }
        public string ReleaseNotes { get; private set; }
        public ulong Size { get; private set; }
        public AstVersion CompatibilityVersion { get; private set; }
        public bool RequiresImmediateReboot { get; private set; }
        public bool RequiresForceUpgrade { get; private set; }
        public bool SimulatedInstallFailed { get; private set; }
        public IEnumerable<IncludedPackage> IncludedPackages { get; private set; }
    }

    /// <summary>
    /// A package that an upgrade brings in with it.
    /// </summary>
    public class IncludedPackage
    {
        public IncludedPackage(string name, string version, string architecture)
        {
            Name = name;
            Version = version;
            Architecture = architecture;
        }

        public string Name { get; private set; }
        public string Version { get; private set; }
        public string Architecture { get; private set; }
    }
}
