// Stand-in for the package manager client library (NationalInstruments.PackageManagement.Core.PackageManager),
// working in process on local (or http) feed folders.
//
// Setting: the package manager counts as installed only when its state folder exists. The folder is the
// constructor's argument, or, when that is null, the environment variable NIPKG_STATE_DIR. It holds:
//   Feeds      configured feeds, one stanza each: "Name:", "Uri:", any other field is an attribute
//   Installed  installed packages, one stanza each (the fields of a Packages index)
//   Cache/     package files of installed packages (GetFromCache)
//   Installer/ the package manager's own installer files (Install.exe ...), copied onto offline media
// A feed is a folder (or URL) with a "Packages" index: stanzas of "Field: value" lines, blank-line separated,
// with Package, Version, Architecture, Depends ("b (>= 1.0), c"), Filename (relative to the feed), Plugin...
// A package file here starts with its own control stanza as text; anything after the first blank line is payload.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace NationalInstruments.PackageManagement.Core
{
    public class PackageManager : IDisposable
    {
        private static readonly SemaphoreSlim TransactionSemaphore = new SemaphoreSlim(1, 1);
        private readonly string _stateDirectory;

        public PackageManager(string stateDirectory)
        {
            _stateDirectory = stateDirectory ?? Environment.GetEnvironmentVariable("NIPKG_STATE_DIR");
        }

        public event EventHandler<FeedConfigurationAvailableEventArgs> FeedConfigurationAvailable;

        public event EventHandler<PackageTransactionInfoAvailableEventArgs> PackageTransactionInfoAvailable;

        public event EventHandler<PackageMetadataEventArgs> InstalledPackageMetadataAvailable;

        /// <summary>Raised for each package that GetFeedPackages or ListDependencies finds.</summary>
        public event EventHandler<PackageMetadataEventArgs> PackageMetadataAvailable;

        /// <summary>
        /// This stub never raises this event. The library raises it when a proxy asks for
        /// credentials.
        /// </summary>
        public event EventHandler<ProxyAuthenticationEventArgs> ProxyAuthenticationRequired;

        /// <summary>The package manager's own installer files.</summary>
        public string InstallerDirectory => Path.Combine(_stateDirectory ?? string.Empty, "Installer");

        /// <summary>
        /// Here the package manager counts as installed whenever the state folder exists. The
        /// library instead checks whether the package manager is installed on the machine.
        /// </summary>
        public bool IsInstalled() => !string.IsNullOrEmpty(_stateDirectory) && Directory.Exists(_stateDirectory);

        /// <summary>Opens a session for the calling program (nothing to open for local feeds).</summary>
        public void InitializeSession(string clientName, string clientVersion, string logFile = null)
        {
        }

        public IDisposable CreateTransactionLock(NIPkgTransactionLockFlag flag = NIPkgTransactionLockFlag.Write)
        {
            if (flag == NIPkgTransactionLockFlag.Write)
            {
                TransactionSemaphore.Wait();
            }
            return new TransactionLock { _released = flag == NIPkgTransactionLockFlag.Write ? 0 : 1 };
        }

        public ClientLibraryRequest UpdateFeed() => Request(() => ConfiguredFeeds().ForEach(feed => ReadFeed(feed.Uri)));

        public ClientLibraryRequest GetFeedConfigurations() => Request(() => ConfiguredFeeds().ForEach(feed => RaiseFeed(feed, null)));

        public ClientLibraryRequest GetInstalledPackages() =>
            Request(() => Installed().ForEach(p => InstalledPackageMetadataAvailable?.Invoke(this, new PackageMetadataEventArgs { PackageMetadata = p })));

        public ClientLibraryRequest GetFeedPackages(string feedPath) =>
            Request(() => ReadFeed(feedPath).ForEach(p => PackageMetadataAvailable?.Invoke(this, new PackageMetadataEventArgs { PackageMetadata = p })));

        /// <summary>The packages and all they depend on, from the installed packages or else the configured feeds, plus the feeds given.</summary>
        public ClientLibraryRequest ListDependencies(IEnumerable<string> packageStrings, IEnumerable<string> feeds, bool installedOnly)
        {
            return Request(() =>
            {
                var candidates = (installedOnly ? Installed() : ConfiguredFeeds().SelectMany(f => ReadFeed(f.Uri))).Concat(feeds.SelectMany(ReadFeed)).ToList();
                Resolve(packageStrings, candidates).ForEach(p => PackageMetadataAvailable?.Invoke(this, new PackageMetadataEventArgs { PackageMetadata = p }));
            });
        }

        /// <summary>The newest version of each installed package found in the named feeds, when it is newer than the installed one.</summary>
        public ClientLibraryRequest GetUpgradablePackages(IEnumerable<string> feedNames)
        {
            return Request(() =>
            {
                var installed = Installed();
                foreach (var group in FeedUris(feedNames).SelectMany(ReadFeed).GroupBy(p => p.PackageName))
                {
                    var newest = group.OrderBy(p => p.Version, VersionComparer).Last();
                    if (installed.Any(i => i.PackageName == newest.PackageName && CompareVersion(i.Version, newest.Version) < 0))
                    {
                        RaiseTransaction(newest, NIPkgSolverTransaction.Installed);
                    }
                }
            });
        }

        public ClientLibraryRequest OpenClientLibraryRequest() => new ClientLibraryRequest(this);

        public ClientLibraryRequest CreateFeed(string feedPath, NIPkgTransactionFlag flags) =>
            Request(() => { Directory.CreateDirectory(feedPath); WriteStanzas(Path.Combine(feedPath, "Packages"), new List<Dictionary<string, string>>()); });

        /// <summary>Adds a stanza for each package file to the feed's index, with Filename relative to the feed.</summary>
        public ClientLibraryRequest AddPackagesToFeed(string feedPath, IEnumerable<string> packageFiles, NIPkgTransactionFlag flags)
        {
            return Request(() =>
            {
                var index = Path.Combine(feedPath, "Packages");
                var stanzas = File.Exists(index) ? ReadStanzas(File.ReadAllText(index)) : new List<Dictionary<string, string>>();
                foreach (var file in packageFiles)
                {
                    var fields = ReadPackageFile(file).Fields;
                    fields["Filename"] = Uri.UnescapeDataString(new Uri(Path.GetFullPath(feedPath) + "/").MakeRelativeUri(new Uri(Path.GetFullPath(file))).ToString());
                    fields["Size"] = new FileInfo(file).Length.ToString(CultureInfo.InvariantCulture);
                    stanzas.RemoveAll(s => Key(s) == Key(fields));
                    stanzas.Add(fields);
                }
                WriteStanzas(index, stanzas);
            });
        }

        /// <summary>Copies the packages (and with includeDependencies what they depend on) from the configured feeds.</summary>
        public ClientLibraryRequest DownloadPackage(IEnumerable<string> packageStrings, string outputDirectory, bool includeDependencies, NIPkgTransactionFlag flags, string logFile = null)
        {
            return Request(() => Download(packageStrings, ConfiguredFeeds().SelectMany(f => ReadFeed(f.Uri)).ToList(), outputDirectory, includeDependencies));
        }

        public ClientLibraryRequest DownloadPackage(IEnumerable<string> packageStrings, IEnumerable<string> feeds, string outputDirectory, bool includeDependencies)
        {
            return Request(() => Download(packageStrings, feeds.SelectMany(ReadFeed).ToList(), outputDirectory, includeDependencies));
        }

        /// <summary>Installs the packages (name=version) from the configured feeds: each replaces the installed package of its name.</summary>
        public ClientLibraryRequest Install(IEnumerable<string> packageStrings)
        {
            return Request(() =>
            {
                var packages = packageStrings.Select(s => Find(s, ConfiguredFeeds().SelectMany(f => ReadFeed(f.Uri)))).ToList();
                var installed = StateFile("Installed");
                installed.RemoveAll(s => packages.Any(p => s.TryGetValue("Package", out var name) && name == p.PackageName));
                WriteStanzas(Path.Combine(_stateDirectory, "Installed"), installed.Concat(packages.Select(p => p.Fields)));
            });
        }

        /// <summary>Copies installed packages' files from the package cache.</summary>
        public ClientLibraryRequest GetFromCache(IEnumerable<string> packageStrings, string outputDirectory, NIPkgTransactionFlag flags, string logFile = null)
        {
            return Request(() =>
            {
                var cache = Path.Combine(_stateDirectory, "Cache");
                var cached = Directory.Exists(cache) ? Directory.GetFiles(cache).Select(ReadPackageFile).ToList() : new List<PackageMetadata>();
                return packageStrings.Select(s => Copy(Find(s, cached), outputDirectory)).ToList();
            });
        }

        /// <summary>Raises FeedConfigurationAvailable, with the given context, for each configured feed that lists one of the packages.</summary>
        public ClientLibraryRequest ListSourceFeedsForAvailablePackages(IEnumerable<string> packageStrings, NIPkgTransactionFlag flags, object context)
        {
            return Request(() =>
            {
                foreach (var feed in ConfiguredFeeds().Where(f => packageStrings.Any(s => TryFind(s, ReadFeed(f.Uri)) != null)))
                {
                    RaiseFeed(feed, context);
                }
            });
        }

        public bool CompareVersions(string version1, NIPkgCompareOperatorType op, string version2)
        {
            var result = CompareVersion(version1, version2);
            return op == NIPkgCompareOperatorType.EqualTo ? result == 0 : op == NIPkgCompareOperatorType.LessThan ? result < 0 : result > 0;
        }

        public void Dispose()
        {
        }

        /// <summary>Reports what installing the packages from the feeds (names of configured feeds or paths) would add; true if one is forward incompatible.</summary>
        internal bool SimulateInstall(IEnumerable<string> packageStrings, IEnumerable<string> feeds)
        {
            var installed = Installed();
            var resolved = Resolve(packageStrings, FeedUris(feeds).SelectMany(ReadFeed).ToList());
            foreach (var package in resolved)
            {
                var current = installed.FirstOrDefault(i => i.PackageName == package.PackageName);
                var compared = current == null ? -1 : CompareVersion(current.Version, package.Version);
                if (compared < 0 || packageStrings.Any(s => s.Split('=')[0] == package.PackageName))
                {
                    RaiseTransaction(package, current == null ? NIPkgSolverTransaction.Add : compared < 0 ? NIPkgSolverTransaction.Installed : NIPkgSolverTransaction.Reinstall);
                }
            }
            return resolved.Any(p => StringUtils.ParseBool(p.GetAttribute("ForwardIncompatible", CultureInfo.InvariantCulture)));
        }

        private ClientLibraryRequest Request(Action work) => new ClientLibraryRequest(this, () => { work(); return new string[0]; });

        private ClientLibraryRequest Request(Func<IEnumerable<string>> work) => new ClientLibraryRequest(this, work);

        private void RaiseFeed(FeedConfiguration feed, object context) =>
            FeedConfigurationAvailable?.Invoke(this, new FeedConfigurationAvailableEventArgs { FeedConfiguration = feed, Context = context });

        private void RaiseTransaction(PackageMetadata package, NIPkgSolverTransaction type) =>
            PackageTransactionInfoAvailable?.Invoke(this, new PackageTransactionInfoAvailableEventArgs { TransactionInfo = new PackageTransactionInfo { TargetPackage = package, SolverTransactionType = type } });

        private List<string> Download(IEnumerable<string> packageStrings, List<PackageMetadata> candidates, string outputDirectory, bool includeDependencies)
        {
            var packages = includeDependencies ? Resolve(packageStrings, candidates) : packageStrings.Select(s => Find(s, candidates)).ToList();
            return packages.Select(p => Copy(p, outputDirectory)).ToList();
        }

        private string Copy(PackageMetadata package, string outputDirectory)
        {
            var source = package.FeedPath == null ? package.Fields["Filename"] : Combine(package.FeedPath, package.Fields.TryGetValue("Filename", out var name) ? name : FileName(package));
            var target = Path.Combine(outputDirectory, Path.GetFileName(source));
            Directory.CreateDirectory(outputDirectory);
            if (IsUrl(source))
            {
                using (var client = new WebClient())
                {
                    client.DownloadFile(source, target);
                }
            }
            else if (!string.Equals(Path.GetFullPath(source), Path.GetFullPath(target), StringComparison.Ordinal))
            {
                File.Copy(source, target, true);
            }
            return target;
        }

        /// <summary>The packages named and, transitively, what they depend on; the newest candidate that fits each.</summary>
        private List<PackageMetadata> Resolve(IEnumerable<string> packageStrings, List<PackageMetadata> candidates)
        {
            var result = new List<PackageMetadata>();
            var pending = new Queue<PackageMetadata>(packageStrings.Select(s => Find(s, candidates)));
            while (pending.Count > 0)
            {
                var package = pending.Dequeue();
                if (result.Any(p => p.PackageName == package.PackageName))
                {
                    continue;
                }
                result.Add(package);
                var depends = package.GetAttribute("Depends", CultureInfo.InvariantCulture) ?? string.Empty;
                foreach (Match match in Regex.Matches(depends, @"([^,\s(]+)\s*(?:\(\s*([<>=]+)\s*([^)\s]+)\s*\))?"))
                {
                    var op = match.Groups[2].Value;
                    var fits = candidates.Where(c => c.PackageName == match.Groups[1].Value && (op.Length == 0 || Fits(c.Version, op, match.Groups[3].Value)));
                    pending.Enqueue(fits.OrderBy(c => c.Version, VersionComparer).LastOrDefault()
                        ?? throw new NIPkgException(NIPkgResult.PackageNotFound, this, new[] { match.Value, package.PackageName }));
                }
            }
            return result;
        }

        private bool Fits(string version, string op, string required)
        {
            var c = CompareVersion(version, required);
            return op == "=" ? c == 0 : op.StartsWith(">") ? (c > 0 || (c == 0 && op.Contains("="))) : (c < 0 || (c == 0 && op.Contains("=")));
        }

        private PackageMetadata Find(string packageString, IEnumerable<PackageMetadata> candidates) =>
            TryFind(packageString, candidates) ?? throw new NIPkgException(NIPkgResult.PackageNotFound, this, new[] { packageString });

        private static PackageMetadata TryFind(string packageString, IEnumerable<PackageMetadata> candidates)
        {
            var parts = packageString.Split('=');
            return candidates.Where(c => c.PackageName == parts[0] && (parts.Length == 1 || c.Version == parts[1]))
                .OrderBy(c => c.Version, VersionComparer).LastOrDefault();
        }

        private List<FeedConfiguration> ConfiguredFeeds()
        {
            return StateFile("Feeds").Select(s => new FeedConfiguration
            {
                Name = s["Name"],
                Uri = s["Uri"],
                Attributes = s.Where(f => f.Key != "Name" && f.Key != "Uri").ToDictionary(f => f.Key, f => f.Value)
            }).ToList();
        }

        private IEnumerable<string> FeedUris(IEnumerable<string> feeds)
        {
            var configured = ConfiguredFeeds();
            return feeds.Select(f => configured.FirstOrDefault(c => c.Name == f)?.Uri ?? f).ToList();
        }

        private List<PackageMetadata> Installed() => StateFile("Installed").Select(s => new PackageMetadata(s, null)).ToList();

        private List<Dictionary<string, string>> StateFile(string name)
        {
            if (!IsInstalled())
            {
                throw new NIPkgException(NIPkgResult.PackageManagerNotInstalled, this);
            }
            var path = Path.Combine(_stateDirectory, name);
            return File.Exists(path) ? ReadStanzas(File.ReadAllText(path)) : new List<Dictionary<string, string>>();
        }

        private List<PackageMetadata> ReadFeed(string feed)
        {
            var index = Combine(feed, "Packages");
            string text;
            try
            {
                if (IsUrl(index))
                {
                    using (var client = new WebClient())
                    {
                        text = client.DownloadString(index);
                    }
                }
                else
                {
                    text = File.ReadAllText(index);
                }
            }
            catch (Exception e) when (e is IOException || e is WebException || e is UnauthorizedAccessException)
            {
                throw new NIPkgException(NIPkgResult.FeedNotFound, this, new[] { feed }, e);
            }
            return ReadStanzas(text).Select(s => new PackageMetadata(s, feed)).ToList();
        }

        /// <summary>The control stanza at the head of a package file; Filename is set to the file's path.</summary>
        private PackageMetadata ReadPackageFile(string file)
        {
            var head = File.ReadAllText(file);
            var stanzas = ReadStanzas(head.Split(new[] { "\n\n", "\r\n\r\n" }, 2, StringSplitOptions.None)[0]);
            if (stanzas.Count == 0 || !stanzas[0].ContainsKey("Package"))
            {
                throw new NIPkgException(NIPkgResult.InvalidPackageFile, this, new[] { file });
            }
            stanzas[0]["Filename"] = Path.GetFullPath(file);
            return new PackageMetadata(stanzas[0], null);
        }

        private static List<Dictionary<string, string>> ReadStanzas(string text)
        {
            var stanzas = new List<Dictionary<string, string>>();
            foreach (var block in Regex.Split(text.Replace("\r", string.Empty), @"\n\s*\n"))
            {
                var fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var line in block.Split('\n').Where(l => l.Contains(":")))
                {
                    var colon = line.IndexOf(':');
                    fields[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
                if (fields.Count > 0)
                {
                    stanzas.Add(fields);
                }
            }
            return stanzas;
        }

        private static void WriteStanzas(string path, IEnumerable<Dictionary<string, string>> stanzas)
        {
            var text = new StringBuilder();
            foreach (var stanza in stanzas)
            {
                foreach (var field in stanza)
                {
                    text.Append(field.Key).Append(": ").Append(field.Value).Append('\n');
                }
                text.Append('\n');
            }
            File.WriteAllText(path, text.ToString());
        }

        private static string Key(IDictionary<string, string> s) => s["Package"] + "=" + s["Version"] + "=" + (s.TryGetValue("Architecture", out var a) ? a : null);

        private static string FileName(PackageMetadata p) => $"{p.PackageName}_{p.Version}_{p.Architecture}.nipkg";

        private static bool IsUrl(string path) => path.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || path.StartsWith("https://", StringComparison.OrdinalIgnoreCase);

        private static string Combine(string feed, string relative) => IsUrl(feed) ? feed.TrimEnd('/') + "/" + relative : Path.GetFullPath(Path.Combine(feed, relative));

        private static readonly IComparer<string> VersionComparer = Comparer<string>.Create(CompareVersion);

        /// <summary>Compares part by part (split at . - + ~), numerically where both parts are numbers.</summary>
        private static int CompareVersion(string version1, string version2)
        {
            var a = (version1 ?? string.Empty).Split('.', '-', '+', '~');
            var b = (version2 ?? string.Empty).Split('.', '-', '+', '~');
            for (var i = 0; i < Math.Max(a.Length, b.Length); i++)
            {
                var x = i < a.Length ? a[i] : "0";
                var y = i < b.Length ? b[i] : "0";
                var c = long.TryParse(x, out var nx) && long.TryParse(y, out var ny) ? nx.CompareTo(ny) : string.CompareOrdinal(x, y);
                if (c != 0)
                {
                    return Math.Sign(c);
                }
            }
            return 0;
        }

        private sealed class TransactionLock : IDisposable
        {
            internal int _released;

            public void Dispose()
            {
                if (Interlocked.Exchange(ref _released, 1) == 0)
                {
                    TransactionSemaphore.Release();
                }
            }
        }
    }
}
