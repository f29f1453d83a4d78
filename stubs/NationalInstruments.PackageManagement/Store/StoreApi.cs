// Stand-in for the package store's client API (NationalInstruments.PackageManagement.Store and .Store.Models).
// The store answers from a local catalog file: the JSON list of StoreItem objects (DataContractJsonSerializer)
// at the path the ServiceDefinitionFactory given to InitAsync names.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using NationalInstruments.PackageManagement.Core;
using NationalInstruments.PackageManagement.Store.Models;

namespace NationalInstruments.PackageManagement.Store
{
    /// <summary>Says where the store's services are: here, the catalog file.</summary>
    public class ServiceDefinitionFactory
    {
        public ServiceDefinitionFactory(string catalogFile)
        {
            CatalogFile = catalogFile;
        }

        public string CatalogFile { get; }
    }

    /// <summary>Carries store requests (type only: this store reads its catalog file itself).</summary>
    public interface IStoreRequestExecutor
    {
    }

    public class StoreParameters
    {
        public StoreSearchParameters SearchParameters { get; set; }

        /// <summary>Matched against item names, descriptions and installer GUIDs; '*' is a wildcard.</summary>
        public string Query { get; set; }

        public string ItemId { get; set; }

        public string PackageName { get; set; }

        public class StoreSearchParameters
        {
        }
    }

    public class StoreItemsResponse
    {
        public int TotalItems => Results.Count;

        public List<StoreItem> Results { get; internal set; }
    }

    public class PackageSearchResponse
    {
        public int TotalItems => Results.Count;

        public List<PackageSearchResult> Results { get; internal set; }
    }

    /// <summary>One installer holding the package searched for: the versions it has and its feeds.</summary>
    public class PackageSearchResult
    {
        public List<MatchedPackage> MatchedPackages { get; internal set; }

        public List<StoreItemFeed> Feeds { get; internal set; }
    }

    public class MatchedPackage
    {
        public string Version { get; internal set; }
    }

    public class StoreApi : IDisposable
    {
        private List<StoreItem> _items;

        public StoreApi(string userAgent, string proxyServer)
        {
            UserAgent = userAgent;
            ProxyServer = proxyServer;
        }

        public event EventHandler<ProxyAuthenticationEventArgs> ProxyAuthenticationRequired;

        public string UserAgent { get; }

        public string ProxyServer { get; }

        public bool UsePreview { get; set; }

        public IStoreRequestExecutor RequestExecutor { get; set; }

        public Task InitAsync(ServiceDefinitionFactory serviceDefinitionFactory, CultureInfo culture)
        {
            return Task.Run(() =>
            {
                using (var stream = File.OpenRead(serviceDefinitionFactory.CatalogFile))
                {
                    _items = (List<StoreItem>)new DataContractJsonSerializer(typeof(List<StoreItem>)).ReadObject(stream);
                }
            });
        }

        public Task<StoreItemsResponse> GetItemsAsync(StoreParameters parameters)
        {
            var pattern = new Regex("^" + Regex.Escape(parameters.Query ?? "*").Replace(@"\*", ".*") + "$", RegexOptions.IgnoreCase);
            return Task.FromResult(new StoreItemsResponse
            {
                Results = Items.Where(item => new[] { item.Name, item.ShortDescription }.Concat(Installers(item).Select(i => i.Guid))
                    .Any(text => text != null && pattern.IsMatch(text))).ToList()
            });
        }

        public Task<StoreItem> GetItemAsync(StoreParameters parameters) => Task.FromResult(Items.FirstOrDefault(item => item.Id == parameters.ItemId));

        /// <summary>Each installer whose suite contents or updates hold the package, with the feeds they name.</summary>
        public Task<PackageSearchResponse> SearchPackageAsync(StoreParameters parameters)
        {
            var results = new List<PackageSearchResult>();
            foreach (var installer in Items.SelectMany(Installers))
            {
                var contents = (installer.SuiteContents ?? new List<StoreItemSuiteContent>()).Where(c => c.PackageName == parameters.PackageName).ToList();
                var updates = (installer.Updates ?? new List<StoreItemUpdate>()).Where(u => u.PackageName == parameters.PackageName).ToList();
                if (contents.Any() || updates.Any())
                {
                    results.Add(new PackageSearchResult
                    {
                        MatchedPackages = contents.Select(c => c.PackageVersion).Concat(updates.Select(u => u.PackageVersion)).Select(v => new MatchedPackage { Version = v }).ToList(),
                        Feeds = contents.SelectMany(c => c.Feeds ?? new List<StoreItemFeed>()).Concat(updates.Any() ? installer.Repositories ?? new List<StoreItemFeed>() : new List<StoreItemFeed>()).ToList()
                    });
                }
            }
            return Task.FromResult(new PackageSearchResponse { Results = results });
        }

        public void Dispose()
        {
        }

        private List<StoreItem> Items => _items ?? throw new InvalidOperationException("The store is not initialized.");

        private static IEnumerable<StoreItemInstaller> Installers(StoreItem item) =>
            (item.DownloadItems ?? new List<StoreItemDownloadItem>()).SelectMany(d => d.Installers ?? new List<StoreItemInstaller>());
    }
}

namespace NationalInstruments.PackageManagement.Store.Models
{
    public class StoreItem
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string ShortDescription { get; set; }

        public bool IsSuite { get; set; }

        public List<StoreItemDownloadItem> DownloadItems { get; set; }
    }

    public class StoreItemDownloadItem
    {
        public List<StoreItemInstaller> Installers { get; set; }
    }

    public class StoreItemInstaller
    {
        public string Guid { get; set; }

        public List<StoreItemSuiteContent> SuiteContents { get; set; }

        public List<StoreItemUpdate> Updates { get; set; }

        public List<StoreItemFeed> Repositories { get; set; }
    }

    public class StoreItemSuiteContent
    {
        public string PackageName { get; set; }

        public string PackageVersion { get; set; }

        public string Architecture { get; set; }

        public string Name { get; set; }

        public string ShortDescription { get; set; }

        public string DownloadItemVersion { get; set; }

        public List<StoreItemFeed> Feeds { get; set; }
    }

    public class StoreItemUpdate
    {
        public string PackageName { get; set; }

        public string PackageVersion { get; set; }

        public string Architecture { get; set; }

        public string UpdateVersion { get; set; }
    }

    public class StoreItemFeed
    {
        public string Path { get; set; }

        public string PackageName { get; set; }

        public string FeedType { get; set; }
    }
}
