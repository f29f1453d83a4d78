// Stand-in for the package manager client library's types (NationalInstruments.PackageManagement.Core):
// package ids and metadata, results, flags, events, requests and the library's exception.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace NationalInstruments.PackageManagement.Core
{
    public enum NIPkgResult
    {
        PackageManagerNotInstalled, PackageNotFound, FeedNotFound, InvalidPackageFile,
        DeploymentProductFailed, DeploymentCouldNotCreateSuiteDefinitionFile, FailedToCreateEmptyFeed, MainFeedSourceExportFailed,
        ExportedPackageRemoved, FailedToAddPackagesToFeed, DeploymentNoFeedsContainPackage, NoPackagesMatchSpecifiedIds,
        InconsistentDependencyFeed, DeploymentPathTooLong, IncompatibleInstallerVersion, InvalidInstaller,
        DeploymentProductSourceExportFailed, DeploymentFilenameNotFoundForPackage, PackageFromAvailableFeedsFailed,
        PackageFromInstalledCacheFailed, PackageFromStoreApiFailed, StoreApiNotConfigured,
        NIPkg_Result_NewClientRequired, NIPkgErr_FailedCreatingInstallersMutex
    }

    public enum NIPkgTransactionFlag { Default, NONE, GenerateReport }

    public enum NIPkgTransactionLockFlag { Write, Read }

    /// <summary>License is the same plugin as EulaXml (the deployment sources name it either way).</summary>
    public enum NIPkgPlugin { None, EulaXml, License = EulaXml }

    /// <summary>Add: not installed yet; Installed: replaces an older installed version; Reinstall: same version again.</summary>
    public enum NIPkgSolverTransaction { None, Add, Installed, Reinstall }

    public enum NIPkgCompareOperatorType { EqualTo, LessThan }

    public enum NIPkgRequestOption { ExtraArguments, Feed }

    public enum NIPkgRequestType { Update }

    public static class NIPkgVersion
    {
        /// <summary>The client library version; offline media made by a newer installer are refused.</summary>
        public const string kNIPkgVersionStringCompiled = "20.0.0";
    }

    public static class StringUtils
    {
        public static bool ParseBool(string value)
        {
            return value != null && new[] { "yes", "true", "1" }.Contains(value.Trim().ToLowerInvariant());
        }
    }

    public class PackageId
    {
        public PackageId(string packageName, string version, string architecture)
        {
            PackageName = packageName;
            Version = version;
            Architecture = architecture;
        }

        public string PackageName { get; }

        public string Version { get; }

        public string Architecture { get; }

        /// <summary>"name=version", or the name alone without a version.</summary>
        public string PackageString => string.IsNullOrEmpty(Version) ? PackageName : PackageName + "=" + Version;
    }

    /// <summary>A package's control fields, as one stanza of a feed's Packages index or of a package file.</summary>
    public class PackageMetadata
    {
        internal PackageMetadata(IDictionary<string, string> fields, string feedPath)
        {
            Fields = new Dictionary<string, string>(fields, StringComparer.OrdinalIgnoreCase);
            FeedPath = feedPath;
        }

        internal Dictionary<string, string> Fields { get; }

        /// <summary>The feed the package was listed in; null for an installed package.</summary>
        public string FeedPath { get; }

        public string PackageName => Field("Package");

        public string Version => Field("Version");

        public string Architecture => Field("Architecture");

        public string Section => Field("Section");

        public ulong Size => ulong.TryParse(Field("Size"), out var size) ? size : 0;

        public bool UserVisible => StringUtils.ParseBool(Field("UserVisible"));

        public NIPkgPlugin Plugin => Enum.TryParse(Field("Plugin"), true, out NIPkgPlugin plugin) ? plugin : NIPkgPlugin.None;

        public string GetAttribute(string name, CultureInfo culture) => Field(name);

        public string GetDisplayName(CultureInfo culture) => Field("DisplayName") ?? PackageName;

        public string GetDisplayVersion(CultureInfo culture) => Field("DisplayVersion") ?? Version;

        public string GetDescription(CultureInfo culture) => Field("Description") ?? string.Empty;

        public string GetReleaseNotes(CultureInfo culture) => Field("ReleaseNotes") ?? string.Empty;

        private string Field(string name) => Fields.TryGetValue(name, out var value) ? value : null;
    }

    public class PackageMetadataEventArgs : EventArgs
    {
        public PackageMetadata PackageMetadata { get; internal set; }
    }

    public class PackageTransactionInfo
    {
        public PackageMetadata TargetPackage { get; internal set; }

        public NIPkgSolverTransaction SolverTransactionType { get; internal set; }
    }

    public class PackageTransactionInfoAvailableEventArgs : EventArgs
    {
        public PackageTransactionInfo TransactionInfo { get; internal set; }
    }

    /// <summary>A configured feed: Name, Uri, and every other field of its stanza as an attribute.</summary>
    public class FeedConfiguration
    {
        public string Name { get; internal set; }

        public string Uri { get; internal set; }

        public IDictionary<string, string> Attributes { get; internal set; }
    }

    public class FeedConfigurationAvailableEventArgs : EventArgs
    {
        public FeedConfiguration FeedConfiguration { get; internal set; }

        /// <summary>The context object the request was started with.</summary>
        public object Context { get; internal set; }
    }

    /// <summary>Raised when a feed's proxy asks for credentials (never, for local feeds).</summary>
    public class ProxyAuthenticationEventArgs : EventArgs
    {
        public Uri ProxyUrl { get; set; }

        public bool Handled { get; set; }
    }

    public class NIPkgException : Exception
    {
        public NIPkgException(NIPkgResult error, PackageManager packageManager, IEnumerable<string> args = null, params Exception[] innerExceptions)
            : base(error + (args != null && args.Any() ? ": " + string.Join(", ", args) : string.Empty), innerExceptions?.FirstOrDefault())
        {
            Error = error;
            InnerExceptions = innerExceptions ?? new Exception[0];
        }

        public NIPkgResult Error { get; }

        public IEnumerable<Exception> InnerExceptions { get; }
    }

    /// <summary>
    /// A request the package manager runs on a worker thread from the moment it is made; waiting on it
    /// rethrows its error. Its result is the list of files it wrote, if any.
    /// </summary>
    public class ClientLibraryRequest : IDisposable
    {
        private readonly PackageManager _packageManager;
        private Task<List<string>> _task;
        private readonly List<string> _extraArguments = new List<string>();
        private readonly List<string> _feeds = new List<string>();
        private bool _forwardIncompatible;

        internal ClientLibraryRequest(PackageManager packageManager, Func<IEnumerable<string>> work = null)
        {
            _packageManager = packageManager;
            if (work != null)
            {
                _task = Task.Run(() => work().ToList());
            }
        }

        public void SetFlags(NIPkgTransactionFlag flags)
        {
        }

        public void SetOption(NIPkgRequestOption option, IEnumerable<string> values)
        {
            (option == NIPkgRequestOption.Feed ? _feeds : _extraArguments).AddRange(values);
        }

        /// <summary>Simulates an update of the packages named in ExtraArguments from the feeds set.</summary>
        public void PerformAsync(NIPkgRequestType type)
        {
            _task = Task.Run(() =>
            {
                _forwardIncompatible = _packageManager.SimulateInstall(_extraArguments, _feeds);
                return new List<string>();
            });
        }

        public bool IsForwardIncompatible() => _forwardIncompatible;

        public void WaitUntilRequestCompletes()
        {
            _task?.GetAwaiter().GetResult();
        }

        public IEnumerable<string> GetDownloadedFilenames()
        {
            WaitUntilRequestCompletes();
            return _task?.Result ?? new List<string>();
        }

        public void Dispose()
        {
        }
    }
}
