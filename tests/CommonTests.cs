using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Xml;
using PdfSharp.Pdf.IO;
using TELRAVIK.UpdateService.Common;
using TELRAVIK.UpdateService.Plugins.Base;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules of the common library (005) that checking for and installing updates rest on.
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

        private static string UpdateXml(string id, string critical, string extra = "", bool withSsp = true)
        {
            return $"<update><productName>Product {id}</productName><ID>{id}</ID><displayVersion>2.1</displayVersion>" +
                $"<critical>{critical}</critical><softwareType code=\"hardwareDriver\"/>{(withSsp ? "<requiresSSP>false</requiresSSP>" : "")}" +
                $"<plugin><downloadUrl>files/{id}.zip</downloadUrl></plugin>{extra}</update>";
        }

        [Fact]
        public void CatalogIsParsedIntoUpdates()
        {
            string catalog = "<anyRoot><header><status code=\"0\"/><date>2026-01-02T03:04:05Z</date></header><body>" +
                UpdateXml("good", "true") +
                UpdateXml("newer", "false", "<targetClient minimumVersion=\"99.0\">Update Service</targetClient>") +
                UpdateXml("broken", "false", withSsp: false) +
                "</body></anyRoot>";
            var context = new Context(null) { Logger = new Logger() };
            var engine = (IUpdateEngine)new EngineProxy(context).GetTransparentProxy();
            using (var plugin = new TestPlugin())
            {
                plugin.Initialize(engine);
                plugin.Respond(catalog);
                plugin.CollectSystemInformation(OptionsUpdateSearchType.Critical);
                Assert.Equal(DownloadCatalogResult.Success, plugin.DownloadCatalog(OptionsUpdateSearchType.Critical, CancellationToken.None));
                plugin.CommitWorkingCatalog();

                CatalogParseResult result = plugin.ParseCatalogs(engine, false);

                Update update = Assert.Single(result.Updates);
                Assert.Equal("good", update.Id);
                Assert.Equal("Product good 2.1", update.DisplayName);
                Assert.Same(UpdateSeverity.Critical, update.Severity);
                Assert.Equal(UpdateSoftwareType.Driver, update.SoftwareType);
                Assert.True(result.UpdatesRemovedDueToUSMinVersion);
                Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc), plugin.ServerDateTime.ToUniversalTime());
            }

            // A required element missing fails the update with the code's own error.
            var broken = new TestUpdate(context);
            var error = Assert.Throws<UpdateServiceException>(() => broken.ParseXml(XmlReader.Create(new StringReader(UpdateXml("broken", "false", withSsp: false)))));
            Assert.Contains("requiresSSP", error.InnerException.InnerException.Message);
        }

        [Theory]
        [InlineData("1.0", "1.0.0.0", 0)]
        [InlineData("1.2", "1.10", -1)]
        [InlineData("2.0.1", "2.0.0.9", 1)]
        [InlineData("5", "4.99", 1)]
        public void VersionsCompareByNumber(string left, string right, int expected)
        {
            AstVersion a = VersionUtils.ConvertToVersion(left), b = VersionUtils.ConvertToVersion(right);
            Assert.Equal(expected, Math.Sign(a.CompareTo(b)));
            Assert.Equal(expected == 0, a == b);
            Assert.Equal(expected < 0, a < b);
            Assert.Equal(left.Contains(".") ? left : left + ".0", a.ToString());
        }

        [Theory]
        [InlineData("{6F1B5AF8-3C0E-4A44-8D3A-2B9F5C0D1E7A}", "6f1b5af8-3c0e-4a44-8d3a-2b9f5c0d1e7a", true)]
        [InlineData("{6F1B5AF8-3C0E-4A44-8D3A-2B9F5C0D1E7A}", "{6F1B5AF8-3C0E-4A44-8D3A-2B9F5C0D1E7B}", false)]
        public void GuidsCompareWithoutBracesOrCase(string left, string right, bool equal)
        {
            var a = new AstGuid(left);
            Assert.Equal(equal, a.Equals(new AstGuid(right)));
            Assert.Equal(equal, a == right);
            Assert.True(a != (string)null);
            Assert.Equal(left, a.ToString());
        }

        [Fact]
        public void OptionsSurviveInConfigFile()
        {
            string file = Path.Combine(dir, "config.ini");
            var context = new Context(null) { Config = new AstIniFile(file, null) };
            var next = new DateTime(2026, 3, 4, 5, 6, 7);
            var options = new UpdateOptions(context)
            {
                ScheduleDay = OptionsScheduleDay.Thursday,
                ScheduleHour = 17,
                DownloadMode = OptionsDownloadMode.Save,
                NextScheduledCheck = next
            };
            context.SessionSaved = new[] { "a", "b" };

            context.Config = new AstIniFile(file, null);
            var reread = new UpdateOptions(context);
            Assert.Equal(OptionsScheduleDay.Thursday, reread.ScheduleDay);
            Assert.Equal(17, reread.ScheduleHour);
            Assert.Equal(OptionsDownloadMode.Save, reread.DownloadMode);
            Assert.Equal(next, reread.NextScheduledCheck);
            Assert.Null(reread.FirstPeriodicFailure);
            Assert.Equal(new[] { "a", "b" }, context.SessionSaved);
            Assert.Contains("NextCheckDate=" + next.Ticks, File.ReadAllText(file));
        }

        [Theory]
        [InlineData("900150983cd24fb0d6963f7d28e17f72", true)]
        [InlineData("900150983CD24FB0D6963F7D28E17F72", true)]
        [InlineData("900150983cd24fb0d6963f7d28e17f73", false)]
        public void DownloadIsValidatedByMd5(string checksum, bool valid)
        {
            string file = Path.Combine(dir, "download.tmp");
            File.WriteAllText(file, "abc");
            Assert.Equal(valid, new MD5FileValidation().Validate(file, checksum));
        }

        [Fact]
        public void DownloadIsUnzipped()
        {
            string zip = Path.Combine(dir, "update.zip"), target = Path.Combine(dir, "out");
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry("setup/nidist.id").Open()))
            {
                writer.Write("[Volume Id]");
            }

            var unzip = new ZipFileCompression();
            unzip.Uncompress(zip, target);
            Assert.Equal("[Volume Id]", File.ReadAllText(Path.Combine(target, "setup", "nidist.id")));
            Assert.Equal(100, unzip.PercentDone);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void UpdateListIsWrittenToFile(bool pdf)
        {
            string file = Path.Combine(dir, pdf ? "list.pdf" : "list.txt");
            IFileWriter writer = pdf ? (IFileWriter)new PdfWriter() : new PlaintextWriter();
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
            if (pdf)
            {
                Assert.True(PdfReader.Open(file, PdfDocumentOpenMode.Import).PageCount > 5);
            }
            else
            {
                string text = File.ReadAllText(file);
                Assert.Contains("Update 59", text);
                Assert.Contains("* Notice 59", text);
            }
        }

        /// <summary>
        /// The engine as far as a plugin's catalog jobs use it: its context (and a null logger and report).
        /// </summary>
        private class EngineProxy : RealProxy
        {
            private readonly IContext context;

            public EngineProxy(IContext context)
                : base(typeof(IUpdateEngine))
            {
                this.context = context;
            }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                var type = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
                object result = call.MethodName == "get_Context" ? context
                    : call.MethodName == "get_Logger" ? context.Logger
                    : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        private class TestPlugin : Plugin
        {
            protected override uint QueryMaxHitsCritical => 10;

            protected override uint QueryMaxHitsNonCritical => 10;

            public void Respond(string catalog)
            {
                Pipeline.SimulatedResponse = catalog;
            }

            protected override void CollectPluginSpecificSystemInformation(OptionsUpdateSearchType searchType)
            {
            }

            public override Update ParseXml(XmlReader node)
            {
                var update = new TestUpdate(Engine.Context);
                update.ParseXml(node);
                return update;
            }
        }

        private class TestUpdate : BasePipelineUpdate
        {
            public TestUpdate(IContext context)
                : base(context, null, null)
            {
            }

            protected override void ParsePluginXml(XmlReader node)
            {
                node.Close();
            }
        }
    }
}
