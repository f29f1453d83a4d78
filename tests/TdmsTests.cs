using System;
using System.ComponentModel;
using System.IO;
using NationalInstruments.Tdms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The TDMS library (014): licensed constructors refuse; the static file calls that need no licence
    /// run on the native stand-in libcvitdms.so.
    /// </summary>
    public class TdmsTests : IDisposable
    {
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tdms-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        // A segment lead-in: tag, ToC mask, version number, next segment offset, raw data offset.
        private string WriteLeadIn(string name, int version)
        {
            string path = Path.Combine(folder, name);
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(new[] { (byte)'T', (byte)'D', (byte)'S', (byte)'m' });
                writer.Write(0x0E);
                writer.Write(version);
                writer.Write(0L);
                writer.Write(0L);
            }
            return path;
        }

        [Theory]
        [InlineData("file")]
        [InlineData("group")]
        [InlineData("channel")]
        [InlineData("property")]
        public void LicensedConstructorRefuses(string kind)
        {
            string path = Path.Combine(folder, "new.tdms");
            Assert.Throws<LicenseException>(() =>
            {
                switch (kind)
                {
                    case "file": new TdmsFile(path, new TdmsFileOptions()); break;
                    case "group": new TdmsChannelGroup("group", "description"); break;
                    case "channel": new TdmsChannel("channel", TdmsDataType.Double, "description", "V"); break;
                    default: new TdmsProperty("property", TdmsPropertyDataType.Double, 1.0); break;
                }
            });
            Assert.False(File.Exists(path));
        }

        [Theory]
        [InlineData(4712, TdmsFileFormat.Version10)]
        [InlineData(4713, TdmsFileFormat.Version20)]
        public void GetFileFormatReadsTheLeadIn(int version, TdmsFileFormat expected)
        {
            Assert.Equal(expected, TdmsFile.GetFileFormat(WriteLeadIn("data.tdms", version)));
        }

        [Fact]
        public void DeleteRemovesFileAndIndex()
        {
            string path = WriteLeadIn("data.tdms", 4713);
            File.Copy(path, path + "_index");
            TdmsFile.Delete(path);
            Assert.False(File.Exists(path));
            Assert.False(File.Exists(path + "_index"));
        }

        [Fact]
        public void MissingPathGivesWrapperExceptions()
        {
            string path = Path.Combine(folder, "missing.tdms");
            Assert.Throws<ArgumentException>(() => TdmsFile.GetFileFormat(path));
            TdmsException error = Assert.Throws<TdmsException>(() => TdmsFile.Defragment(path));
            Assert.Equal(-6601, error.ErrorCode);
            Assert.StartsWith("The file could not be opened." + Environment.NewLine, error.Message);
        }
    }
}
