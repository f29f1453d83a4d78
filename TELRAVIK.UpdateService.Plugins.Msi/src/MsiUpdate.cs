#define CODE_ANALYSIS
using System;
using System.Collections.Generic;
#pragma warning disable SA1000
using System.Diagnostics.CodeAnalysis;
#pragma warning restore SA1000
using System.IO;
using System.Linq;
using System.Xml;
using TELRAVIK.UpdateService.Common;
using TELRAVIK.UpdateService.Plugins.Base;

namespace TELRAVIK.UpdateService.Plugins.Msi
{
  /// <summary>
  /// Represents the MSI plugin, which handles the MSI updates.
  /// It will parse the XML file that related to the MSI updates and
  /// create an instance of this MsiUpdate plugin. <see cref="BasePipelineUpdate"/>.
  /// </summary>
  public class MsiUpdate : BasePipelineUpdate
  {
    private readonly IInstalledSoftwareInfo installedSoftwareInfo;

    /// <summary>
    /// Initializes a new instance of the <see cref="MsiUpdate"/> class.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="setInstallAction">The set install action.</param>
    /// <param name="setChainedInstallAction">The set chained install action.</param>
    /// <param name="installedSoftwareInfo">The installed software info.</param>
    protected MsiUpdate(IContext context, Action<Update> setInstallAction, Action<Update, Update> setChainedInstallAction, IInstalledSoftwareInfo installedSoftwareInfo)
      : base(context, setInstallAction, setChainedInstallAction)
    {
      this.installedSoftwareInfo = installedSoftwareInfo;
      // The first target is created here so that PrimaryTarget (Targets[0]) always exists; parsing
      // fills it in, and any further msiTarget elements are appended after it.
      this.Targets = new List<MsiTarget>
      {
        MsiTarget.CreateForTesting(this.installedSoftwareInfo),
      };
      this.OverrideProducts = new List<OverrideProduct>();
      this.DistLocator = string.Empty;
    }

    /// <summary>
    /// Gets the targets.
    /// </summary>
    public IList<MsiTarget> Targets { get; private set; }

    /// <summary>
    /// Gets the primary target.
    /// </summary>
    public MsiTarget PrimaryTarget
    {
      get
      {
        // Never throws on an empty list because the constructor always seeds one target and
        // nothing removes it.
        return this.Targets[0];
      }
    }

    /// <summary>
    /// Gets the override products.
    /// </summary>
    public IList<OverrideProduct> OverrideProducts { get; private set; }

    /// <summary>
    /// Gets a value indicating whether [replace uncompress location].
    /// </summary>
    public override bool ReplaceUncompressLocation
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Gets or sets the dist locator.
    /// </summary>
    private string DistLocator { get; set; }

    /// <summary>
    /// Gets the self update version.
    /// </summary>
    protected override AstVersion SelfUpdateVersion
    {
      get
      {
        if (this.IsSelfUpdate)
        {
          // The self-update version is only meaningful when the primary target is the update
          // service's own product; otherwise the minimum version is reported.
          return this.PrimaryTarget.UpdateProductVersion;
        }

        return AstVersion.MinValue;
      }
    }

    /// <summary>
    /// Gets a value indicating whether [is self update].
    /// </summary>
    public override bool IsSelfUpdate
    {
      get
      {
        return this.PrimaryTarget.UpdateProductCode.Equals(UpdateConstants.UpdateServiceUpc);
      }
    }

    /// <summary>
    /// Gets the self update priority.
    /// </summary>
    protected override int SelfUpdatePriority
    {
      get
      {
        return 50;
      }
    }

    /// <summary>
    /// Gets the name of the unzip folder.
    /// </summary>
    public override string ExtractedFolderName
    {
      get
      {
        // An explicit folder override always wins over the name built from display name and
        // distribution version.
        if (!string.IsNullOrEmpty(this.ExtractedFolderOverride))
        {
          return this.ExtractedFolderOverride;
        }

        // Example: display name "Runtime Kit" with distribution version "2.1.0" yields the folder
        // name "Runtime Kit 2.1.0", after illegal file characters are stripped from the display
        // name.
        return FormattableString.Invariant($"{FileUtils.RemoveIllegalFileChars(this.DisplayName)} {this.DistributionVersion}");
      }
    }

