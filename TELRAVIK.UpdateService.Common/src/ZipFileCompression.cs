using System;
using System.IO;
using System.IO.Compression;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Unzips a downloaded file into a folder, overwriting files already there. PercentDone counts
    /// entries; Cancel stops before the next entry.
    /// </summary>
    public class ZipFileCompression : IFileCompression
    {
        /// <summary>
        /// Volatile because Cancel and PercentDone are called from other threads while Uncompress
        /// runs, and they must see each other's latest writes.
        /// </summary>
        private volatile bool canceled;
        private volatile int percentDone;

        public bool Canceled => canceled;

        public int PercentDone => percentDone;

        public void Cancel()
        {
            canceled = true;
        }

        public void Uncompress(string file, string directory)
        {
            // Reset on every run, so a Cancel from an earlier run does not stop this one; a Cancel
            // made before this call is cleared here.
            canceled = false;
            percentDone = 0;
            string root = Path.GetFullPath(directory);
            using (ZipArchive archive = ZipFile.OpenRead(file))
            {
                int done = 0;
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    if (canceled)
                    {
                        // Leaves PercentDone at the last entry's value and keeps the files already
                        // extracted.
                        return;
                    }

                    // Entries written on Windows may use '\' as separator.
                    string target = Path.GetFullPath(Path.Combine(root, entry.FullName.Replace('\\', Path.DirectorySeparatorChar)));
                    if (!target.StartsWith(root, StringComparison.Ordinal))
                    {
                        throw new IOException("Zip entry outside the target folder: " + entry.FullName);
                    }

                    // Entries ending in a separator are folders and carry no data to extract.
                    if (entry.FullName.EndsWith("/", StringComparison.Ordinal) || entry.FullName.EndsWith("\\", StringComparison.Ordinal))
                    {
                        Directory.CreateDirectory(target);
                    }
                    else
                    {
                        // Parent folders may not be listed as entries of their own, so they are
                        // created before each file.
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        entry.ExtractToFile(target, true);
                    }

                    // Integer percent of entries done, e.g. 3 of 8 entries gives 300 / 8 = 37.
                    percentDone = ++done * 100 / archive.Entries.Count;
                }
            }

            // Also reached for an archive with no entries, where the loop never divides by the
            // zero count.
            percentDone = 100;
        }
    }
}
