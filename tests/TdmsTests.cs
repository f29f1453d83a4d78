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

        [Fact]
        public void LicensedConstructorRefuses()
        {
            string path = Path.Combine(folder, "new.tdms");
            Assert.Throws<LicenseException>(() => new TdmsFile(path, new TdmsFileOptions()));
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void DeleteRemovesFileAndIndex()
        {
            string path = WriteLeadIn("data.tdms", 4713);
            File.Copy(path, path + "_index");
            TdmsFile.Delete(path);
            Assert.False(File.Exists(path));
            Assert.False(File.Exists(path + "_index"));
            Assert.Throws<ArgumentException>(() => TdmsFile.GetFileFormat(path));
        }
    }
}
