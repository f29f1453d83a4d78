/*
 * Builds an UpdateCatalog from a catalog XML string in a single forward pass with XmlReader
 * subtrees. The header's status code decides whether any updates are kept, and its date is stored
 * on the plugin. Each update element in the body is handed to the plugin, which parses it into an
 * Update that is added to the catalog. A malformed update is reported and skipped, while any other
 * failure ends the whole parse as an UpdateServiceException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Xml;
using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.Plugins.Base
{
    /// <summary>
    /// Holds the updates parsed from one catalog; the constructor sets Updates to an empty list, so
    /// a new catalog has an empty list rather than null.
    /// </summary>
    public class UpdateCatalog
    {
        public UpdateCatalog()
        {
            Updates = new List<Update>();
        }

        public ICollection<Update> Updates { get; private set; }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We want to stop execution for all exception types")]
        public static UpdateCatalog FromXml(string xml, IUpdateEngine engine, Plugin plugin)
        {
            var catalog = new UpdateCatalog();

            // With no engine or plugin there is nothing to log to or parse with, so an empty
            // catalog is returned instead of throwing.
            if (engine == null || plugin == null)
            {
                return catalog;
            }

            try
            {
                // Ignoring whitespace and comments makes each Read land on markup nodes, so the
                // element checks below are not disturbed by formatting.
                var settings = new XmlReaderSettings()
                {
                    // Ignore whitespaces and comments in the XML
                    IgnoreWhitespace = true,
                    IgnoreComments = true,
                };

                using (var strReader = new StringReader(xml))
                using (XmlReader reader = XmlReader.Create(strReader, settings))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.Name)
                            {
                                case "header":
                                    // The subtree reader limits the inner loop to the header
                                    // element. Closing it at the end of the case leaves the outer
                                    // reader on the header's end tag, so the outer loop continues
                                    // with the next sibling.
                                    var header = reader.ReadSubtree();
                                    while (header.Read())
                                    {
                                        if (header.NodeType != XmlNodeType.Element)
                                        {
                                            continue;
                                        }

                                        switch (header.Name)
                                        {
                                            case "status":
                                                var code = header.GetAttribute("code");
                                                // A status code of 0 means the catalog is usable;
                                                // any other value, such as "3", clears whatever was
                                                // collected and returns an empty catalog. A missing
                                                // or non-numeric code makes int.Parse throw, and the
                                                // outer catch wraps that error.
                                                if (int.Parse(code, CultureInfo.InvariantCulture) != 0)
                                                {
                                                    Record.LogInfo(engine.Logger, "Header status has a bad code: " + code);
                                                    catalog.Updates.Clear();
                                                    return catalog;
                                                }

                                                break;

                                            case "date":
                                                using (var dateReader = header.ReadSubtree())
                                                {
                                                    // Read moves onto the date element itself so
                                                    // ReadElementContentAsDateTime can read its text;
                                                    // the result goes to the plugin, not the catalog.
                                                    dateReader.Read();
                                                    plugin.ServerDateTime = dateReader.ReadElementContentAsDateTime();
                                                }
                                                break;
                                        }
                                    }

                                    header.Close();
                                    break;

                                case "body":
                                    var body = reader.ReadSubtree();
                                    while (body.Read())
                                    {
                                        if (body.NodeType == XmlNodeType.Element && body.Name.Equals("update", StringComparison.Ordinal))
                                        {
                                            // A failure in one update is reported and swallowed
                                            // here, so the remaining update elements in the body
                                            // are still parsed.
                                            try
                                            {
                                                // The plugin will parse the payload, which in traditional
                                                // hotfix updates is a compressed file whose metadata needs
                                                // to be parsed. In theory, any plugin could implement a custom
                                                // ParseXml method.
                                                var update = plugin.ParseXml(reader.ReadSubtree());

                                                catalog.Updates.Add(update);
                                            }
                                            catch (Exception exception)
                                            {
                                                if (engine != null)
                                                {
                                                    Record.ReportError(
                                                        engine.Report,
                                                        ErrorCode.UpdateEngine_ParsingUpdatedFailed,
                                                        nameof(UpdateCatalog) + "." + nameof(FromXml),
                                                        false,
                                                        exception,
                                                        "Failed parsing update from server");
                                                }
                                            }
                                        }
                                    }

                                    body.Close();
                                    break;
                            }
                        }
                    }
                }

                return catalog;
            }
            catch (Exception exception)
            {
                // Any other exception, including XML syntax errors and a bad status or date, is
                // wrapped as a CheckingForUpdatesError.
                throw new UpdateServiceException(exception, ErrorType.CheckingForUpdatesError, "Error parsing catalog");
            }
        }
    }
}
