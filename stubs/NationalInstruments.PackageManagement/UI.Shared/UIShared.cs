// Stand-in for the package manager UI's shared helpers (NationalInstruments.PackageManagement.UI.Shared):
// store link controllers, URL decoding and feed-name cleaning.
using System.Net;
using System.Text.RegularExpressions;

namespace NationalInstruments.PackageManagement.UI.Shared
{
    public enum ProtocolController
    {
        NotSet,
        DisplayStoreItem,
        InstallStoreMajorVersion,
        SearchStoreItem
    }

    public static class UrlHandler
    {
        public static string Decode(string url) => WebUtility.UrlDecode(url);

        public static bool IsUrlEncoded(string text) => Decode(text) != text;
    }

    public static class FeedNameHelper
    {
        /// <summary>Keeps letters, digits, '.', '_' and '-'; every other run of characters becomes one '-'.</summary>
        public static string CreateValidFeedNameFromString(string name) => Regex.Replace(name ?? string.Empty, @"[^A-Za-z0-9._-]+", "-").Trim('-');
    }
}
