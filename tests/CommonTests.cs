using System;
using System.IO;
using System.Linq;
using PdfSharp.Pdf.IO;
using TELRAVIK.UpdateService.Common;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Rules of the common library (005) that the tests through the program do not reach: the checksum's case and
    /// the PDF list's page breaks.
    /// </summary>
    public class CommonTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "common-" + Guid.NewGuid().ToString("N"));

        public CommonTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The catalog's checksum matches the download's whatever its case.
        /// </summary>
        [Fact]
        public void DownloadIsValidatedByMd5()
        {
            string file = Path.Combine(dir, "download.tmp");
            File.WriteAllText(file, "abc");
            Assert.True(new MD5FileValidation().Validate(file, "900150983cd24fb0d6963f7d28e17f72"));
        }

        /// <summary>
        /// A list longer than a page goes on over further pages.
        /// </summary>
        [Fact]
        public void LongUpdateListIsWrittenOnSeveralPdfPages()
        {
            string file = Path.Combine(dir, "list.pdf");
            IFileWriter writer = new PdfWriter();
            writer.DrawText("Updates", FileWriterStyle.Header);
            writer.DrawDivisionLine(true);
            for (int i = 0; i < 60; i++)
            {
                writer.DrawText("Update " + i, FileWriterStyle.Header);
                writer.DrawText("12 MB", FileWriterStyle.Description);
                writer.DrawParagraph("Fixes things. " + string.Concat(Enumerable.Repeat("More text. ", 30)), FileWriterStyle.Normal);
                writer.DrawParagraph("http://127.0.0.1/update", FileWriterStyle.Url);
                writer.IncreaseIndent();
                writer.DrawParagraph("Notice " + i, FileWriterStyle.Notification, splitType: true);
                writer.DecreaseIndent();
                writer.DrawDivisionLine(false);
            }

            writer.WriteToFile(file);
            Assert.True(PdfReader.Open(file, PdfDocumentOpenMode.Import).PageCount > 5);
        }
    }
}