    /// <summary>
    /// Gets the distribution version.
    /// </summary>
    public string DistributionVersion
    {
      get
      {
        // The distribution id version from the update info takes precedence; the primary target's
        // product version is only the fallback when that version is absent or empty.
        if (this.UpdateInfo != null && this.UpdateInfo.NiDistId != null && !string.IsNullOrEmpty(this.UpdateInfo.NiDistId.Version))
        {
          return this.UpdateInfo.NiDistId.Version;
        }

        return this.PrimaryTarget.UpdateProductVersion.ToString();
      }
    }

    /// <summary>
    /// Gets the targets for inclusion.
    /// </summary>
    public IEnumerable<IMsiTarget> TargetsForInclusion
    {
      get
      {
        // Primary products from the update info replace the parsed targets when at least one is
        // listed; an empty list falls back to Targets.
        if (this.UpdateInfo != null && this.UpdateInfo.PrimaryProducts.Any())
        {
          return this.UpdateInfo.PrimaryProducts;
        }
        else
        {
          return this.Targets;
        }
      }
    }

    /// <summary>
    /// Gets the primary product.
    /// </summary>
    public IEnumerable<UpdateInfoIncludedProduct> IncludedProducts
    {
      get
      {
        if (this.UpdateInfo == null)
        {
          return Enumerable.Empty<UpdateInfoIncludedProduct>();
        }

        return this.UpdateInfo.IncludedProducts;
      }
    }

    /// <summary>
    /// Gets the included products count.
    /// </summary>
    public int IncludedProductsCount
    {
      get
      {
        if (this.UpdateInfo == null)
        {
          return 0;
        }

        return this.UpdateInfo.IncludedProducts.Count;
      }
    }

    /// <summary>
    /// Gets the included primary products.
    /// </summary>
    /// <value>
    /// The included primary products.
    /// </value>
    public IEnumerable<UpdateInfoPrimaryProduct> IncludedPrimaryProducts
    {
      get
      {
        if (this.UpdateInfo == null)
        {
          return Enumerable.Empty<UpdateInfoPrimaryProduct>();
        }

        return this.UpdateInfo.PrimaryProducts;
      }
    }

    /// <summary>
    /// Gets the included primary products count.
    /// </summary>
    public int IncludedPrimaryProductsCount
    {
      get
      {
        if (this.UpdateInfo == null)
        {
          return 0;
        }

        return this.UpdateInfo.PrimaryProducts.Count;
      }
    }

    /// <summary>
    /// Gets the software type.
    /// </summary>
    public override UpdateSoftwareType SoftwareType
    {
      get
      {
        // A type set explicitly on the base wins; the distribution type from the update info is
        // only consulted while the base value is still Undefined.
        if (base.SoftwareType == UpdateSoftwareType.Undefined)
        {
          if (this.UpdateInfo == null)
          {
            return UpdateSoftwareType.Undefined;
          }
          else
          {
            return this.UpdateInfo.DistributionType;
          }
        }
        else
        {
          return base.SoftwareType;
        }
      }

      protected set
      {
        base.SoftwareType = value;
      }
    }

    /// <summary>
    /// Gets the duplication keys.
    /// </summary>
    public override IEnumerable<string> DuplicationKeys
    {
      get
      {
        foreach (var str in base.DuplicationKeys)
        {
          yield return str;
        }

        // The package GUID is added as an extra duplication key only when the distribution id is
        // configured, so two updates of the same package collapse even with different ids.
        if (this.UpdateInfo != null && this.UpdateInfo.NiDistId.Configured)
        {
          yield return this.UpdateInfo.NiDistId.PackageGuid.ToString();
        }
      }
    }

    /// <summary>
    /// Gets the included licensed products.
    /// </summary>
    public IEnumerable<UpdateInfoLicensedProduct> LicensedProducts
    {
      get
      {
        if (this.UpdateInfo == null || this.UpdateInfo.LicensedProducts == null)
        {
          return Enumerable.Empty<UpdateInfoLicensedProduct>();
        }

        return this.UpdateInfo.LicensedProducts;
      }
    }

    /// <summary>
    /// Gets the eula depot configurations.
    /// </summary>
    public UpdateInfoEulaDepot EulaDepot
    {
      get
      {
        return this.UpdateInfo?.EulaDepot;
      }
    }

