using TELRAVIK.UpdateService.Common.Types;
using System.Collections.Generic;

namespace TELRAVIK.UpdateService.Common.Interfaces
{
   /// <summary>
   /// Interface to abstract which source we get packages data from
   /// It can be from Update Feed or from the command line interface of the Package Manager
   /// </summary>
   public interface IPackageSource
   {
      /// <summary>
      /// Get list of registered feeds that the package manager knows about
      /// </summary>
      IEnumerable<string> RegisteredFeeds { get; }

      /// <summary>
      /// Get the installed packages on the system
      /// </summary>
      IEnumerable<Package> InstalledPackages { get; }

      /// <summary>
      /// Check if package manager is installed on the system
      /// </summary>
      bool PackageManagerInstalled { get; }

      /// <summary>
      /// Get available packages from info files that can be updated on the system
      /// </summary>
      /// <returns>List of upgradable packages</returns>
      IEnumerable<Package> GetUpgradablePackages();

      /// <summary>
      /// Cache installed packages on the system
      /// </summary>
      void LoadInstalledPackages();

      /// <summary>
      /// Compare 2 package verions
      /// </summary>
      /// <returns> Result of compare </returns>
      int ComparePackageVersions(string version1, string version2);
   }
}
