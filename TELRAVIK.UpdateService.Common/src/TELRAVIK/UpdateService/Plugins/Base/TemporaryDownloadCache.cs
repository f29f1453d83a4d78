using System;
using System.Collections.Generic;
using System.IO;
using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.Plugins.Base
{
    /// <summary>
    /// Records temporary download files under the "DownloadCache" config key, keyed by local path,
    /// so that files left behind can be deleted later.
    /// </summary>
    public static class TemporaryDownloadCache
    {
        public static void RecordDownloadCache(IUpdateConfig config, string checksum, string localFile)
        {
            // Does nothing when config is invalid. The file is then not tracked for later cleanup.
            RefUtils.DoIfValid(
                config,
                () => config.SetObject("DownloadCache", localFile, checksum));
        }

        public static void RemoveDownloadCache(IUpdateConfig config, string localFile, ILogger logger)
        {
            Record.Log(logger, nameof(TemporaryDownloadCache) + "." + nameof(RemoveDownloadCache), "Removing file " + localFile);
            if (File.Exists(localFile))
            {
                Record.LogInfo(logger, "   file exists: deleting");
                try
                {
                    File.Delete(localFile);
                }
                catch (IOException)
                {
                    Record.LogInfo(logger, "   File.Delete threw an exception!");

                    // IO exceptions occur when the target file is in use. The
                    // DLL framework and the update service system both
                    // call this method under copy/download conditions - on
                    // the same file. As a result sometimes this will throw
                    // and we just ignore it - because the item will remain
                    // in the config file for periodic cleanup
                }
            }

            // The config entry is removed only once the file is really gone. A file that could not
            // be deleted keeps its record so a later cleanup can retry it.
            if (!File.Exists(localFile) && config != null)
            {
                Record.LogInfo(logger, "   file gone: removing from config");
                config.RemoveObject("DownloadCache", localFile);
            }

            Record.Log(logger, nameof(TemporaryDownloadCache) + "." + nameof(RemoveDownloadCache), "Done");
        }

        /// <summary>
        /// Before we start a download, remove all the items
        /// from the download cache config key we know have been corresponding to updates that
        /// the update service has lost track of
        /// </summary>
        /// <param name="config">Configuration interface</param>
        /// <param name="currentFiles">A list of the files it knows about</param>
        /// <param name="logger">Debug file for removal info</param>
        public static void RemoveOldDownloadCacheItems(
            IUpdateConfig config,
            ICollection<string> currentFiles,
            ILogger logger)
        {
            if (config == null || currentFiles == null)
            {
                return;
            }

            // Stale entries are gathered first and removed afterwards, so the config is not
            // changed while its items are being enumerated.
            var cachedItems = config.GetItems("DownloadCache", false);

            var oldFileItems = new List<string>();

            foreach (var downloadedItem in cachedItems)
            {
                // This is an exact string match against the caller's paths, so a path with
                // different case or form counts as stale.
                if (!currentFiles.Contains(downloadedItem))
                {
                    // We have this record, but they don't, so they're out
                    // of sync with what we think we have in persistent
                    // storage
                    oldFileItems.Add(downloadedItem);
                }
            }

            if (oldFileItems.Count > 0)
            {
                foreach (var oldFile in oldFileItems)
                {
                    RemoveDownloadCache(config, oldFile, logger);
                }
            }
        }
    }
}
