/*
 * Carries a package manager and an optional store API for feed lookup. SkipStoreSearch is true
 * exactly when no store API was given. Unique feed names are whatever FeedNameHelper derives from
 * the base name.
 */
using NationalInstruments.PackageManagement.Core;
using NationalInstruments.PackageManagement.Store;
using NationalInstruments.PackageManagement.UI.Shared;

namespace NationalInstruments.PackageManagement.Deployment
{
    public class FeedLocatorInformation : IFeedLocatorInformation
    {
        public FeedLocatorInformation(PackageManager packageManager, StoreApi storeApi)
        {
            PackageManager = packageManager;
            StoreApi = storeApi;
        }

        public PackageManager PackageManager { get; }

        public StoreApi StoreApi { get; }

        public bool SkipStoreSearch => (StoreApi == null);

        public string GenerateUniqueFeedName(string baseFeedName)
        {
            return FeedNameHelper.CreateValidFeedNameFromString(baseFeedName);
        }
    }
}
