using System;
using System.IO;
using System.Xml.Linq;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.Plugins.Msi
{
    /// <summary>
    /// Static helper that edits a distribution's checksum file in place. Every failure is caught
    /// and reported, and the caller receives a bool.
    /// </summary>
    public static class DistChecksumEditor
    {
        /// <summary>
        /// Remove autorun.exe and autorun.inf from the dist checksum file. This is needed for
        /// media-specific building of the pkg. Ideally, we would have it so the dist checksum file
        /// had the correct checksum and the correct entries. The user could then, if needed, delete the
        /// specific files they did not want that were causing tampering errors. We cannot rely on the
        /// distribution to be correct for many cases. For instance, it is the customer's responsibility
        /// to delete AutoRun.exe in LabVIEW. Additionally, it is packaging's responsibility to delete
        /// autorun.inf/exe in Media-specific cases. The problem is in the customer wanting to move those
        /// files 'off' the media. If that were the case, we would need to modify the dist checksum file.
        /// </summary>
        /// <param name="path">Path to the root of the distribution.</param>
        /// <param name="report">If present will be supplied with errors</param>
        /// <returns>true on success else false</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "The exception is being reported. The vast majority of customers are not in the situation this is intended to work around and gain nothing by Update Service erroring out.")]
        public static bool RemoveAutorunEntries(string path, IReport report)
        {
            // Any exception in this block, including ones thrown deliberately below, ends in the
            // catch and returns false. Nothing propagates to the caller.
            try
            {
                if (!Directory.Exists(path))
                {
                    throw new UpdateServiceException(ErrorType.InvalidPath, "The specified path does not exist: {0}", path);
                }

                // The distribution root must contain nidist.id. Its "Volume Id" section names the
                // checksum file relative to that root.
                var distChecksumPath = Path.Combine(path, "nidist.id");
                if (!File.Exists(distChecksumPath))
                {
                    throw new UpdateServiceException(ErrorType.InvalidPath, "The nidist.id file does not exist: {0}", distChecksumPath);
                }

                var ini = new AstIniFile(distChecksumPath, null);

                // A missing key returns the empty default, and the check below turns that into an
                // InvalidPath error.
                var checksumFile = ini.GetString("Volume Id", "MD5ChecksumFile", string.Empty);
                
                if (string.IsNullOrEmpty(checksumFile))
                {
                    throw new UpdateServiceException(ErrorType.InvalidPath, "The specified nidist.id does not contain a path to the checksum file: {0}", distChecksumPath);
                }

                // If the key holds an absolute path, Path.Combine returns it unchanged, so the
                // root is ignored.
                var fullChecksumPath = Path.Combine(path, checksumFile);

                if (!File.Exists(fullChecksumPath))
                {
                    throw new UpdateServiceException(ErrorType.InvalidPath, "The specified checksum file does not exist: {0}", fullChecksumPath);
                }

                // Checksum file is often readonly. First set the file to normal so we can perform the writes.
                File.SetAttributes(fullChecksumPath, FileAttributes.Normal);


                // Holy crap! Linq to XML is an incredibly powerful tool! This LINQ query is selecting all elements that do not have the
                // name (case insensitive) autorun.exe or autorun.inf - and then creating a new XDocument with these. Then saving the
                // new XDocument to the file. This is a great extension method example!
                var root = XDocument.Load(fullChecksumPath).Elements().First();
                // Each child of the root element must have a "name" child, otherwise Value throws
                // a NullReferenceException and the method returns false. The match is a suffix
                // match that ignores case, so "disk1\AutoRun.EXE" is dropped too. Only child
                // elements are copied, so root attributes and the XML declaration details are not
                // kept.
                var resultDoc = new XDocument(new XElement(root.Name, root.Elements().Where(e => !e.Element("name").Value.EndsWith("autorun.exe", StringComparison.OrdinalIgnoreCase) && !e.Element("name").Value.EndsWith("autorun.inf", StringComparison.OrdinalIgnoreCase))));
                // The file is rewritten in place. The read-only attribute was cleared earlier, so
                // this write can succeed, and the attribute is not restored afterwards.
                resultDoc.Save(fullChecksumPath);
                return true;
            }
            catch (Exception e)
            {
                // The report may be null, as the parameter documentation says it is optional. The
                // false flag is passed through as it stands.
                Record.ReportError(report,
                                   ErrorCode.UpdateServicePluginProcessorError,
                                   "DistChecksumEditor.RemoveAutorunEntries",
                                   false,
                                   e,
                                   "Failed to modify distribution checksum file");

                return false;
            }
        }
    }
}
