/*
 * Reads package data through the package management library: the registered critical feeds, the
 * installed packages, the upgrades available from those feeds, and a version comparison. Whether
 * the package manager is installed and which feeds are critical are each worked out once, on first
 * use, through Lazy fields; every public entry point checks the installed flag first and returns
 * an empty or neutral result when it is false. Each operation creates its own PackageManager and
 * starts a session with the caller id and version. It then subscribes to the manager's events,
 * sends a request and waits for it to finish, so results arrive through event handlers during that
 * wait. Library exceptions are turned into UpdateServiceException with a category taken from their
 * error codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NationalInstruments.PackageManagement.Core;

using CultureInfo = System.Globalization.CultureInfo;

using TELRAVIK.UpdateService.Common.Interfaces;
using TELRAVIK.UpdateService.Common.Types;
using System.Runtime.InteropServices;

namespace TELRAVIK.UpdateService.Common
{
    public class PackageSource : IPackageSource
    {
        /// <summary>
        /// Gets the set of registered feeds that should be used for update checks.
        /// </summary>
        public IEnumerable<string> RegisteredFeeds { get { return registeredFeeds.Value; } }
        /// <summary>
        /// Filled by LoadRegisteredFeeds on the first read of RegisteredFeeds. Lazy&lt;T&gt; built
        /// from a factory also caches an exception, so if that first load throws, every later read
        /// throws the same exception again.
        /// </summary>
        private Lazy<IEnumerable<string>> registeredFeeds;

        ///<inheritdoc/>
        public IEnumerable<Package> InstalledPackages { get; protected set; }

        ///<inheritdoc/>
        public bool PackageManagerInstalled { get { return packageManagerInstalled.Value; } }
        /// <summary>
        /// Filled by LoadPackageManagerInstalled on first read. LoadRegisteredFeeds and every
        /// public method read it before they create a session.
        /// </summary>
        private Lazy<bool> packageManagerInstalled;

        private IContext Context { get; }

        private string CallerId { get { return "NI Update Service"; } }
        /// <summary>
        /// Sent with CallerId to every InitializeSession call below. It is taken once from the
        /// context's long version number.
        /// </summary>
        private string CallerVersion { get; }

        /// <summary>
        /// Creates a <see cref="PackageSource"/>.
        /// </summary>
        /// <param name="context">The <see cref="IContext"/> implementation that provides access to common utilities.</param>
        public PackageSource(IContext context)
        {
            RefUtils.Validate(context, nameof(context));
            Context = context;
            CallerVersion = Context.UpdateServiceVersionLong.ToString();
            InstalledPackages = Enumerable.Empty<Package>();
            // Both Lazy fields only store their factories here, so the constructor does no package
            // manager work. Context must already be set, because both factories use it when they
            // first run.
            registeredFeeds = new Lazy<IEnumerable<string>>(LoadRegisteredFeeds);
            packageManagerInstalled = new Lazy<bool>(LoadPackageManagerInstalled);
        }
        /// <summary>
        /// Gets the set of updatable packages from the registered critical feeds.
        /// </summary>
        /// <returns>A collection of <see cref="Package"/> representing available updates.</returns>
        public IEnumerable<Package> GetUpgradablePackages()
        {
            if (!PackageManagerInstalled)
            {
                Context.Logger.Log(nameof(PackageSource) + "." + nameof(GetUpgradablePackages), "Package Manager is not installed. Skipping.");
                return Enumerable.Empty<Package>();
            }
            // On the first call, reading RegisteredFeeds runs LoadRegisteredFeeds, which opens its
            // own session and may throw before this method's try block.
            if (!RegisteredFeeds.Any())
            {
                Context.Logger.Log(nameof(PackageSource) + "." + nameof(GetUpgradablePackages), "No registered critical feeds. Skipping.");
                return Enumerable.Empty<Package>();
            }

            var upgradablePackages = new List<Package>();
            try
            {
                using (var packageManager = new PackageManager(null))
                {
                    var upgradablePackageMetadata = new List<PackageMetadata>();
                    packageManager.InitializeSession(CallerId, CallerVersion);
                    // The lock is held across the feed refresh, the upgrade query and every
                    // simulated install, so all of them run against one locked state of this
                    // session.
                    using (packageManager.CreateTransactionLock())
                    {
                        
                        Context.Logger.Log(nameof(PackageSource) + "." + nameof(GetUpgradablePackages), "Updating feeds");
                        // The feeds are refreshed first, so the upgrade query and the simulated
                        // installs that follow work from feed contents updated in this session.
                        using (var request = packageManager.UpdateFeed())
                        {
                            request.WaitUntilRequestCompletes();
                        }
                        
                        // During the upgrade query, each transaction-info event adds its target
                        // package to the list. The handler is attached only for that query.
                        EventHandler<PackageTransactionInfoAvailableEventArgs> handler = (object sender, PackageTransactionInfoAvailableEventArgs e) =>
                        {
                            upgradablePackageMetadata.Add(e.TransactionInfo.TargetPackage);
                        };
                        packageManager.PackageTransactionInfoAvailable += handler;
                        Context.Logger.Log(nameof(PackageSource) + "." + nameof(GetUpgradablePackages), "Getting packages");
                        using (var request = packageManager.GetUpgradablePackages(RegisteredFeeds))
                        {
                            request.WaitUntilRequestCompletes();   
                        }
                        Context.Logger.Log(nameof(PackageSource) + "." + nameof(GetUpgradablePackages), $"{upgradablePackageMetadata.Count} upgradable packages available");
                        // The handler must be removed before the loop below.
                        // PerformSimulatedInstall raises the same event on this manager, and if
                        // this handler were still attached it would add to
                        // upgradablePackageMetadata while the foreach enumerates it, and the
                        // enumeration would throw.
                        packageManager.PackageTransactionInfoAvailable -= handler;
                        
                        Context.Logger.Log(nameof(PackageSource) + "." + nameof(GetUpgradablePackages), "Processing user-visible packages");
                        foreach (var package in upgradablePackageMetadata)
                        {
                            // Packages that are not user-visible are dropped here and never get a
                            // simulated install.
                            if (package.UserVisible)
                            {
                                Context.Logger.Log(nameof(PackageSource) + "." + nameof(GetUpgradablePackages), $"    - {package.PackageName} {package.Version}");
                                // A missing or empty attribute leaves compatibility at
                                // AstVersion.MinValue. A value that parses is used as is. "-1" or
                                // text that does not parse becomes AstVersion.MaxValue.
                                var compatibilityRaw = package.GetAttribute("UpdateServiceCompatibilityVersion", CultureInfo.InvariantCulture);
                                var compatibility = AstVersion.MinValue;
                                if (!string.IsNullOrEmpty(compatibilityRaw))
                                {
                                    //-1 or an unparsable value means "compatible with any update service".
                                    if (compatibilityRaw == "-1" || !AstVersion.TryParse(compatibilityRaw, out compatibility))
                                    {
                                        compatibility = AstVersion.MaxValue;
                                    }
                                }
                                
                                // Reuses the open manager, so the simulation runs in this session
                                // and under the lock taken above. A failed simulation does not
                                // stop the loop: it comes back as simulateInstallFailed = true
                                // with whatever totals were gathered.
                                var (downloadSize, requiresImmediateReboot, requiresForceUpgrade, simulateInstallFailed, includedPackages) = PerformSimulatedInstall(packageManager, package);
                                
                                upgradablePackages.Add(new Package(
                                    package.PackageName,
                                    package.Version,
                                    package.Architecture,
                                    package.GetDisplayName(LocaleUtils.CurrentSupportedCulture),
                                    package.GetDisplayVersion(LocaleUtils.CurrentSupportedCulture),
                                    package.Section,
                                    package.GetDescription(LocaleUtils.CurrentSupportedCulture),
                                    package.GetReleaseNotes(LocaleUtils.CurrentSupportedCulture).Trim(),
                                    downloadSize,
                                    compatibility,
                                    requiresImmediateReboot,
                                    requiresForceUpgrade,
                                    simulateInstallFailed,
                                    includedPackages));
                            }
                        }
                    }
                }
            }
            catch(NIPkgException ex)
            {
                // Only NIPkgException is converted. Any other exception passes through unchanged,
                // and the packages collected so far are discarded.
                throw NiPkgExceptionToUpdateServiceException(ex, "Error in Package Manager while loading upgradable packages");
            }
            Context.Logger.Log(nameof(PackageSource) + "." + nameof(GetUpgradablePackages), $"{upgradablePackages.Count} upgradable packages available");
            return upgradablePackages;
        }

        /// <summary>
        /// Returns the feed names of registered critical feeds.
        /// </summary>
        private IEnumerable<string> LoadRegisteredFeeds()
        {
            // Runs only as the Lazy factory, so its result, or its exception, is reused for the
            // life of this object.
            if (!PackageManagerInstalled)
            {
                Context.Logger.Log(nameof(PackageSource) + "." + nameof(LoadRegisteredFeeds), "Package Manager is not installed. Skipping.");
                return Enumerable.Empty<string>();
            }
            Context.Logger.Log(nameof(PackageSource) + "." + nameof(LoadRegisteredFeeds), "Loading registered critical feeds");
            List<string> feedNames = new List<string>();
            try
            {
                using (var packageManager = new PackageManager(null))
                {
                    packageManager.InitializeSession(CallerId, CallerVersion);
                    // A read lock is enough here, because this method only lists feed
                    // configurations.
                    using (packageManager.CreateTransactionLock(NIPkgTransactionLockFlag.Read))
                    {
                        packageManager.FeedConfigurationAvailable += (object sender, FeedConfigurationAvailableEventArgs e) =>
                        {
                            // A feed is kept only if its "update-service-severity" attribute
                            // equals "critical", ignoring case. "CRITICAL" passes; a feed without
                            // the attribute, or with any other value, is skipped.
                            if (e.FeedConfiguration.Attributes.TryGetValue("update-service-severity", out string severity) && severity.Equals("critical", StringComparison.OrdinalIgnoreCase))
                            {
                                Context.Logger.Log(nameof(PackageSource) + "." + nameof(LoadRegisteredFeeds), $"    - {e.FeedConfiguration.Name}");
                                feedNames.Add(e.FeedConfiguration.Name);
                            }
                        };
                        using (var request = packageManager.GetFeedConfigurations())
                        {
                            request.WaitUntilRequestCompletes();
                        }
                    }
                }
            }
            catch(NIPkgException ex)
            {
                throw NiPkgExceptionToUpdateServiceException(ex, "Error in Package Manager while loading registered feeds");
            }
            Context.Logger.Log(nameof(PackageSource) + "." + nameof(LoadRegisteredFeeds), $"{feedNames.Count} registered critical feeds");
            return feedNames;
        }

        ///<inheritdoc/>
        public void LoadInstalledPackages()
        {
            if (!PackageManagerInstalled)
            {
                Context.Logger.Log(nameof(PackageSource) + "." + nameof(LoadInstalledPackages), "Package Manager is not installed. Skipping.");
                InstalledPackages = Enumerable.Empty<Package>();
                return;
            }
            Context.Logger.Log(nameof(PackageSource) + "." + nameof(LoadInstalledPackages), "Loading installed packages");
            // The metadata is gathered while the lock is held and turned into Package objects
            // after the manager has been disposed.
            List<PackageMetadata> installedPackageMetadata = new List<PackageMetadata>();
            List<Package> installedPackages;
            try
            {
                using (var packageManager = new PackageManager(null))
                {
                    packageManager.InitializeSession(CallerId, CallerVersion);
                    using (packageManager.CreateTransactionLock(NIPkgTransactionLockFlag.Read))
                    {
                        packageManager.InstalledPackageMetadataAvailable += (object sender, PackageMetadataEventArgs e) =>
                        {
                            installedPackageMetadata.Add(e.PackageMetadata);
                        };
                        using (var request = packageManager.GetInstalledPackages())
                        {
                            request.WaitUntilRequestCompletes();
                        }
                    }
                }
            }
            catch(NIPkgException ex)
            {
                // The throw comes before the assignment at the end, so on failure
                // InstalledPackages keeps its earlier value.
                throw NiPkgExceptionToUpdateServiceException(ex, "Error in Package Manager while loading installed packages");
            }

            installedPackages = new List<Package>();
            foreach(var package in installedPackageMetadata)
            {
                // Installed packages take their size from the metadata and get fixed defaults:
                // MinValue compatibility, all three flags false and no included packages. Only
                // upgrades get real values for these, from PerformSimulatedInstall.
                installedPackages.Add(new Package(
                    package.PackageName,
                    package.Version,
                    package.Architecture,
                    package.GetDisplayName(LocaleUtils.CurrentSupportedCulture),
                    package.GetDisplayVersion(LocaleUtils.CurrentSupportedCulture),
                    package.Section,
                    package.GetDescription(LocaleUtils.CurrentSupportedCulture),
                    package.GetReleaseNotes(LocaleUtils.CurrentSupportedCulture).Trim(),
                    package.Size,
                    AstVersion.MinValue,
                    false,
                    false, 
                    false, 
                    Enumerable.Empty<IncludedPackage>()));
            }
            Context.Logger.Log(nameof(PackageSource) + "." + nameof(LoadInstalledPackages), $"{installedPackages.Count} packages installed");
            
            // The property is replaced only after the whole list has been built, so readers never
            // see a partly filled list.
            InstalledPackages = installedPackages;
        }

        /// <summary>
        /// Simulates an update of one exact package version against the registered feeds, using the
        /// caller's open session. It returns the combined size of the packages the solver would
        /// bring in, whether any of them requires an immediate reboot, whether the request is
        /// forward incompatible, whether the simulation failed, and the list of those packages.
        /// </summary>
        private (ulong downloadSize, bool requiresImmediateReboot, bool requiresForceUpgrade, bool simulateInstallFailed, IEnumerable<IncludedPackage> includedPackages) PerformSimulatedInstall(PackageManager packageManager, PackageMetadata package)
        {
            ulong downloadSize = 0;
            bool requiresImmediateReboot = false;
            bool requiresForceUpgrade = false;
            IEnumerable<IncludedPackage> includedPackages = new List<IncludedPackage>();
            
            EventHandler<PackageTransactionInfoAvailableEventArgs> handler = (object sender, PackageTransactionInfoAvailableEventArgs e) =>
            {
                // Only Add, Installed and Reinstall transactions count. Any other solver
                // transaction type is ignored.
                if (e.TransactionInfo.SolverTransactionType == NIPkgSolverTransaction.Add ||
                    e.TransactionInfo.SolverTransactionType == NIPkgSolverTransaction.Installed ||
                    e.TransactionInfo.SolverTransactionType == NIPkgSolverTransaction.Reinstall)
                {
                    var metadata = e.TransactionInfo.TargetPackage;
                    ((List<IncludedPackage>)includedPackages).Add(new IncludedPackage(metadata.PackageName, metadata.Version, metadata.Architecture));
                    // Sizes add up across all counted packages. For example, targets of 100 and
                    // 250 bytes give a downloadSize of 350.
                    downloadSize += metadata.Size;
                    if (NationalInstruments.PackageManagement.Core.StringUtils.ParseBool(metadata.GetAttribute("RequiresImmediateReboot", CultureInfo.InvariantCulture)))
                    {
                        requiresImmediateReboot = true;
                    }
                }
            };
            try
            {
                packageManager.PackageTransactionInfoAvailable += handler;

                using (var request = packageManager.OpenClientLibraryRequest())
                {
                    request.SetFlags(NIPkgTransactionFlag.GenerateReport);
                    // A "name=version" argument pins the request to the exact version that the
                    // upgrade query reported.
                    request.SetOption(NIPkgRequestOption.ExtraArguments, new[] { FormattableString.Invariant($"{package.PackageName}={package.Version}") });
                    request.SetOption(NIPkgRequestOption.Feed, RegisteredFeeds);
                    // PerformAsync followed by WaitUntilRequestCompletes makes the call blocking,
                    // so every handler call has happened before IsForwardIncompatible is read.
                    request.PerformAsync(NIPkgRequestType.Update);
                    request.WaitUntilRequestCompletes();

                    //We evaluate this after these feeds are added (which happens during solving)
                    //because the flagging of "forward incompatible" is based on the configured
                    //feeds not simply the installed feeds. This means we should only evaluate
                    //forward compatibility issues after feeds have been configured for the current
                    //session. We're simulating the install with the current feeds. This runs two
                    //risks - we may be forward incompatible and we not know it OR we may not
                    //be forward incompatible but all the setup installers say we are - both of these
                    //are edge cases that are de-emphasized by our bigger goal of having a statement of
                    //whether forward compatibility was an issue during the installation simulation.
                    //
                    //With that said - this approach is backward and forward compatible with other
                    //versions of NIPkg.
                    requiresForceUpgrade = request.IsForwardIncompatible();
                }
                
                packageManager.PackageTransactionInfoAvailable -= handler;
                return (downloadSize, requiresImmediateReboot, requiresForceUpgrade, false, includedPackages);
            }
            catch(NIPkgException ex)
            {
                // The error is recorded in the report instead of being thrown, and the method
                // returns the totals gathered before the failure with simulateInstallFailed set to
                // true.
                Record.ReportError(Context.Report, ErrorCode.PackageSource_ErrorSimulatingInstall, nameof(PackageSource) + "." + nameof(PerformSimulatedInstall), false, ex, $"Exception thrown performing a simulated install of {package.PackageName} {package.Version}");
                return (downloadSize, requiresImmediateReboot, requiresForceUpgrade, true, includedPackages);
            }
        }

        /// <summary>
        /// Builds the exception but does not throw it; callers throw what it returns.
        /// </summary>
        private static UpdateServiceException NiPkgExceptionToUpdateServiceException(NIPkgException ex, string internalMessage)
        {
            var errorType = ErrorType.NiPkgClientError;
            // Looks at the outer exception and then its inner exceptions, treating null
            // InnerExceptions as none. The last recognized code wins. For example,
            // NewClientRequired on the outer exception and FailedCreatingInstallersMutex on an
            // inner one give CannotAcquireInstallersMutex. With no recognized code the category
            // stays NiPkgClientError.
            foreach (var innerEx in new[] { ex }.Concat(ex.InnerExceptions ?? Enumerable.Empty<Exception>()))
            {
                if (innerEx is NIPkgException niEx)
                {
                    switch (niEx.Error)
                    {
                        case NIPkgResult.NIPkg_Result_NewClientRequired:
                            errorType = ErrorType.NewNiPkgRequiredError;
                            break;
                        case NIPkgResult.NIPkgErr_FailedCreatingInstallersMutex:
                            errorType = ErrorType.CannotAcquireInstallersMutex;
                            break;
                    }
                }
            }
            return new UpdateServiceException(ex, errorType, internalMessage);
        }

        /// <summary>
        /// Only asks the library whether it is installed and opens no session, so CallerId and
        /// CallerVersion are not needed here.
        /// </summary>
        private bool LoadPackageManagerInstalled()
        {
            using (var packageManager = new PackageManager(null))
            {
                return packageManager.IsInstalled();
            }
        }

        /// <summary>
        /// Returns 0, -1 or 1 as version1 is equal to, less than or greater than version2, as the
        /// package manager compares them. When the package manager is not installed, every pair
        /// returns 0.
        /// </summary>
        public int ComparePackageVersions(string version1, string version2)
        {
            if (!PackageManagerInstalled)
            {
                return 0;
            }
            using (var packageManager = new PackageManager(null))
            {
                packageManager.InitializeSession(CallerId, CallerVersion);
                // Equality is tested first and less-than second, so a pair that is neither falls
                // through to 1. For example, comparing "2.0" with "1.5" fails both tests and
                // returns 1.
                if (packageManager.CompareVersions(version1, NIPkgCompareOperatorType.EqualTo, version2))
                {
                    return 0;
                }
                if (packageManager.CompareVersions(version1, NIPkgCompareOperatorType.LessThan, version2))
                {
                    return -1;
                }
                return 1;
            }
        }
    }
}
