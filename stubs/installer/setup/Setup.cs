// Stand-in for setup.exe, the installer suite's setup program that 001 MsiPlugin.Install starts as
// `setup.exe /root "<suite>" /results "<installResults.xml>" /regdist d /prop NAME=VALUE /r:n`.
// It reads <suite>/nisuite.xml (written by the MetaSuiteBuilder stand-in: one <distribution id>
// per update, with <inputRoot> and <name language>) and "installs" each distribution whose folder
// <suite>/<inputRoot> holds a nidist.id. This stand-in reads nidist.id as an INI file:
//   [Volume Id]
//   MD5ChecksumFile=checksums.xml                 (read by the update service and NIFCIV)
//   DistributionGUID={...}                        optional: the distribution recorded as installed
//   DistributionVersion=1.0.0
//   DistributionLanguage=ENG
//   DistPackageGUID={...}
//   [Products]
//   {update product code}=<update product version> one line per product recorded as installed
// Each installed product (replacing the lines of the same update product code) and distribution is
// added, in the format the MIFSystemUtility stand-in reads (stubs/native/MIFSystemUtility.c), to
// the file named by the environment variable MIFSYSTEMUTILITY_DB (nothing is recorded when it is
// unset), so the next check no longer offers the update. The results file gets one <distribution id name result="Success|Error"/> per
// distribution and an <errorText> for each failure, as 001 MsiPlugin.LoadHistoryFromFile reads it.
// Exit code 0 when every distribution installed, 1 otherwise.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Stubs.Installer
{
    public static class Setup
    {
        public static int Main(string[] args)
        {
            string root = ArgumentAfter(args, "/root");
            string results = ArgumentAfter(args, "/results");
            if (root == null || results == null)
            {
                Console.Error.WriteLine("usage: setup /root <suite folder> /results <results file>");
                return 1;
            }

            var report = new XElement("installResults");
            bool allInstalled = true;
            try
            {
                XElement suite = XDocument.Load(Path.Combine(LocalPath(root), "nisuite.xml")).Root;
                foreach (XElement distribution in suite.Elements("distribution"))
                {
                    string name = (string)(distribution.Elements("name").FirstOrDefault(n => (string)n.Attribute("language") == "0009")
                        ?? distribution.Element("name"));
                    string folder = Path.Combine(LocalPath(root), LocalPath((string)distribution.Element("inputRoot")));
                    string error = Install(folder, name);
                    allInstalled &= error == null;
                    report.Add(new XElement("distribution",
                        new XAttribute("id", (string)distribution.Attribute("id")),
                        new XAttribute("name", name ?? string.Empty),
                        new XAttribute("result", error == null ? "Success" : "Error")));
                    if (error != null)
                    {
                        report.Add(new XElement("errorText", error));
                    }
                }
            }
            catch (Exception e)
            {
                allInstalled = false;
                report.Add(new XElement("errorText", e.Message));
            }

            report.Save(LocalPath(results));
            return allInstalled ? 0 : 1;
        }

        /// <summary>
        /// Records the products and the distribution that the folder's nidist.id names; returns
        /// the error text, or null when installed.
        /// </summary>
        static string Install(string folder, string name)
        {
            string idFile = Path.Combine(folder, "nidist.id");
            if (!File.Exists(idFile))
            {
                return "The distribution " + name + " has no nidist.id in " + folder;
            }

            Dictionary<string, Dictionary<string, string>> ini = ReadIni(idFile);
            var lines = new List<string>();
            if (ini.TryGetValue("Products", out Dictionary<string, string> products))
            {
                lines.AddRange(products.Select(p => string.Join("\t", "product", name, p.Key, p.Value, string.Empty, p.Key, p.Value)));
            }

            if (ini.TryGetValue("Volume Id", out Dictionary<string, string> volume) && volume.ContainsKey("DistributionGUID"))
            {
                lines.Add(string.Join("\t", "distribution", volume["DistributionGUID"], Value(volume, "DistributionVersion"),
                    Value(volume, "DistributionLanguage"), name, Value(volume, "DistPackageGUID")));
            }

            string database = Environment.GetEnvironmentVariable("MIFSYSTEMUTILITY_DB");
            if (!string.IsNullOrEmpty(database))
            {
                // As an upgrade does, a product replaces the versions installed under its update product code.
                string[] installed = File.Exists(database) ? File.ReadAllLines(database) : new string[0];
                File.WriteAllLines(database, installed.Where(l => !(l.StartsWith("product\t") && products != null
                    && products.ContainsKey(l.Split('\t').ElementAtOrDefault(5) ?? string.Empty))).Concat(lines));
            }

            return null;
        }

        static Dictionary<string, Dictionary<string, string>> ReadIni(string path)
        {
            var sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, string> section = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    sections[line.Substring(1, line.Length - 2).Trim()] = section;
                }
                else if (section != null && line.Contains("=") && !line.StartsWith(";"))
                {
                    int equals = line.IndexOf('=');
                    section[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }

            return sections;
        }

        static string Value(Dictionary<string, string> section, string key)
        {
            return section.TryGetValue(key, out string value) ? value : string.Empty;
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
    }
}
