using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using TELRAVIK.UpdateService;
using TELRAVIK.UpdateService.Common;
using UpdateWebServer = UpdateServer.UpdateWebServer;

namespace Tests
{
    /// <summary>
    /// Catalog entries, download files and the engine as the update program composes it, shared by the
    /// update-service tests.
    /// </summary>
    internal static class UpdateTestHelpers
    {
        /// <summary>
        /// Seeds the settings the start script seeds (the data folder, here <paramref name="dir"/>, and the
        /// launch-condition folder in it, and the installer cache that setup creates; the update
        /// server's address; the installer programs beside the tests) and composes the engine as the program does.
        /// </summary>
        public static IUpdateEngine ComposedEngine(string dir, string serverUrl)
        {
            var registry = new RegistryUtils();
            string installers = Path.GetDirectoryName(typeof(UpdateTestHelpers).Assembly.Location);
            registry.SetRegistryKey(true, RegistryUtils.USRegKey.InstallerKey, "NIPUBAPPDATADIR", dir);
            registry.SetRegistryKey(true, "WebPipelineUrl", serverUrl);
            registry.SetRegistryKey(true, "LaunchConditionsDir", Path.Combine(dir, "LaunchConditions"));
            registry.SetRegistryKey(true, RegistryUtils.USRegKey.MetaSuiteKey, "SetupExePath", Path.Combine(installers, "setup.exe"));
            registry.SetRegistryKey(true, RegistryUtils.USRegKey.MetaSuiteKey, "Path", installers);
            Directory.CreateDirectory(Path.Combine(dir, "Update Service", "Installers"));
            return Program.CreateEngine(new ResourceUtilsBase(), null);
        }

        /// <summary>
        /// Starts the update-server stand-in on a free port with a catalog of these entries, serving the files in
        /// <paramref name="dir"/>/files.
        /// </summary>
        public static UpdateWebServer Serve(string dir, params string[] updates)
        {
            Directory.CreateDirectory(Path.Combine(dir, "files"));
            File.WriteAllText(Path.Combine(dir, "catalog.xml"), "<catalog>" + string.Concat(updates) + "</catalog>");
            var server = new UpdateWebServer(0, Path.Combine(dir, "catalog.xml"), Path.Combine(dir, "files"));
            server.Start();
            return server;
        }

        /// <summary>
        /// An MSI update as the server serves it to this client's query (content type, client, status, plugin
        /// type and locale); the universal product code when none is given.
        /// </summary>
        public static string ServedMsi(string id, string code = null, string version = "0.0")
        {
            return Msi(id, code ?? UpdateConstants.UniversalQueryUpc.OriginalValue, version,
                "<contentType>UPDATE</contentType><targetClient>Update Service</targetClient><status>live</status>" +
                $"<pluginType>MSI</pluginType><locale>{LocaleUtils.CurrentSupportedLocaleStringForPipelineQuery}</locale>");
        }

        public static string Update(string id, string plugin, string extra = "", string version = "2.0")
        {
            return $"<update><productName>Product {id}</productName><ID>{id}</ID><displayVersion>{version}</displayVersion>" +
                "<critical>false</critical><softwareType code=\"module\"/><requiresSSP>false</requiresSSP>" +
                $"{extra}<plugin><downloadUrl>{id}.zip</downloadUrl><downloadChecksum>00</downloadChecksum>{plugin}</plugin></update>";
        }

        public static string Msi(string id, string code, string version, string extra = "", string plugin = "")
        {
            return Update(id, $"<updateProductCode>{code}</updateProductCode><updateProductVersion>{version}</updateProductVersion>{plugin}", extra, version);
        }

        public static byte[] Zip(string name, string content)
        {
            using (var stream = new MemoryStream())
            {
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
                using (var writer = new StreamWriter(archive.CreateEntry(name).Open()))
                {
                    writer.Write(content);
                }

                return stream.ToArray();
            }
        }

        public static string Md5(byte[] data)
        {
            return BitConverter.ToString(MD5.Create().ComputeHash(data)).Replace("-", "");
        }
    }
}
