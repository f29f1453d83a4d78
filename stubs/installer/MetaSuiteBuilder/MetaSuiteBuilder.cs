// Stand-in for MetaSuiteBuilder.exe, the installer's suite builder that 001 MsiPlugin.Build starts
// as `MetaSuiteBuilder.exe /file "<inputsdf.xml>" /log "<log>" /allowduplicatedistributions ...`.
// It reads the suite definition the plugin writes (suiteBuilderDefinition: outputFolder, one
// distribution per update with distId and the path of its DistributionLocator file, whose
// Distribution/Volume/InputRoot is the unpacked update; nisuiteXml: the suite's distributions with
// id, inputRoot, names, and volumeInfo/volume/volumeLabel) and builds the suite folder
// <outputFolder>/<volumeLabel>: each distribution's files are copied to <suite>/<inputRoot>, and
// the nisuiteXml element is saved as <suite>/nisuite.xml, which the setup.exe stand-in reads.
// Exit code 0 when built, 1 on any error (written to the log and to standard error).
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Stubs.Installer
{
    public static class MetaSuiteBuilder
    {
        public static int Main(string[] args)
        {
            string file = ArgumentAfter(args, "/file");
            string log = ArgumentAfter(args, "/log");
            try
            {
                XElement definition = XDocument.Load(LocalPath(file)).Root;
                XElement suiteXml = definition.Element("nisuiteXml");
                string label = (string)suiteXml.Element("volumeInfo").Element("volume").Element("volumeLabel");
                string suite = Path.Combine(LocalPath((string)definition.Element("outputFolder")), label);
                Directory.CreateDirectory(suite);
                foreach (XElement distribution in suiteXml.Elements("distribution"))
                {
                    string id = (string)distribution.Attribute("id");
                    XElement input = definition.Elements("distribution").First(d => (string)d.Attribute("distId") == id);
                    XElement locator = XDocument.Load(LocalPath((string)input.Attribute("path"))).Root;
                    string source = LocalPath((string)locator.Element("Distribution").Element("Volume").Element("InputRoot"));
                    string target = Path.Combine(suite, LocalPath((string)distribution.Element("inputRoot")));
                    CopyDirectory(source, target);
                    Log(log, "Added distribution " + id + " from " + source + " to " + target);
                }

                new XDocument(suiteXml).Save(Path.Combine(suite, "nisuite.xml"));
                Log(log, "Built suite " + suite);
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                Log(log, "Error: " + e.Message);
                return 1;
            }
        }

        static string ArgumentAfter(string[] args, string name)
        {
            int index = Array.FindIndex(args, a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase));
            return index >= 0 && index + 1 < args.Length ? args[index + 1] : null;
        }

        static string LocalPath(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        static void CopyDirectory(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            }

            foreach (string folder in Directory.GetDirectories(source))
            {
                CopyDirectory(folder, Path.Combine(target, Path.GetFileName(folder)));
            }
        }

        static void Log(string log, string line)
        {
            if (!string.IsNullOrEmpty(log))
            {
                File.AppendAllText(LocalPath(log), line + Environment.NewLine);
            }
        }
    }
}