    /// <summary>
    /// Prepares the uncompress location.
    /// </summary>
    /// <param name="rootFolder">The root folder.</param>
    /// <param name="otherCacheNames">The other cache names.</param>
    /// <returns>The cache name.</returns>
    public override string PrepareUncompressLocation(string rootFolder, ICollection<string> otherCacheNames)
    {
      // A location recorded in config from an earlier run is reused so a resumed update extracts
      // into the same folder; an empty string tells the caller no new cache name was allocated.
      this.UncompressLocation = this.Context.Config.GetString("UncompressUpdates", this.Id, string.Empty);
      if (!string.IsNullOrEmpty(this.UncompressLocation))
      {
        return string.Empty;
      }

      // The folder name is truncated against the root, the longest path inside the package and the
      // names already used, so extracted paths stay within length limits and do not collide.
      string folder = FileUtils.TruncatePath(this.ExtractedFolderName, rootFolder, this.UpdateInfo?.LongestPath ?? 0, otherCacheNames, LocaleUtils.CurrentSupportedCulture);

      this.UncompressLocation = Path.Combine(this.Context.InProgressDir, folder);
      // Persisting the choice keeps later runs pointing at the same folder until the entry is
      // removed.
      this.Context.Config.SetObject("UncompressUpdates", this.Id, this.UncompressLocation);
      return folder;
    }

    /// <summary>
    /// Prepares the suite location.
    /// </summary>
    /// <param name="suitePath">The suite path.</param>
    /// <param name="updatesSubfolder">The updates subfolder.</param>
    /// <param name="otherSuiteLocations">The other suite locations.</param>
    /// <returns>The cache name in suite.</returns>
    public override string PrepareSuiteLocation(string suitePath, string updatesSubfolder, ICollection<string> otherSuiteLocations)
    {
      // As with the uncompress location, a stored suite location is reused and Destination is
      // rebuilt from it; the empty return means no new name was taken.
      this.LocationInSuite = this.Context.Config.GetString("SuiteUpdates", this.Id, string.Empty);
      if (!string.IsNullOrEmpty(this.LocationInSuite))
      {
        this.Destination = Path.Combine(suitePath, this.LocationInSuite);
        return string.Empty;
      }

      string suiteUpdates = Path.Combine(suitePath, updatesSubfolder);

      string cacheName = FileUtils.TruncatePath(this.ExtractedFolderName, suiteUpdates, this.UpdateInfo?.LongestPath ?? 0, otherSuiteLocations, LocaleUtils.CurrentSupportedCulture);

      // Only the path relative to the suite is stored, so the suite root can change between runs
      // while the saved entry stays valid.
      this.LocationInSuite = Path.Combine(updatesSubfolder, cacheName);
      this.Destination = Path.Combine(suitePath, this.LocationInSuite);
      this.Context.Config.SetObject("SuiteUpdates", this.Id, this.LocationInSuite);
      return cacheName;
    }

