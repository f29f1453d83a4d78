using System;
using NationalInstruments.PackageManagement.UI.Shared;

namespace NationalInstruments.PackageManagement.Deployment
{
    /// <summary>
    /// Parses a Protocol URI from the store
    /// </summary>
    public class ProtocolUriParser
    {
        private static readonly string _nipkgScheme = "nipkg";
        private static readonly string _storeUrlHost = "store";
        private static readonly string _displayAction = "item/";
        private static readonly string _installAction = "install-item/";
        private static readonly string _searchAction = "items";

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtocolUriParser"/> class with the specified URI.
        /// </summary>
        /// <param name="uriString">The URI to parse.</param>
        public ProtocolUriParser(string uriString)
        {
            // Stays NotSet, and so invalid, unless one of the exact forms below matches.
            this.Controller = ProtocolController.NotSet;

            if (!string.IsNullOrEmpty(uriString))
            {
                // The string is decoded before parsing; a string that still is not an absolute URI
                // makes the Uri constructor throw.
                var uri = new Uri(UrlHandler.Decode(uriString));
                if (uri.Scheme == _nipkgScheme && uri.Host == _storeUrlHost)
                {
                    var segments = uri.Segments;

                    if (segments.Length > 2)
                    {
                        this.Version = segments[1];

                        var action = segments[2];

                        // Matches only when "items" is the last segment, since an inner segment
                        // would end in "/".
                        if (action == _searchAction)
                        {
                            this.Controller = ProtocolController.SearchStoreItem;
                            return;
                        }

                        // Display and install need a fourth segment holding the id; any segments
                        // after it are ignored.
                        if (segments.Length > 3)
                        {
                            var idPath = segments[3];

                            // Remove any trailing / character
                            if (idPath.EndsWith("/", StringComparison.Ordinal))
                            {
                                idPath = idPath.Remove(idPath.Length - 1);
                            }

                            if (action == _displayAction)
                            {
                                this.StoreItemID = idPath;
                                this.Controller = ProtocolController.DisplayStoreItem;
                                return;
                            }

                            if (action == _installAction)
                            {
                                // Any id is accepted for install; only display ids are checked in
                                // IsValid.
                                this.StoreInstallerGuid = idPath;
                                this.Controller = ProtocolController.InstallStoreMajorVersion;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the URI is valid or not.
        /// </summary>
        public bool IsValid
        {
            get
            {
                switch (this.Controller)
                {
                    case ProtocolController.NotSet:
                        return false;
                    case ProtocolController.DisplayStoreItem:
                        return this.IsValidStoreItemId(this.StoreItemID);
                    case ProtocolController.InstallStoreMajorVersion:
                    case ProtocolController.SearchStoreItem:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Gets the version of the URI.
        /// </summary>
        public string Version { get; private set; }

        /// <summary>
        /// Gets the store item ID from the URI.
        /// </summary>
        public string StoreItemID { get; private set; }

        /// <summary>
        /// Gets the store installer GUID from the URI.
        /// </summary>
        public string StoreInstallerGuid { get; private set; }

        /// <summary>
        /// Gets the controller type of the URI.
        /// </summary>
        public ProtocolController Controller { get; private set; }

        private bool IsValidStoreItemId(string storeItemId)
        {
            // A display id is valid only if it has no spaces or slashes, is not URL encoded and
            // parses as an int, so for example "42" passes and "4 2" fails.
            return !storeItemId.Contains(" ") &&
                    !storeItemId.Contains("/") &&
                    !UrlHandler.IsUrlEncoded(storeItemId) &&
                    int.TryParse(storeItemId, out int result);
        }
    }
}
