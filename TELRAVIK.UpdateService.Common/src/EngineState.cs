/*
 * Persists engine state between runs as an XML file whose root holds update, serial, pluginCache,
 * notificationCache and checkType elements. LoadStateFile reads this file into flat saved records:
 * update ids with their related ids, serial numbers with SSP status, expiry and products, and
 * cache file names with checksums. SaveStateFile writes the same layout from live Update and
 * SerialNumber objects and computes MD5 checksums of the cache files as it goes. Unknown elements
 * are skipped on load, while a repeated single-valued child raises a non-fatal config exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TELRAVIK.UpdateService.Common
{
    public class EngineState
    {
        public IList<SavedUpdateState> Updates { get; private set; }
        public IList<SavedSerialNumberState> SerialNumbers { get; private set; }
        public IList<SavedCacheFile> PluginCacheFiles { get; private set; }
        public SavedCacheFile NotificationCacheFile { get; private set; }
        public OptionsUpdateSearchType CheckType { get; private set; }

        /// <summary>
        /// Private, so instances come only from LoadStateFile; the state starts empty with
        /// CheckType None, which is also what a missing file yields.
        /// </summary>
        private EngineState()
        {
            this.Updates = new List<SavedUpdateState>();
            this.SerialNumbers = new List<SavedSerialNumberState>();
            this.PluginCacheFiles = new List<SavedCacheFile>();
            this.NotificationCacheFile = null;
            this.CheckType = OptionsUpdateSearchType.None;
        }

        /// <summary>
        /// Loads the default formatted state file. If the specified file does not exist, an empty state is returned.
        /// </summary>
        /// <param name="path">Specifies the path and filename of the state file</param>
        /// <returns>Returns an EngineState instance that is populated with the contents of the specified state file.</returns>
        public static EngineState LoadStateFile(string path)
        {
            EngineState state = new EngineState();

            if (!File.Exists(path))
            {
                // If no file exists, just assume a clean install and return an empty state.
                return state;
            }

            // Malformed XML makes XDocument.Load throw; unlike a missing file, it is not turned
            // into an empty state.
            var xmldoc = XDocument.Load(path);

            // Only direct children of the root are read, matched by local name so that any
            // namespace is ignored. Repeated update, serial and pluginCache elements accumulate,
            // while a later notificationCache or checkType overwrites an earlier one.
            foreach (var entry in xmldoc.Root.Elements())
            {
                switch (entry.Name.LocalName)
                {
                    case "update":
                        state.Updates.Add(ParseUpdate(entry));
                        break;
                    case "serial":
                        state.SerialNumbers.Add(ParseSerialNumber(entry));
                        break;
                    case "pluginCache":
                        state.PluginCacheFiles.Add(ParseCacheFile(entry));
                        break;
                    case "notificationCache":
                        state.NotificationCacheFile = ParseCacheFile(entry);
                        break;
                    case "checkType":
                        OptionsUpdateSearchType checkType;
                        // The value is matched case-insensitively; an unparseable value keeps the
                        // previous CheckType (None if none was read) instead of failing the load.
                        if (Enum.TryParse(entry.Value, true, out checkType))
                        {
                            state.CheckType = checkType;
                        }
                        break;
                }
            }

            return state;
        }

        private static SavedUpdateState ParseUpdate(XElement entry)
        {
            SavedUpdateState result = new SavedUpdateState();

            foreach (var info in entry.Elements())
            {
                switch (info.Name.LocalName)
                {
                    case "id":
                        // Id starts as an empty string, so only a second id after a non-empty one
                        // throws; an empty first id can still be replaced.
                        if (!String.IsNullOrEmpty(result.Id))
                        {
                            throw new UpdateServiceNonFatalException(ErrorType.ConfigError, "Multiple IDs defined for one update in Update Service state file");
                        }
                        result.Id = info.Value;
                        break;
                    // Chained and includes elements may repeat, and each one adds one id in
                    // document order. On save, includes is written from the update's IncludedBy.
                    case "chained":
                        result.ChainedUpdates.Add(info.Value);
                        break;
                    case "includes":
                        result.IncludedUpdates.Add(info.Value);
                        break;
                }
            }

            return result;
        }

        private static SavedSerialNumberState ParseSerialNumber(XElement entry)
        {
            SavedSerialNumberState result = new SavedSerialNumberState();

            foreach (var info in entry.Elements())
            {
                switch (info.Name.LocalName)
                {
                    case "number":
                        if (!String.IsNullOrEmpty(result.Number))
                        {
                            throw new UpdateServiceNonFatalException(ErrorType.ConfigError, "Multiple numbers defined for one serial in Update Service state file");
                        }
                        result.Number = info.Value;
                        break;
                    case "sspstatus":
                        // Status is nullable so that "not yet seen" differs from every enum value.
                        if (result.Status != null)
                        {
                            throw new UpdateServiceNonFatalException(ErrorType.ConfigError, "Multiple ssp statuses defined for one serial in Update Service state file");
                        }
                        SerialNumberSspStatus status;
                        // Unlike checkType, this parse is case-sensitive, and a bad value throws
                        // instead of being ignored.
                        if (!Enum.TryParse(info.Value, out status))
                        {
                            throw new UpdateServiceNonFatalException(ErrorType.ConfigError, "Unable to parse ssp status for serial in Update Service state file");
                        }
                        result.Status = status;
                        break;
                    case "expirationtime":
                        // DateTime.MinValue marks an unset expiry, so an earlier element holding
                        // exactly that value does not count as a duplicate.
                        if (result.SspExpiration != DateTime.MinValue)
                        {
                            throw new UpdateServiceNonFatalException(ErrorType.ConfigError, "Multiple expiration times defined for one serial in Update Service state file");
                        }
                        // The explicit XElement-to-DateTime conversion parses the XML date format
                        // and throws FormatException on bad text.
                        result.SspExpiration = (DateTime)info;
                        break;
                    case "product":
                        // Both the version and isCore attributes must be present; if either is
                        // missing, this line throws.
                        UpdateInfoLicensedProduct product = new UpdateInfoLicensedProduct
                        {
                            Package = info.Value,
                            Version = VersionUtils.ConvertToVersion(info.Attribute("version").Value),
                            IsCore = (bool)info.Attribute("isCore")
                        };
                        result.Products.Add(product);
                        break;
                }
            }

            return result;
        }

        private static SavedCacheFile ParseCacheFile(XElement entry)
        {
            // The element text is the file name; the checksum is optional and becomes null, not
            // the constructor's empty string, when the attribute is absent.
            SavedCacheFile file = new SavedCacheFile
            {
                FileName = entry.Value,
                Checksum = entry.Attribute("checksum")?.Value
            };
            return file;
        }

        /// <summary>
        /// Saves the provided information as an engine state file at the specified location
        /// </summary>
        /// <param name="path">Specifies the path and filename of the state file to save.</param>
        /// <param name="checkType">Specifies the UpdateSearchType that should be saved to the stage file.</param>
        /// <param name="availableUpdates">Specifies the collection of available software Updates that should be saved to the state file.</param>
        /// <param name="serialNumbers">Specifies the collection of SerialNumbers that should be saved to the state file.</param>
        /// <param name="pluginCacheFiles">Specifies the paths of cache files that should be saved to the state file.</param>
        /// <param name="notificationCacheFile">Specifies the path of the notification cache file.</param>
        public static void SaveStateFile(string path, OptionsUpdateSearchType checkType, IEnumerable<Update> availableUpdates, IEnumerable<SerialNumber> serialNumbers, IEnumerable<string> pluginCacheFiles, string notificationCacheFile)
        {
            // notificationCacheFile is not checked here, because null or empty simply means no
            // notification element is written.
            availableUpdates.Validate("availableUpdates");
            serialNumbers.Validate("serialNumbers");
            pluginCacheFiles.Validate("pluginCacheFiles");

            var md5FileValidation = new MD5FileValidation();

            var cacheFiles = new List<XElement>();
            foreach (var cacheFile in pluginCacheFiles)
            {
                XAttribute attribute = null;
                // A checksum attribute is added only when a non-empty checksum comes back;
                // otherwise the null attribute is ignored by XElement, and the element later loads
                // with a null Checksum.
                var checksum = md5FileValidation.CalculateChecksum(cacheFile);
                if (!String.IsNullOrEmpty(checksum))
                {
                    attribute = new XAttribute("checksum", checksum);
                }
                // The full path is stored as the element text, whereas the notification file below
                // keeps only its file name.
                cacheFiles.Add(new XElement("pluginCache", new object[] { cacheFile, attribute }));
            }

            XElement notificationXElement = null;
            if (!String.IsNullOrEmpty(notificationCacheFile))
            {
                XAttribute attribute = null;
                // The checksum is computed from the full path, but only Path.GetFileName of it is
                // written.
                var checksum = md5FileValidation.CalculateChecksum(notificationCacheFile);
                if (!String.IsNullOrEmpty(checksum))
                {
                    attribute = new XAttribute("checksum", checksum);
                }
                notificationXElement = new XElement("notificationCache", new object[] { Path.GetFileName(notificationCacheFile), attribute });
            }

            // XElement flattens the nested LINQ sequences into the body and drops null content
            // such as an absent notification element. The queries over the input collections run
            // here. The element order is checkType, updates, serials, plugin caches, then
            // notification; loading does not depend on this order.
            XDocument xdoc = new XDocument(new XElement("body", new object[] {
                new XElement("checkType", new object[] { checkType }),
                                        from u in availableUpdates
                                        select new XElement("update",
                                                new XElement("id", new object[] { u.Id }),
                                                    from c in u.ChainedUpdates
                                                    select new XElement("chained", c.Id),
                                                    from i in u.IncludedBy
                                                    select new XElement("includes", i.Id)),
                                        from s in serialNumbers
                                        select new XElement("serial",
                                                              new XElement("number", new string[] { s.Number }),
                                                              new XElement("sspstatus", new string[] { s.Ssp.ToString() }),
                                                              new XElement("expirationtime", s.SspExpires),
                                                              from p in s.Products
                                                              select new XElement("product",
                                                                      p.Package,
                                                                      new XAttribute("isCore", p.IsCore),
                                                                      new XAttribute("version", p.Version))),
                                        cacheFiles,
                                        notificationXElement
                                        }
                                     )
                                   );

            // Saving replaces any existing file at path.
            xdoc.Save(path);
        }

        /// <summary>
        /// Records an update by id strings only, not by object references.
        /// </summary>
        public class SavedUpdateState
        {
            public string Id { get; set; }
            public IList<string> ChainedUpdates { get; private set; }
            public IList<string> IncludedUpdates { get; private set; }

            public SavedUpdateState()
            {
                this.Id = string.Empty;
                this.ChainedUpdates = new List<string>();
                this.IncludedUpdates = new List<string>();
            }
        }

        /// <summary>
        /// A null Status and a MinValue SspExpiration mean the element has not been seen yet, which
        /// the duplicate checks in ParseSerialNumber rely on.
        /// </summary>
        public class SavedSerialNumberState
        {
            public string Number { get; set; }
            public SerialNumberSspStatus? Status { get; set; }
            public DateTime SspExpiration { get; set; }
            public IList<UpdateInfoLicensedProduct> Products { get; private set; }

            public SavedSerialNumberState()
            {
                this.Number = string.Empty;
                this.Status = null;
                this.SspExpiration = DateTime.MinValue;
                this.Products = new List<UpdateInfoLicensedProduct>();
            }
        }

        /// <summary>
        /// Checksum defaults to empty, but ParseCacheFile can set it to null when the attribute is
        /// absent.
        /// </summary>
        public class SavedCacheFile
        {
            public string FileName { get; set; }
            public string Checksum { get; set; }

            public SavedCacheFile()
            {
                this.FileName = string.Empty;
                this.Checksum = string.Empty;
            }
        }
    }
}