    /// <summary>
    /// The method will parse the specfic XML file that applies to the MSI update.
    ///  <see cref="Update"/>.
    /// </summary>
    /// <param name="node">The node.</param>
    protected override void ParsePluginXml(XmlReader node)
    {
      RefUtils.Validate(node, nameof(node));

      // These four elements must appear; Validate after the read loop throws if any is missing,
      // which is reported as an ArgumentException like any other parse failure.
      var elements = new XmlUtils.RequiredElements(node.Name, "downloadUrl", "downloadChecksum", "updateProductCode", "updateProductVersion");

      try
      {
        while (node.Read())
        {
          if (node.NodeType == XmlNodeType.Element)
          {
            elements.Found(node.Name);
            switch (node.Name)
            {
              case "downloadUrl":
                this.DownloadUrl = node.ReadString();
                break;

              case "downloadChecksum":
                this.DownloadChecksum = node.ReadString();
                break;

              case "updateProductCode":
                // The version-related elements all write into the primary target; extra msiTarget
                // elements carry their own values.
                this.PrimaryTarget.UpdateProductCode = new AstGuid(node.ReadString());
                break;

              case "updateProductVersion":
                this.PrimaryTarget.UpdateProductVersion = VersionUtils.ConvertToVersion(node.ReadString());
                break;

              case "updateMinimumVersion":
                this.PrimaryTarget.UpdateMinimumVersion = VersionUtils.ConvertToVersion(node.ReadString());
                break;

              case "updateMaximumVersion":
                this.PrimaryTarget.UpdateMaximumVersion = VersionUtils.ConvertToVersion(node.ReadString());
                // The flag records that a maximum was given, so a parsed value is distinguishable
                // from the default.
                this.PrimaryTarget.UpdateMaximumVersionConfigured = true;
                break;

              case "msiTarget":
                this.Targets.Add(MsiTarget.FromXml(node.ReadSubtree(), this.installedSoftwareInfo));
                break;

              case "overrideProducts":
                {
                  // A subtree reader confines the inner loop to the overrideProducts element, so
                  // the outer reader resumes after it once the subtree is closed.
                  var overrideProducts = node.ReadSubtree();
                  while (overrideProducts.Read())
                  {
                    if (overrideProducts.NodeType == XmlNodeType.Element)
                    {
                      if (overrideProducts.Name == "overrideProduct")
                      {
                        var overrideProduct = new OverrideProduct(overrideProducts.ReadSubtree());
                        this.OverrideProducts.Add(overrideProduct);
                      }
                      else if (overrideProducts.Name == "overrideUpdate")
                      {
                        this.OverrideUpdates.Add(overrideProducts.ReadString());
                      }
                    }
                  }

                  overrideProducts.Close();
                  break;
                }
            }
          }
        }

        elements.Validate();
      }
      catch (Exception e)
      {
        // Any failure while reading, including a missing required element, surfaces as one
        // ArgumentException with the cause kept as the inner exception.
        throw new ArgumentException("Failed to parse update plugin", e);
      }

      node.Close();
    }

    /// <summary>
    /// Parses an MSI update from xml.
    /// </summary>
    /// <param name="plugin">MSI Plugin.</param>
    /// <param name="node">XmlReader pointing to update xml.</param>
    /// <param name="context">IContext.</param>
    /// <param name="installedSoftwareInfo">The installed software info.</param>
    /// <returns>MsiUpdate from the node.</returns>
    public static MsiUpdate FromXml(MsiPlugin plugin, XmlReader node, IContext context, IInstalledSoftwareInfo installedSoftwareInfo)
    {
      var u = new MsiUpdate(context, plugin.SetInstall, plugin.SetChainedInstall, installedSoftwareInfo);
      u.ParseXml(node);

      // An upgrade range given on the update applies to the primary target only when that target
      // has no range of its own.
      if (u.UpgradeRange != null && u.PrimaryTarget.UpgradeRange == null)
      {
        u.PrimaryTarget.UpgradeRange = u.UpgradeRange;
      }

      return u;
    }

    /// <inheritdoc/>
    public override bool NeedUpdate()
    {
      // Targets are checked in order: a universal target means the update is always needed, and
      // the first target with any installed version defers to the base rules; later targets are
      // not examined.
      foreach (var target in this.Targets)
      {
        if (target.IsUniversal)
        {
          return true;
        }
        else if (target.InstalledProductVersions.Any())
        {
          return base.NeedUpdate();
        }
      }

      // Reaching here means no target is universal and none has an installed version, so the
      // update is recorded as removed.
      Record.ReportRemovedUpdate(this.Context, this, "No installed product version found that the update applies to.");

      return false;
    }

    /// <summary>
    /// Flags if the UPC/UVC/triplets have already been installed
    /// at a version that is higher than what this update provides.
    /// </summary>
    public override bool AppliesToHigherVersion()
    {
      // Only targets with installed versions count; the update is treated as applying to a higher
      // version only when every such target says so, and never when there are none.
      IEnumerable<MsiTarget> nonUniversalTargets = this.Targets.Where(target => target.InstalledProductVersions.Any());
      if (nonUniversalTargets.Any())
      {
        return nonUniversalTargets.All(target => target.AppliesToHigherVersion());
      }

      return false;
    }

