/*
 * Handles the update type reported as "MSI": it turns update XML into MsiUpdate objects and adds
 * installed products to the content query. It hides side-by-side updates and records which updates
 * include others. To install, it writes an XML suite description, runs the executable at
 * Context.MetaSuiteBuilderExe to build a suite, runs Context.MetaSuiteExe on that suite, and reads
 * the installResults.xml it writes to set each update's final state. Initialize must run first,
 * because it creates InstallHistoryById, which Install and SetFinalUpdateStates read. StageInstall
 * must run before Install, and a Suite/BuildComplete config flag set after a good build tells
 * later StageInstall calls to restage updates instead of building again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using TELRAVIK.UpdateService.Common;
using TELRAVIK.UpdateService.Plugins.Base;

using S = TELRAVIK.UpdateService.Common.StringUtils;

namespace TELRAVIK.UpdateService.Plugins.Msi
{
    public class MsiPlugin : Plugin
    {
        /// <summary>
        /// Sorts the build list so that an update another update can chain to comes before that
        /// other update, with ties broken by DownloadName. For example, if A.CanChainTo(B) is true
        /// and B.CanChainTo(A) is false, Compare(A, B) returns 1, so B is listed before A.
        /// CreateInstallListForBuild uses it on the list it returns.
        /// </summary>
        private class InstallListComparer : IComparer<MsiUpdate>
        {
            #region IComparer<UpdateMsi> Members

            public int Compare(MsiUpdate x, MsiUpdate y)
            {
                RefUtils.Validate(x, "x");
                RefUtils.Validate(y, "y");

                // The check on y comes first, so the case where each can chain to the other is
                // caught inside this branch and falls back to the name comparison rather than
                // giving -1.
                if (y.CanChainTo(x))
                {
                    if (x.CanChainTo(y))
                    {
                        // uh oh, circular loop. (this shouldn't happen, but compare by name is a valid option)
                        return string.Compare(x.DownloadName, y.DownloadName, StringComparison.CurrentCultureIgnoreCase);
                    }

                    // x is the chained update, so it should come first
                    return -1;
                }

                // Reached only when y cannot chain to x, so a true result here is a one-way chain
                // from x to y.
                if (x.CanChainTo(y))
                {
                    // y is the chained update, so it sould come first
                    return 1;
                }

                // if neither update is chained to the other, no preference in ordering
                return string.Compare(x.DownloadName, y.DownloadName, StringComparison.CurrentCultureIgnoreCase);
            }

            #endregion
        }

        /// <summary>
        /// One candidate pairing between a product that one update includes and a target of another
        /// update, joined on matching product code. ProcessUpdateInclusion folds together pairings
        /// that share the same two Update objects and counts them in MatchCount.
        /// </summary>
        private class Inclusion
        {
            /// <summary>
            /// Pairs a target with the update it came from, so the update stays known after the
            /// join in GetPossibleInclusions.
            /// </summary>
            public struct TargetWithUpdate
            {
                public TELRAVIK.UpdateService.Common.IMsiTarget Target;
                public TELRAVIK.UpdateService.Common.Update Update;
            }

            /// <summary>
            /// Pairs an included product with the update that lists it, directly or through a
            /// chained update.
            /// </summary>
            public struct ProductWithUpdate
            {
                public TELRAVIK.UpdateService.Common.UpdateInfoIncludedProduct Product;
                public TELRAVIK.UpdateService.Common.Update Update;
            }

            /// <summary>
            /// Dictionary key built from the including and included Update references. Equality and
            /// hashing use object identity, not Id, so two distinct Update objects with the same Id
            /// are different keys.
            /// </summary>
            public class KeyType : IEquatable<KeyType>
            {
                Common.Update including;
                Common.Update included;

                public KeyType(Common.Update including, Common.Update included)
                {
                    this.including = including;
                    this.included = included;
                }
                private KeyType()
                {
                }

                public override bool Equals(object obj)
                {
                    // Anything that is not a KeyType becomes null through the 'as' cast and so
                    // compares unequal.
                    return Equals(obj as KeyType);
                }
                public bool Equals(KeyType obj)
                {
                    return obj != null
                        && ReferenceEquals(including, obj.including)
                        && ReferenceEquals(included, obj.included);
                }
                /// <summary>
                /// XORs the identity hashes of both references. Swapping the two updates gives the
                /// same hash, but Equals still tells them apart because it compares each position.
                /// </summary>
                public override int GetHashCode()
                {
                    return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(including)
                        ^ System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(included);
                }
            }

            /// <summary>
            /// Builds a new key on every read. Because equality is by the references inside it,
            /// keys from separate reads of the same pairing find the same dictionary entry.
            /// </summary>
            public KeyType Key
            {
                get
                {
                    return new KeyType(Including.Update, Included.Update);
                }
            }
            /// <summary>
            /// Starts at 1 in the public constructor. It is raised once for each further pairing
            /// that has the same key, so it ends as the number of product-to-target matches between
            /// the two updates.
            /// </summary>
            public int MatchCount { get; set; }
            public ProductWithUpdate Including { get; private set; }
            public TargetWithUpdate Included { get; private set; }

            public Inclusion(ProductWithUpdate including, TargetWithUpdate included)
            {
                this.MatchCount = 1;
                this.Including = including;
                this.Included = included;
            }
            private Inclusion()
            {
            }
        }

        public MsiPlugin()
        {
        }
        /// <summary>
        /// History entries from the last results file, keyed by update id. It stays null until
        /// Initialize runs, and LoadHistoryFromFile clears and refills it.
        /// </summary>
        protected Dictionary<string, InstallHistoryEntry> InstallHistoryById { get; private set; }

        protected override uint QueryMaxHitsCritical { get { return 100; } }
        protected override uint QueryMaxHitsNonCritical { get { return 1000; } }

        #region IPlugin members
        public override string UpdateMethod
        {
            get { return "MSI"; }
        }

        public override string PluginType
        {
            get { return "MSI"; }
        }
        #endregion

        #region IPluginEvaluator members
        public override IEnumerable<InstallHistoryEntry> InstallHistory
        {
            // Yields an empty sequence when Initialize has not yet created the dictionary.
            get { return (InstallHistoryById != null) ? InstallHistoryById.Values : Enumerable.Empty<InstallHistoryEntry>(); }
        }
        public override void Initialize(Common.IUpdateEngine engine)
        {
            base.Initialize(engine);
            this.InstallHistoryById = new Dictionary<string, InstallHistoryEntry>();
        }
        /// <summary>
        /// Exit code of the suite build. Build sets it to -1 when the builder cannot be found or
        /// launching it throws, and 0 means success.
        /// </summary>
        private int buildReturnCode;
        /// <summary>
        /// Exit code of the last installer run; the switch in Install reads it to set the outcome
        /// flags.
        /// </summary>
        private int installerReturnCode;
        /// <summary>
        /// Path of installResults.xml under InProgressDir, set during Install before the installer
        /// is launched and read again after it ends.
        /// </summary>
        private string resultsFile;

        /// <summary>
        /// Builds one OR group for the query. Its first inner group matches the universal product
        /// code at version "0.0" or lower. Each installed product then adds a group that matches
        /// its own product code at its installed version or higher.
        /// </summary>
        protected override void CollectPluginSpecificSystemInformation(Common.OptionsUpdateSearchType searchType)
        {
            // cache installed software into database for IncludedBy evaluation later
            this.Pipeline.QueryOpenGroup(Common.WsContentQueryType.Or);
            {
                this.Pipeline.QueryOpenGroup(Common.WsContentQueryType.And);
                this.Pipeline.QueryAddTerm("updateProductCode",
                                           Common.UpdateConstants.UniversalQueryUpc.OriginalValue);
                this.Pipeline.QueryAddText("updateProductVersion",
                                           "0.0",
                                           false,   // searchProductVersions
                                           Common.WsCompareType.LessThanOrEqual);
                this.Pipeline.QueryCloseGroup();

                foreach (Common.Product product in this.Engine.InstalledSoftwareInfo.InstalledProducts)
                {
                    // The version is passed as text, and the false flag keeps the search off
                    // product versions, as the inline comment notes.
                    string productVersion = product.Version.ToString();

                    this.Pipeline.QueryOpenGroup(Common.WsContentQueryType.And);
                    this.Pipeline.QueryAddTerm("updateProductCode", product.Code.OriginalValue);
                    this.Pipeline.QueryAddText("updateProductVersion",
                                               productVersion,
                                               false,   // searchProductVersions
                                               Common.WsCompareType.GreaterThanOrEqual);
                    this.Pipeline.QueryCloseGroup();
                }
            }
            this.Pipeline.QueryCloseGroup();
        }

        public override Common.Update ParseXml(XmlReader node)
        {
            // Parsing is left entirely to MsiUpdate.FromXml, which is given this plugin, the
            // engine context and the installed-software snapshot.
            return MsiUpdate.FromXml(this, node, this.Engine.Context, this.Engine.InstalledSoftwareInfo);
        }
        /// <summary>
        /// Returns only the updates to hide, not the ones to keep. Items that are not MsiUpdate are
        /// skipped, and a null input gives an empty list.
        /// </summary>
        public override IEnumerable<Common.Update> EvaluateUpdates(IEnumerable<Common.Update> updates,
                                                                   Common.OptionsUpdateSearchType searchType)
        {
            List<Common.Update> hiddenUpdates = new List<Common.Update>();
            foreach (MsiUpdate msiUpdate in RefUtils.EmptyIfNull(updates).OfType<MsiUpdate>())
            {
                // The hiding check runs only for updates whose AllowSideBySideHiding flag is set.
                if (msiUpdate.AllowSideBySideHiding && msiUpdate.EvaluateSideBySideHiding())
                {
                    hiddenUpdates.Add(msiUpdate);
                }
            }

            return hiddenUpdates;
        }
        /// <summary>
        /// Fills in IncludedBy links in three steps. First it joins each update's included products
        /// against other updates' targets and keeps the pairs whose versions fit. Then it groups
        /// the pairs by update pair and accepts a group only when enough matches are present. Last
        /// it makes the links transitive.
        /// </summary>
        public override void ProcessUpdateInclusion(IEnumerable<Common.Update> updates)
        {
            Record.Log(this.Engine.Logger, "MsiPlugin.ProcessUpdateInclusion", "Begin");

            // flatten all relevant included targets (i.e. those for which there's a potential inclusion)
            var possibleInclusions = GetPossibleInclusions(updates);

            // for each possible inclusion, check if the included update's version is supported in the range of the
            // including update the current version of the including product
            var inclusions =
                possibleInclusions.Where(
                    inclusion => !ReferenceEquals(inclusion.Included.Update, inclusion.Including.Update)
                                 && IncludesUpdateVersion(inclusion.Including.Product, inclusion.Included.Target));

            // The inclusions query is lazy, so it is evaluated only once, by this loop.
            // totalMatches counts every surviving pairing before they are grouped.
            int totalMatches = 0;
            Dictionary<Inclusion.KeyType, Inclusion> inclusionsGrouped = new Dictionary<Inclusion.KeyType, Inclusion>();
            foreach (Inclusion inclusion in inclusions)
            {
                ++totalMatches;
                Inclusion matching;
                // The first pairing for a key is stored as it is, and each later one only raises
                // the stored MatchCount before it is dropped.
                if (!inclusionsGrouped.TryGetValue(inclusion.Key, out matching))
                {
                    inclusionsGrouped.Add(inclusion.Key, inclusion);
                }
                else
                {
                    ++matching.MatchCount;
                }
            }

            int groupedMatches = 0;
            int validInclusions = 0;

            // set the inclusion flags
            Record.LogInfo(this.Engine.Logger, "   Processing the grouped matches");
            foreach (Inclusion groupedInclusion in inclusionsGrouped.Values)
            {
                ++groupedMatches;
                Common.Update included = groupedInclusion.Included.Update;
                Common.Update including = groupedInclusion.Including.Update;

                // The cast holds because GetTargetsForInclusion returns no targets for updates
                // that are not MsiUpdate, so every included update in a pairing is an MsiUpdate.
                MsiUpdate msiIncluded = (MsiUpdate)included;
                // An update with no primary products is included on any single match. Otherwise
                // every primary product must be matched. For example, with 2 primary products, an
                // including update that matches both gives MatchCount 2 and is accepted, while one
                // that matches only one gives 1 and is rejected.
                if (msiIncluded.IncludedPrimaryProductsCount == 0
                    || msiIncluded.IncludedPrimaryProductsCount == groupedInclusion.MatchCount)
                {
                    // Records the link on the included update. Recursive processing below builds
                    // on these links.
                    included.AddIncludingUpdate(including);
                    ++validInclusions;
                }
            }

            Record.LogInfo(this.Engine.Logger, "   Processing recursive inclusions.");
            int recursiveInclusions = 0;
            // The set of processed Ids is shared across the whole loop, so recursion skips
            // includers already handled. The loop still calls ProcessRecursiveInclusion once for
            // every update at top level.
            HashSet<string> processedUpdates = new HashSet<string>();
            foreach (Common.Update update in RefUtils.EmptyIfNull(updates))
            {
                recursiveInclusions += ProcessRecursiveInclusion(update, ref processedUpdates);
            }

            Record.LogInfo(this.Engine.Logger, "   Done processing. There were {0} total inclusions containing {1} " +
                                               "grouped matches, and of those there were {2} inclusive updates found. " +
                                               "{3} additional recursive inclusions were found.",
                                               totalMatches, groupedMatches, validInclusions, recursiveInclusions);
            Record.Log(this.Engine.Logger, "MsiPlugin.ProcessUpdateInclusion", "End");
        }

        /// <summary>
        /// Adds every includer of each of the update's includers to its own IncludedBy and returns
        /// how many entries were added. Each unseen includer is processed first, so its list is
        /// already complete. For example, if C is included by B and B by A, processing C recurses
        /// into B and then into A, and then adds A to C, returning 1.
        /// </summary>
        private static int ProcessRecursiveInclusion(Common.Update update, ref HashSet<string> processedUpdates)
        {
            int recursiveInclusions = 0;

            // The Id is marked before recursing, so a cycle of includers stops instead of
            // recursing forever.
            processedUpdates.Add(update.Id);

            // add all updates that include my includers to my includers.
            HashSet<Common.Update> recursiveIncluders = new HashSet<Common.Update>();
            foreach (Common.Update includingUpdate in update.IncludedBy)
            {
                // if we haven't processed the includer yet, just dive into it first
                if (!processedUpdates.Contains(includingUpdate.Id))
                {
                    recursiveInclusions += ProcessRecursiveInclusion(includingUpdate, ref processedUpdates);
                }
                // Reads the includer's IncludedBy after the recursive call, so it includes
                // anything that call just added.
                recursiveIncluders.UnionWith(includingUpdate.IncludedBy);
            }
            // if I'm in the recursive includers, pull me out
            recursiveIncluders.Remove(update);

            // The count is taken before the add, so the difference counts only how much IncludedBy
            // actually grew.
            int oldIncludersCount = update.IncludedBy.Count;

            // add the recursive includers back in
            update.AddIncludingUpdates(recursiveIncluders);

            recursiveInclusions += update.IncludedBy.Count - oldIncludersCount;
            return recursiveInclusions;
        }

        /// <summary>
        /// Lazily pairs every product included by any update with every inclusion target of any
        /// update whose UpdateProductCode equals the product's Id. Pairs where both sides are the
        /// same update are removed later by ProcessUpdateInclusion.
        /// </summary>
        private static IEnumerable<Inclusion> GetPossibleInclusions(IEnumerable<Common.Update> updates)
        {
            IEnumerable<Inclusion.ProductWithUpdate> includingProducts =
                updates.SelectMany(update => GetIncludedProducts(update),
                    (update, product) => new Inclusion.ProductWithUpdate { Product = product, Update = update });

            IEnumerable<Inclusion.TargetWithUpdate> includedTargets =
                updates.SelectMany(update => GetTargetsForInclusion(update),
                    (update, target) => new Inclusion.TargetWithUpdate { Target = target, Update = update });

            return includingProducts.Join(includedTargets,
                                        including => including.Product.Id,
                                        included => included.Target.UpdateProductCode,
                                        (including, included) => new Inclusion(including, included));
        }
        /// <summary>
        /// Iterator that yields the update's own included products and then, recursively, those of
        /// its chained updates. A chained update that is not an MsiUpdate yields nothing, and its
        /// own chain is not visited.
        /// </summary>
        private static IEnumerable<Common.UpdateInfoIncludedProduct> GetIncludedProducts(Common.Update update)
        {
            MsiUpdate msiUpdate = update as MsiUpdate;
            if (msiUpdate == null)
            {
                yield break;    // no included product for StandardPlugin - the update is the product.
            }

            foreach (Common.UpdateInfoIncludedProduct product in msiUpdate.IncludedProducts)
            {
                yield return product;
            }
            foreach (Common.Update chainedUpdate in update.ChainedUpdates)
            {
                foreach (Common.UpdateInfoIncludedProduct chainedProduct in GetIncludedProducts(chainedUpdate))
                {
                    yield return chainedProduct;
                }
            }
        }
        /// <summary>
        /// Chooses what other updates may include. An update with a disabled upgrade range, or one
        /// that is not an MsiUpdate, offers nothing. Otherwise its primary products are offered
        /// when it has any, and its Targets when it has none.
        /// </summary>
        private static IEnumerable<Common.IMsiTarget> GetTargetsForInclusion(Common.Update update)
        {
            if ((update.UpgradeRange != null) && update.UpgradeRange.Disabled)
            {
                return Enumerable.Empty<Common.IMsiTarget>();
            }

            MsiUpdate msiUpdate = update as MsiUpdate;
            if (msiUpdate == null)
            {
                return Enumerable.Empty<Common.IMsiTarget>();
            }

            if (msiUpdate.IncludedPrimaryProductsCount > 0)
            {
                return msiUpdate.IncludedPrimaryProducts;
            }

            return msiUpdate.Targets;
        }

        /// <summary>
        /// The including product must be at least the target's version. For example, with an
        /// including product at 3.0 and a target at 2.5, a side-by-side minimum of 2.0 (or none)
        /// passes and a minimum of 3.0 fails. Without side-by-side info, the target's upgrade range
        /// must accept 3.0, or the target must have no range.
        /// </summary>
        private static bool IncludesUpdateVersion(Common.UpdateInfoIncludedProduct includingProduct, Common.IMsiTarget includedTarget)
        {
            if (includingProduct.Version < includedTarget.UpdateProductVersion)
            {
                return false;
            }

            // When side-by-side info is present, the target's UpgradeRange is never checked.
            if (includingProduct.HasSideBySideInfo)
            {
                return ((includingProduct.SideBySideUpgradeMin == null)
                        || (includedTarget.UpdateProductVersion >= includingProduct.SideBySideUpgradeMin));
            }
            
            return ((includedTarget.UpgradeRange == null)
                    || (includedTarget.UpgradeRange.IsVersionInRange(includingProduct.Version)));
        }

        /// <summary>
        /// Does nothing when no updates are queued. Otherwise it either builds the suite, or, if
        /// the config shows an earlier build succeeded, resets and resorts the install list and
        /// calls Restage on each update.
        /// </summary>
        public override void StageInstall(string suiteFolder, bool interactive)
        {
            if (!this.UpdatesToInstall.Any())
            {
                return;
            }

            Record.Log(this.Engine.Logger, "MsiPlugin.StageInstall", "Begin");

            // Stage all updates to the appropriate directory
            // build the suite if we have not already done so
            if (!this.Engine.Config.GetBool("Suite", "BuildComplete", false, false))
            {
                Record.LogInfo(this.Engine.Logger, "   Building suite.");
                Build(suiteFolder, interactive);
            }
            else
            {
                Record.LogInfo(this.Engine.Logger, "   Suite already built. Checking if any updates need to be re-staged.");

                // verify that the intersection between CreateInstallListForBuild() and UpdatesToInstall
                // are up-to-date on disk
                var msiUpdates = CreateInstallListForBuild();
                // CreateInstallListForBuild also sets each update's state from the download mode
                // before Restage runs.
                foreach (MsiUpdate msiUpdate in RefUtils.EmptyIfNull(msiUpdates))
                {
                    msiUpdate.Restage();
                }
            }

            Record.Log(this.Engine.Logger, "MsiPlugin.StageInstall", "End");
        }

        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "MetaSuite", Justification = "CA2204 is failing to recognize the word in the custom dictonary. See http://forums.asp.net/t/1674806.aspx")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "The exception is saved for later, and also logged and reported.")]
        public override void Install(bool interactive, Common.InstallFinished installFinished)
        {
            // These outcome flags, filled from the exit code or from failures, feed
            // SetFinalUpdateStates and the installFinished callback.
            bool installFailed = false;
            bool installCanceled = false;
            bool rebooting = false;
            bool needsReboot = false;
            Common.UpdateServiceException installerException = null;

            // On this early return installFinished is never called, and update states are left
            // unchanged.
            if (!this.UpdatesToInstall.Any())
            {
                //  There are multiple reasons why no updates would be installed, such as the metasuite failed to build.
                this.FinishedInstalling = true;
                return;
            }
            // The progress mode is changed only when the engine has a progress reporter.
            RefUtils.DoIfValid(this.Engine.ProgressReport, () => this.Engine.ProgressReport.ChangeMode(Common.ProgressMode.Continuous));

            // use a running state to indicate that MetaSuite is being executed.
            SetUpdateStates(Common.UpdateState.RunningInstaller);

            try
            {
                Common.ILaunchProcess launchProcess = new Common.LaunchProcess();

                // check if MetaSuite exists
                string metasuiteExe = this.Engine.Context.MetaSuiteExe;
                // This exception is caught by the first handler below, so a missing installer is
                // reported and marks the install as failed rather than leaving the method.
                if (!File.Exists(metasuiteExe))
                {
                    throw new Common.UpdateServiceException(new FileNotFoundException("The specified path to MetaSuite does not exist", metasuiteExe),
                                                   Common.ErrorType.MetaSuiteNotFound,
                                                   "MetaSuite could not be located");
                }

                // Install the updates and store results
                string workingDir= this.Engine.Context.InProgressDir;
                // Creates the working folder if needed before the results path under it is used.
                Directory.CreateDirectory(workingDir);

                // Any leftover results file is deleted first, so LoadHistoryFromFile cannot read
                // results from an earlier run.
                this.resultsFile = Path.Combine(workingDir, "installResults.xml");
                if (File.Exists(resultsFile))
                {
                    File.Delete(resultsFile);
                }

                // specify root location (/root), location to save results (/results) and a property that tracks distributions
                // on the system that we launched MetaSuite (/regdist)
                string cmdArgs = S.FormatInvariant("/root \"{0}\"  /results \"{1}\" /regdist d /prop {2}={3} /r:n",
                                                   this.Engine.SuiteFolder, resultsFile,
                                                   "NISUITELAUNCHEDBYUPDATESERVICE", 
                                                   this.Engine.Context.UpdateServiceVersionLong.ToString());
                this.Engine.Logger.Log("MsiPlugin.Install", "Launching metasuite. Command-line:");
                this.Engine.Logger.LogInfo("        " + metasuiteExe + " " + cmdArgs);
                // The call blocks until the installer exits (wait is true), and the exit code
                // decides the outcome flags.
                this.installerReturnCode = launchProcess.Launch(metasuiteExe, cmdArgs, true /*wait*/, 
                    false /*showError*/, true, false /* redirect IO */);
                
                this.Engine.Logger.LogInfo("    MetaSuite returned " + this.installerReturnCode);

                // 0 is plain success, and 1641 and 3010 are successes that set the rebooting or
                // needsReboot flag. 1602 is a user cancel. 1 and any code not listed count as
                // failure, as the log messages show.
                switch (installerReturnCode)
                {
                case 0:
                    this.Engine.Logger.LogInfo("        updates installed successfully");
                    break;
                case 1641:
                    this.Engine.Logger.LogInfo("        updates installed successfully; reboot initiated");
                    rebooting = true;
                    break;
                case 3010:
                    this.Engine.Logger.LogInfo("        updates installed successfully; reboot required");
                    needsReboot = true;
                    break;
                case 1602:
                    this.Engine.Logger.LogInfo("        user canceled installation");
                    installCanceled = true;
                    break;
                case 1:
                default:
                    this.Engine.Logger.LogInfo("        installation error");
                    installFailed = true;
                    break;
                }
            }
            catch (Common.UpdateServiceException e)
            {
                // An UpdateServiceException is reported and saved as it is, so it can be rethrown
                // after the update states are set.
                Record.ReportError(this.Engine.Report, Common.ErrorCode.InstallDistError, "MsiPlugin.Install", true, e,
                                   "There was an error creating or installing the suite: ");
                installFailed = true;
                installerException = e;
            }
            catch (Exception e)
            {
                Record.ReportError(this.Engine.Report, Common.ErrorCode.InstallDistError, "MsiPlugin.Install", true, e,
                                   "There was an error creating or installing the suite: ");
                installFailed = true;
                // Any other exception is wrapped with ErrorType.LaunchMetaSuite so that callers
                // always receive an UpdateServiceException.
                installerException = new Common.UpdateServiceException(
                    e,
                    Common.ErrorType.LaunchMetaSuite,
                    "Error launching MetaSuite");
            }

            // load the results file whether the install succeeded or failed, because the failure may have come after some
            // products were installed, and we need to reflect those installed products in our list
            List<string> errorMessages = new List<string>();
            // A null or missing results path leaves the history empty, because LoadHistoryFromFile
            // clears it before checking the file.
            LoadHistoryFromFile(this.resultsFile, errorMessages);

            // Any failure to delete the file is ignored, so cleanup never changes the install
            // outcome.
            if (!this.Engine.Context.SaveWork)
            {
                // Delete the results file immediately after reading it.
                try
                { File.Delete(this.resultsFile); }
                catch { }
            }

            // check for any error messages that MetaSuite put in the results file and bundle them up in an exception.
            // not only do we want to be sure and log these and report them, but if other details aren't available (like the
            // error log from the EXE), this is another opportunity to point to the cause of the failure
            if (errorMessages.Any())
            {
                // Each errorText entry is appended after a blank line. Any entry marks the install
                // as failed and replaces an earlier saved exception, even when the exit code was
                // 0.
                string message = "Error running MetaSuite. Results file contains errors:";

                foreach (string errorMessage in errorMessages)
                {
                    message += Environment.NewLine + Environment.NewLine + errorMessage;
                }

                installFailed = true;
                installerException = new Common.UpdateServiceException(Common.ErrorType.LaunchMetaSuite, message);
            }

            // States are set before the exception is rethrown, so each update shows the result
            // even when Install ends by throwing.
            SetFinalUpdateStates(installFailed, installCanceled);

            // When this throws, FinishedInstalling is not set and installFinished is not called.
            if (installerException != null)
            {
                throw installerException;
            }

            this.FinishedInstalling = true;
            // The callback gets the interactive flag together with the rebooting and needsReboot
            // results from the exit code.
            RefUtils.DoIfValid(installFinished, () => installFinished(interactive, rebooting, needsReboot));   // Notify the caller that installation has completed
        }

        /// <summary>
        /// Gives every queued update the same state. Each one is cast to MsiUpdate, so the queue
        /// must hold only that type.
        /// </summary>
        private void SetUpdateStates(Common.UpdateState updateState)
        {
            foreach (BasePipelineUpdate update in this.UpdatesToInstall)
            {
                ((MsiUpdate)update).State = updateState;
            }
        }
        /// <summary>
        /// Order of precedence for each update: a results-file entry wins, then overall failure,
        /// then cancellation, and otherwise UnknownInstall. For example, in a failed run an update
        /// listed in the results file with its own result keeps that result, not ErrorInstalling.
        /// </summary>
        private void SetFinalUpdateStates(bool installFailed, bool installCanceled)
        {
            foreach (MsiUpdate update in this.UpdatesToInstall)
            {
                if (this.InstallHistoryById.ContainsKey(update.Id))
                {
                    // check what the results file told us about the result for this individual update
                    InstallHistoryEntry historyEntry = this.InstallHistoryById[update.Id];
                    update.State = historyEntry.ResultState;
                }
                else if (installFailed)
                {
                    this.Engine.Logger.LogInfo("Setting update state to ErrorInstalling: {0} ({1})", update.DisplayName, update.Id);
                    update.State = Common.UpdateState.ErrorInstalling;
                }
                else if (installCanceled)
                {
                    update.State = Common.UpdateState.CancelledForInstall;
                }
                else
                {
                    // success, but no results for this update! There isn't a conclusive way to mark this one
                    update.State = Common.UpdateState.UnknownInstall;
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "The exception will be logged and reported")]
        public override bool CleanUpInstall()
        {
            bool updateCleanedUp = true;
            foreach (MsiUpdate update in this.UpdatesToInstall)
            {
                try
                {
                    if (!update.CleanUpInstall())
                    {
                        updateCleanedUp = false;
                    }
                }
                catch (Exception exception)
                {
                    this.Engine.Report.LogError(Common.ErrorCode.CleanUpDistribution, "MsiPlugin:CleanUpInstall", false, exception,
                                                "There was an error deleting an update");
                }
            }

            return updateCleanedUp;
        }

        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "MetaSuiteBuilder", Justification = "CA2204 is failing to recognize the word in the custom dictonary. See http://forums.asp.net/t/1674806.aspx")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "The exception will be logged and reported")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Xml.XmlWriter.WriteComment(System.String)", Justification = "Xml comment does not need to be localized.")]
        private void Build(string suiteFolder, bool interactive)
        {
            // Get the information necessary to call MetaSuiteBuilder...
            DirectoryInfo directory = new DirectoryInfo(suiteFolder);
            // The suite folder's last name becomes the deployment name, and its parent becomes the
            // root for the build. For a folder ...\Work\Suite, that gives "Suite" and ...\Work.
            string deploymentName = directory.Name;
            string parentPath = directory.Parent.FullName; // Directory relative to which to create the deployment.

            // create the installListForBuild
            IEnumerable<MsiUpdate> updatesToBuild = CreateInstallListForBuild();

            // write the metasuite XML file
            string workingDir = this.Engine.Context.InProgressDir;
    
            // Both the generated input file and the builder log sit in InProgressDir and are
            // deleted after the build unless SaveWork is set.
            string metasuiteFile = Path.Combine(workingDir, "inputsdf.xml");
            string buildLog = Path.Combine(workingDir, "msb.log");
            // The EULA finder is used by the config writer and is disposed only after the build
            // and cleanup inside this block have finished.
            using (EulaDepotFinder eulaDepotFinder = new EulaDepotFinder(this.Engine, null))
            {
                MetaSuiteConfigCreator metaSuiteCreator = new MetaSuiteConfigCreator(
                    updatesToBuild,
                    parentPath,
                    deploymentName,
                    interactive,
                    this.Engine,
                    eulaDepotFinder);

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                // The file is written and closed before the builder is launched, so the builder
                // reads a complete document.
                using (XmlWriter writer = XmlWriter.Create(metasuiteFile, settings))
                {
                    writer.WriteStartDocument();

                    // write a descriptive comment here.
                    writer.WriteComment("This suite was auto-generated by TELRAVIK Update Service " + 
                        this.Engine.Context.UpdateServiceVersionShort);

                    metaSuiteCreator.WriteXml(writer);

                    writer.WriteEndDocument();
                }

                // Save the suite...
                string metasuiteExe = null;
                // If the builder cannot be found, buildReturnCode is set to -1 and the path to
                // null. The launch below is then skipped, and the failure branch at the end throws
                // MissingFile.
                try
                {
                    metasuiteExe = this.Engine.Context.MetaSuiteBuilderExe;
                    // check if MetaSuiteBuilder exists
                    if (!File.Exists(metasuiteExe))
                    {
                        throw new FileNotFoundException("The specified path to MetaSuiteBuilder does not exist.",
                                                        metasuiteExe);
                    }
                }
                catch (Exception e)
                {
                    Record.ReportError(this.Engine.Report, Common.ErrorCode.BuildDistError, "MsiPlugin.Build", true, e,
                                       "There was an error launching MetaSuiteBuilder to build the suite: ");
                    metasuiteExe = null;
                    this.buildReturnCode = -1;
                }

                // Library that handles launch of executables
                Common.ILaunchProcess launchProcess = new Common.LaunchProcess();

                try
                {
                    // The builder is launched only when a path was found, and the call waits for
                    // it to exit.
                    if (!string.IsNullOrEmpty(metasuiteExe))
                    {
                        // specify the XML file, the build log, and skip those pesky supportability checks
                        string cmdArgs = S.FormatInvariant("/file \"{0}\" /log \"{1}\" /allowduplicatedistributions " +
                                                           "/skiplegacydotnetdepdetection", metasuiteFile, buildLog);
                        this.Engine.Logger.Log("MsiPlugin.Build", "Launching MetaSuiteBuilder. Command-line:");
                        this.Engine.Logger.LogInfo("        " + metasuiteExe + " " + cmdArgs);
                        this.buildReturnCode = launchProcess.Launch(metasuiteExe, cmdArgs, true /*wait*/, 
                            false /*showError*/, false, false /* redirect IO */);
                    }
                }
                catch (Exception e)
                {
                    Record.ReportError(this.Engine.Report, Common.ErrorCode.BuildDistError, "MsiPlugin.Build", true, e,
                                       "There was an error launching MetaSuiteBuilder to build the suite: ");
                    this.buildReturnCode = -1;
                }

                // Each temporary file is deleted in its own try block, so a failure on one is
                // logged without stopping the other.
                if (!this.Engine.Context.SaveWork)
                {
                    // Delete temporary files.
                    try
                    {
                        if (!string.IsNullOrEmpty(metasuiteFile))
                        {
                            File.Delete(metasuiteFile);
                        }
                    }
                    catch (Exception e)
                    {
                        this.Engine.Report.LogError(Common.ErrorCode.CleanUpDistribution, "MsiPlugin:Build", false, e,
                                                    "There was an error deleting the metasuite file");
                    }
                    try
                    {
                        if (!string.IsNullOrEmpty(buildLog))
                        {
                            File.Delete(buildLog);
                        }
                    }
                    catch (Exception e)
                    {
                        this.Engine.Report.LogError(Common.ErrorCode.CleanUpDistribution, "MsiPlugin:Build", false, e,
                                                    "There was an error deleting the MetaSuiteBuilder log file");
                    }
                }

                // Success sets Suite/BuildComplete, which StageInstall checks to skip a rebuild.
                // It also drops the UncompressUpdates config section.
                if (this.buildReturnCode == 0)
                {
                    this.Engine.Config.SetObject("Suite", "BuildComplete", true);
                    this.Engine.Logger.LogInfo("    build succeeded");
                    this.Engine.Logger.LogInfo("******************* MetaSuiteBuilder Output ************************");
                    this.Engine.Logger.LogInfo(launchProcess.Output);
                    this.Engine.Logger.LogInfo("***************** End MetaSuiteBuilder Output **********************");

                    // no need to remember uncompressed files after they've been copied into the built CD/DVD/ISO image
                    try
                    {
                        this.Engine.Config.RemoveSection("UncompressUpdates");
                    }
                    catch (Exception exception)
                    {
                        this.Engine.Report.LogError(Common.ErrorCode.CleanUpDistribution, "MsiPlugin:Build", false, exception,
                                                    "There was an error removing the [SuiteUpdates] section from the config file");
                    }
                }
                else
                {
                    // Both failure paths mark the plugin not ready and set every update to
                    // ErrorInstalling before throwing. The error type shows whether the builder
                    // was missing or returned a non-zero code.
                    if (string.IsNullOrEmpty(metasuiteExe))
                    {
                        this.IsReadyForInstall = false;
                        SetUpdateStates(Common.UpdateState.ErrorInstalling);

                        throw new Common.UpdateServiceException(Common.ErrorType.MissingFile, 
                            "Error building suite. MetaSuiteBuilder could not be located.");
                    }
                    else
                    {
                        this.Engine.Logger.LogInfo("    build error: " + this.buildReturnCode);
                        this.Engine.Logger.LogInfo("******************* MetaSuiteBuilder Output ************************");
                        this.Engine.Logger.LogInfo(launchProcess.Output);
                        this.Engine.Logger.LogInfo("***************** End MetaSuiteBuilder Output **********************");

                        this.IsReadyForInstall = false;
                        SetUpdateStates(Common.UpdateState.ErrorInstalling);

                        throw new Common.UpdateServiceException(Common.ErrorType.MetaSuiteBuilder, 
                            "Error building suite, MetaSuiteBuilder returned error code " + this.buildReturnCode);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a sorted copy of the install queue. As a side effect, each update's state is set
        /// from the download mode: ReadyForLocal when downloads are Never, and
        /// ReadyForStagingDownload otherwise. Build and the restage path of StageInstall both call
        /// it.
        /// </summary>
        private IEnumerable<MsiUpdate> CreateInstallListForBuild()
        {
            List<MsiUpdate> updateList = new List<MsiUpdate>();

            foreach (MsiUpdate update in this.UpdatesToInstall)
            {   // all updates have either been downloaded or staged. Download mode determines which was the case. 
                // there's nothing to do here about all that. We just need to note what state the update is in prior 
                // to invoking the build process, so that we can use the right validation logic when we're ready to stage it
                update.State = (this.Engine.Options.DownloadMode == Common.OptionsDownloadMode.Never) ? 
                    Common.UpdateState.ReadyForLocal : Common.UpdateState.ReadyForStagingDownload;
                updateList.Add(update);
            }

            // Sort the updates so that chained MSIs are included as chained. Sort so that if you give the list to another 
            // person, he will get the same result as you.
            updateList.Sort(new InstallListComparer());

            return updateList;
        }

        /// <summary>
        /// Each pending download's checksum and location are recorded in the config before the base
        /// class starts the downloads.
        /// </summary>
        protected override void StartDownloads()
        {
            foreach(MsiUpdate update in this.UpdatesToDownload)
            {
                TemporaryDownloadCache.RecordDownloadCache(this.Engine.Config, update.DownloadChecksum, update.DownloadLocation);
            }

            base.StartDownloads();
        }
        /// <summary>
        /// Builds a keep list from the download location of every engine update that is an
        /// MsiUpdate and of every MsiUpdate in its recursive chain, then asks the cache to remove
        /// all other items. Chains under updates that are not MsiUpdate are not visited.
        /// </summary>
        protected override void CleanupCachedDownloads()
        {
            List<string> downloadsToKeep = new List<string>();
            foreach(Common.Update candidateUpdateToInstall in this.Engine.Updates)
            {
                MsiUpdate msiUpdate = candidateUpdateToInstall as MsiUpdate;

                // there main update itself
                if (msiUpdate != null)
                {
                    downloadsToKeep.Add(msiUpdate.DownloadLocation);

                    // chained updates
                    foreach (Common.Update chainedUpdate in candidateUpdateToInstall.ChainedUpdatesRecursive)
                    {
                        MsiUpdate chainedMsiUpdate = chainedUpdate as MsiUpdate;
                        if (chainedMsiUpdate != null)
                        {
                            downloadsToKeep.Add(chainedMsiUpdate.DownloadLocation);
                        }
                    }
                }
            }

            TemporaryDownloadCache.RemoveOldDownloadCacheItems(this.Engine.Config, downloadsToKeep, this.Engine.Logger);
        }


        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "The exception will be logged and reported")]
        protected void LoadHistoryFromFile(string file, ICollection<string> errorMessages)
        {
            this.InstallHistoryById.Clear();

            if ((file != null) && File.Exists(file))
            {
                XmlDocument resultsDoc = new XmlDocument();
                // With no resolver, external references in the results file are not fetched while
                // loading.
                resultsDoc.XmlResolver = null;
                try
                {
                    resultsDoc.Load(file);
                    // Every "distribution" element is read, at any depth in the document.
                    XmlNodeList resultNodes = resultsDoc.GetElementsByTagName( "distribution" );

                    foreach (XmlNode updateResult in resultNodes)
                    {
                        InstallHistoryEntry entry = new InstallHistoryEntry();
                        int attrFlags = 0;
                        if (updateResult.Attributes[ "id" ] != null)
                        {
                            entry.UpdateId = updateResult.Attributes[ "id" ].InnerText;
                            ++attrFlags;
                        }
                        if (updateResult.Attributes["name"] != null)
                        {
                            entry.Title = updateResult.Attributes[ "name" ].InnerText;
                            ++attrFlags;
                        }
                        if (updateResult.Attributes[ "result" ] != null)
                        {
                            entry.SetMetaSuiteResult(updateResult.Attributes[ "result" ].InnerText);
                            ++attrFlags;
                        }

                        // The counter reaches 3 only when id, name and result are all present, so
                        // partial entries are dropped. A later entry with the same id replaces an
                        // earlier one.
                        if( attrFlags == 3 )
                        {
                            this.InstallHistoryById[ entry.UpdateId ] = entry;
                        }
                    }

                    // Error texts are gathered only when the caller passes a collection.
                    if (errorMessages != null)
                    {
                        foreach (XmlNode errorState in resultsDoc.GetElementsByTagName("errorText"))
                        {
                            errorMessages.Add(errorState.InnerText);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A parse error is logged, not thrown. Entries added before the failure stay
                    // in the dictionary.
                    this.Engine.Report.LogError(Common.ErrorCode.ReadingHistory, "MsiPlugin:GetInstallHistory", false, e,
                                                "Error reading history file");
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "The exception will be logged and reported")]
        public override void DiscardIncompleteUpdates()
        {
            // these will not be valid the next time we run an install
            try
            {
                this.Engine.Config.RemoveSection("UncompressUpdates");
            }
            catch (Exception e)
            {
                this.Engine.Report.LogError(Common.ErrorCode.CleanUpDistribution, "MsiPlugin:Install", false, e,
                                            "There was an error removing the [UncompressUpdates] section from the config file");
            }

            // these will also not be valid the next time we run an install
            try
            {
                this.Engine.Config.RemoveSection("SuiteUpdates");
            }
            catch (Exception e)
            {
                this.Engine.Report.LogError(Common.ErrorCode.CleanUpDistribution, "MsiPlugin:Install", false, e,
                                            "There was an error removing the [SuiteUpdates] section from the config file");
            }
        }

        /// <summary>
        /// Runs after uncompression. For each queued update that has an uncompress location, it
        /// strips the autorun entries from the extracted files.
        /// </summary>
        protected override void UncompressCompleted()
        {
            // remove dochcksm.xml entries from the autorun files here
            foreach(MsiUpdate msiUpdate in this.UpdatesToInstall)
            {
                if (!string.IsNullOrEmpty(msiUpdate.UncompressLocation))
                {
                    // Suppress autorun entries so that we don't see the installation UI associated with
                    // updates from this plugin.
                    DistChecksumEditor.RemoveAutorunEntries(msiUpdate.UncompressLocation, this.Engine.Report);
                }
            }
        }
        #endregion
    }
}