    /// <inheritdoc/>
    public override bool CanChainTo(Update other)
    {
      if (other == null)
      {
        return false;
      }

      // Chaining is only considered between updates of exactly the same runtime type, which also
      // makes the cast below valid.
      if (this.GetType() != other.GetType())
      {
        return false;
      }

      // The same update does not chain to itself.
      if (object.ReferenceEquals(this, other))
      {
        return false;
      }

      var otherMsiUpdate = (MsiUpdate)other;

      // Without chaining criteria, chaining falls back to target-to-target comparison: any pair of
      // matching targets is enough.
      if (this.ChainingCriteria == null || this.ChainingCriteria.Any() != true)
      {
        return this.Targets.Any(target => otherMsiUpdate.Targets.Any(otherTarget => target.CanChainTo(otherTarget)));
      }
      else
      {
        // If the other update id or core id is in the chaining criteria, then we chain.
        if (this.ChainingCriteria.Any(criterion => criterion.Id == otherMsiUpdate.Id || criterion.Id == otherMsiUpdate.CoreId))
        {
          return true;
        }

        // If any target matches any chaining criterion, then we chain.
        else if (otherMsiUpdate.Targets.Any(target => target.MatchesChainingCriteria(this.ChainingCriteria)))
        {
          return true;
        }
      }

      return false;
    }

    /// <inheritdoc/>
    public override bool OverridesUpdate(Update other)
    {
      if (other == null)
      {
        return false;
      }

      // The base class must handle case where update id in the override update list
      if (base.OverridesUpdate(other))
      {
        return true;
      }

      // Beyond the base override list, only another MsiUpdate can be overridden, and only through
      // its primary target.
      var otherMsiUpdate = other as MsiUpdate;

      // An update must be the correct type before it can override something
      if (otherMsiUpdate == null)
      {
        return false;
      }

      // If any combination of override products matches the targets of the other update, we can override it.
      foreach (var overrideTarget in this.OverrideProducts)
      {
        if (overrideTarget.Overrides(otherMsiUpdate.PrimaryTarget))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Creates the distribution locator.
    /// </summary>
    /// <returns>The location.</returns>
    [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Xml.XmlWriter.WriteComment(System.String)", Justification = "Writing an xml comment that does not need to be localized.")]
    public string CreateDistributionLocator()
    {
      string directory = this.Context.InProgressDir;
      this.DistLocator = Path.Combine(directory, this.Id + ".xml");
      // The in-progress folder is created before the locator file is written into it; creating an
      // existing folder does nothing.
      Directory.CreateDirectory(directory);

      // The distribution version is normalised through AstVersion so the locator holds the same
      // formatted version string as elsewhere.
      AstVersion version = new AstVersion(this.DistributionVersion);
      var conf = new DistLocatorConfig(this.DisplayName, version.ToString(), this.UncompressLocation);
      var settings = new XmlWriterSettings()
      {
        Indent = true,
      };
      using (XmlWriter writer = XmlWriter.Create(this.DistLocator, settings))
      {
        writer.WriteStartDocument();
        writer.WriteComment("This distribution locator was auto-generated by TELRAVIK Update Service " + this.Context.UpdateServiceVersionShort);
        conf.WriteXml(writer);
      }

      return this.DistLocator;
    }

    /// <summary>
    /// Deletes the distribution locator.
    /// </summary>
    public void DeleteDistributionLocator()
    {
      if (!string.IsNullOrEmpty(this.DistLocator) && File.Exists(this.DistLocator))
      {
        File.Delete(this.DistLocator);
      }

      // The path is cleared even when no file existed, so a second call does nothing.
      this.DistLocator = string.Empty;
    }

    /// <summary>
    /// Cleans up a partially complete update and sets its state appropriately.
    /// </summary>
    /// <param name="mode">Download mode.</param>
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "The exception will be logged and reported")]
    public override void DiscardIncompleteUpdate(OptionsDownloadMode mode)
    {
      try
      {
        if (this.IsStateIncomplete(mode))
        {
          this.Context.Logger.LogInfo("   Deleting update: " + this.DownloadLocation);

          // Regardless of whether the update is using streaming or not, we know it is
          // incomplete if it just went through the "CreateCache" state but not the
          // "Finalize" state.  If it isn't incomplete, we don't want to delete the file.
          TemporaryDownloadCache.RemoveDownloadCache(this.Context.Config, this.DownloadLocation, this.Context.Logger);

          // Only need to clean up partially extracted files if the update
          // got past the "Downloaded" state.
          if (this.State.Follows(UpdateState.Downloaded) && !string.IsNullOrEmpty(this.UncompressLocation))
          {
            var di = new DirectoryInfo(this.UncompressLocation);
            if (di.Exists)
            {
              FileUtils.ReallyDeleteDirectory(di, false);
            }
          }
        }
      }
#pragma warning disable CA1031
      catch (Exception e)
#pragma warning restore CA1031
      {
        // Cleanup errors are reported but not rethrown, so the base cleanup below always runs.
        Record.ReportError(this.Context.Report, ErrorCode.InfoCantDeleteFile, "MSIupdate.DiscardIncompleteUpdate", false, e, "Error deleting update");
      }

      base.DiscardIncompleteUpdate(mode);
    }

    /// <summary>
    /// Cleans up the update after install.
    /// </summary>
    /// <returns>Whether the update indicated it was ok to deleted the file.</returns>
    public bool CleanUpInstall()
    {
      // Delete the distribution locator, but only if we aren't
      // saving our work for the next run.
      if (!this.Context.SaveWork)
      {
        this.DeleteDistributionLocator();
      }

      // Only updates that were installed or have no state may have their files deleted.
      if (this.State == UpdateState.Installed || this.State == UpdateState.Undefined)
      {
        this.Context.Config.RemoveObject("DisplayedUpdates", this.Id);
        this.Context.Config.RemoveObject("ToastedUpdates", this.Id);
        return true;
      }

      return false;
    }

    /// <summary>
    /// Perform a simple pre-install validation of the Update file.
    /// Already extracted files are checked against their checksum file first,
    /// then the downloaded file is checked against the download checksum.
    /// </summary>
    /// <param name="fileValidator">The file validator.</param>
    /// <returns>True if file validation was handled by this method; false if it wasn't and should be handled by its creator.</returns>
    public override bool PreValidate(IFileValidation fileValidator)
    {
      RefUtils.Validate(fileValidator, nameof(fileValidator));

      string checksumDir = string.Empty;
      string checksumFile = string.Empty;

      // The suite destination is checked first and the uncompress location second; when both hold
      // an id file, the uncompress location's checksum file and folder win because they are
      // assigned last.
      string nidistPath = Path.Combine(this.Destination, "nidist.id");
      if (File.Exists(nidistPath))
      {
        Record.LogInfo(this.Context.Logger, "   Update destination exists in suite. Validating checksums: {0}", this.Destination);

        AstIniFile nidistFile = new AstIniFile(nidistPath, this.Context.Report);
        // An empty checksum file name skips extracted-file validation and moves on to the download
        // checksum.
        checksumFile = nidistFile.GetString("Volume Id", "MD5ChecksumFile", string.Empty);
        checksumDir = this.Destination;
      }

      nidistPath = Path.Combine(this.UncompressLocation, "nidist.id");
      if (File.Exists(nidistPath))
      {
        Record.LogInfo(this.Context.Logger, "   Update destination exists in uncompress location. Validating checksums: {0}", this.UncompressLocation);

        AstIniFile nidistFile = new AstIniFile(nidistPath, this.Context.Report);
        checksumFile = nidistFile.GetString("Volume Id", "MD5ChecksumFile", string.Empty);
        checksumDir = this.UncompressLocation;
      }

      if (!string.IsNullOrEmpty(checksumFile))
      {
        Record.LogInfo(this.Context.Logger, "      Found checksum file: {0}", checksumFile);
        string checksumPath = Path.Combine(checksumDir, checksumFile);
        string commandPath = this.Context.MetaSuiteNifcivExe;
        string commandArgs = StringUtils.FormatInvariant("-v -startDir \"{0}\" -xmlPath \"{1}\"", checksumDir, checksumPath);
        Record.LogInfo(this.Context.Logger, "      Calling {0} {1}.", commandPath, commandArgs);
        // Validation is only attempted when both the checksum file and the validator executable
        // exist; otherwise, or on a non-zero exit code, the downloaded file is checked next.
        if (File.Exists(checksumPath) && File.Exists(commandPath))
        {
          ILaunchProcess nifcivProcess = new LaunchProcess();
          int exitCode = nifcivProcess.Launch(commandPath, commandArgs, true, false, true, true);
          Record.LogInfo(this.Context.Logger, "      NIFCIV returned {0}.", exitCode);
          if (exitCode == 0)
          {
            // A zero exit code means the extracted files are intact, so download and extraction
            // can be skipped.
            this.State = UpdateState.Validated;
            return true;
          }
        }
      }

      if (File.Exists(this.DownloadLocation))
      {
        Record.LogInfo(this.Context.Logger, "   File exists in download location. Validating checksum.");
        if (fileValidator.Validate(this.DownloadLocation, this.DownloadChecksum))
        {
          Record.LogInfo(this.Context.Logger, "   Checksum matches, update does not need to be downloaded again.");
          // A matching download is marked Downloaded rather than Validated, so it still goes
          // through extraction.
          this.State = UpdateState.Downloaded;
          return true;
        }
      }

      Record.LogInfo(this.Context.Logger, "   Update needs to be downloaded again.");
      // When neither check succeeds, the base class decides how validation proceeds.
      return base.PreValidate(fileValidator);
    }

    /// <summary>
    /// Restages the update.
    /// </summary>
    public void Restage()
    {
      if (Directory.Exists(this.UncompressLocation))
      {
        Record.LogInfo(this.Context.Logger, "   Update needs be added to the suite: {0}", this.UncompressLocation);

        // Copy the whole directory back to the suite.
        FileUtils.CopyDirectory(new DirectoryInfo(this.UncompressLocation), this.Destination, true, true);
      }
    }

    /// <inheritdoc/>
    public override bool Matches(NotificationComponentText notifyComponent)
    {
      if (this.UpdateInfo == null || notifyComponent == null)
      {
        return false;
      }

      // Check to see if it is the distribution or any product in the update's products.
      if (notifyComponent.Guid.Equals(this.UpdateInfo.NiDistId.Id))
      {
        return true;
      }

      return this.UpdateInfo.IncludedProducts.Any(p => notifyComponent.HasComponentId(p.Id));
    }

    /// <inheritdoc />
    public override bool Matches(UpdateComponentIdentifier component)
    {
      RefUtils.Validate(component, nameof(component));

      if (component.ComponentType == UpdateComponentIdentifier.UpdateComponentType.DistributionUpdate)
      {
        if (this.UpdateInfo != null && this.UpdateInfo.NiDistId.Valid)
        {
          AstVersion dVersion = VersionUtils.ConvertToVersion(this.UpdateInfo.NiDistId.Version);
          // A distribution match requires the id, the converted version and the language to be
          // equal.
          return this.UpdateInfo.NiDistId.Id.Equals(component.Id) && dVersion.Equals(component.Version) && this.UpdateInfo.NiDistId.Lang.Equals(component.Lang);
        }
      }
      else if (component.ComponentType == UpdateComponentIdentifier.UpdateComponentType.ProductUpdate)
      {
        if (this.UpdateInfo != null && this.UpdateInfo.IncludesProduct(component.Id, component.Version))
        {
          return true;
        }
      }

      return false;
    }

    /// <inheritdoc />
    public override bool Matches(SerialNumber serialNumber)
    {
      // Unlike the overload with an out parameter, this one does not validate the serial number
      // before use.
      return this.UpdateInfo != null && this.UpdateInfo.LicensedProducts.Any(p => serialNumber.IsSerialNumberForProduct(p));
    }

    /// <inheritdoc />
    public override bool Matches(SerialNumber serialNumber, out IEnumerable<UpdateInfoLicensedProduct> matchingProducts)
    {
      RefUtils.Validate(serialNumber, nameof(serialNumber));
      var list = new List<UpdateInfoLicensedProduct>();

      if (this.UpdateInfo == null)
      {
        matchingProducts = list;
        return false;
      }

      foreach (UpdateInfoLicensedProduct product in this.UpdateInfo.LicensedProducts)
      {
        if (serialNumber.IsSerialNumberForProduct(product))
        {
          list.Add(product);
        }
      }

      matchingProducts = list;
      return list.Count > 0;
    }

    /// <inheritdoc/>
    public override void SetInstalling(INotifyApi notifyApi)
    {
      RefUtils.Validate(notifyApi, nameof(notifyApi));
      if (this.UpdateInfo == null)
      {
        return;
      }

      // Distribution state is only reported for a valid distribution id; included products are
      // reported regardless.
      if (this.UpdateInfo.NiDistId != null && this.UpdateInfo.NiDistId.Valid)
      {
        notifyApi.SetInstallingDistribution(this.UpdateInfo.NiDistId.Id.ToString(), this.UpdateInfo.NiDistId.Version, this.UpdateInfo.NiDistId.Lang);
      }

      foreach (var product in this.UpdateInfo.IncludedProducts)
      {
        notifyApi.SetInstallingProduct(product.Id.ToString(), product.Version.ToString());
      }
    }

    /// <inheritdoc/>
    public override void SetAvailable(INotifyApi notifyApi)
    {
      RefUtils.Validate(notifyApi, nameof(notifyApi));
      if (this.UpdateInfo == null)
      {
        return;
      }

      if (this.UpdateInfo.NiDistId != null && this.UpdateInfo.NiDistId.Valid)
      {
        notifyApi.SetAvailableDistribution(this.UpdateInfo.NiDistId.Id.ToString(), this.UpdateInfo.NiDistId.Version, this.UpdateInfo.NiDistId.Lang);
      }

      foreach (var product in this.UpdateInfo.IncludedProducts)
      {
        notifyApi.SetAvailableProduct(product.Id.ToString(), product.Version.ToString());
      }
    }

    /// <inheritdoc/>
    public override void SetInstalling(IRulesEngineApi rulesEngineApi)
    {
      RefUtils.Validate(rulesEngineApi, nameof(rulesEngineApi));
      if (this.UpdateInfo == null)
      {
        return;
      }

      if (this.UpdateInfo.NiDistId != null && this.UpdateInfo.NiDistId.Valid)
      {
        rulesEngineApi.SetInstallingDistribution(this.UpdateInfo.NiDistId.Id.ToString(), this.UpdateInfo.NiDistId.Version, this.UpdateInfo.NiDistId.Lang);
      }

      foreach (var product in this.UpdateInfo.IncludedProducts)
      {
        rulesEngineApi.SetInstallingProduct(product.Id.ToString(), product.Version.ToString());
      }
    }

    /// <inheritdoc/>
    public override void SetAvailable(IRulesEngineApi rulesEngineApi)
    {
      RefUtils.Validate(rulesEngineApi, nameof(rulesEngineApi));
      if (this.UpdateInfo == null)
      {
        return;
      }

      if (this.UpdateInfo.NiDistId != null && this.UpdateInfo.NiDistId.Valid)
      {
        rulesEngineApi.SetAvailableDistribution(this.UpdateInfo.NiDistId.Id.ToString(), this.UpdateInfo.NiDistId.Version, this.UpdateInfo.NiDistId.Lang);
      }

      foreach (var product in this.UpdateInfo.IncludedProducts)
      {
        rulesEngineApi.SetAvailableProduct(product.Id.ToString(), product.Version.ToString());
      }
    }

    /// <inheritdoc/>
    public override IEnumerable<Notification> GetNotificationsFromNotifyManager(INotifyManager notifyManager)
    {
      // Notifications for the distribution come first, then those for each included product; every
      // notification is tagged with this update as its parent before it is yielded.
      if (this.UpdateInfo != null && this.UpdateInfo.NiDistId.Valid)
      {
        foreach (Notification notification in notifyManager.GetNotificationsForDistribution(this.UpdateInfo.NiDistId.Id.ToString(), this.UpdateInfo.NiDistId.Version, this.UpdateInfo.NiDistId.Lang))
        {
          notification.ParentUpdate = this;
          yield return notification;
        }
      }

      foreach (var product in this.IncludedProducts)
      {
        foreach (Notification notification in notifyManager.GetNotificationsForProduct(product.Id.ToString(), product.Version.ToString()))
        {
          notification.ParentUpdate = this;
          yield return notification;
        }
      }
    }

    /// <summary>
    /// Determines if an update should be checked for hiding when
    /// side by side products are involved.
    /// </summary>
    /// <returns>Boolean.</returns>
    public virtual bool EvaluateSideBySideHiding()
    {
      if (this.UpdateInfo == null)
      {
        return false;
      }

      // The update is hidden only if at least one target is among the included products and every
      // matching target's upgrade version is already on the system.
      bool productMatch = false;

      // Determine if we should hide the update based off of if the
      // installed version already matches what the update would upgrade to
      // as well as is it actually needed on the box
      foreach (MsiTarget msiTarget in this.Targets)
      {
        if (this.UpdateInfo.IncludesProduct(msiTarget.UpdateProductCode, msiTarget.UpdateProductVersion))
        {
          productMatch = true;

          if (!msiTarget.UpgradeVersionAlreadyOnSystem())
          {
            // One matching target whose upgrade version is not yet installed is enough to keep the
            // update visible.
            return false;
          }
        }
      }

      return productMatch;
    }
  }
}
