// Stand-in for NIFCIV.exe, the installer's file checksum verifier that 001 MsiUpdate.PreValidate
// starts as `NIFCIV.exe -v -startDir "<distribution folder>" -xmlPath "<checksum file>"` (the file
// named by MD5ChecksumFile in the distribution's nidist.id). The checksum file holds one child
// element of its root per file, with the file's path relative to startDir in <name> and its MD5
// in <md5> (hex, any case):
//   <checksums><file><name>setup.ini</name><md5>0cc175b9c0f1b6a831c399e269772661</md5></file></checksums>
// Each file is hashed; the result is written to standard output as XML
// (<verifyResults><file name="..." result="OK|Missing|Mismatch"/>...</verifyResults>), which the
// caller logs. Exit code 0 when every file matches (the caller then treats the distribution as
// validated), 1 when any is missing or differs, 2 on bad arguments or an unreadable checksum file.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;

namespace Stubs.Installer
{
    public static class Nifciv
    {
        public static int Main(string[] args)
        {
            int start = Array.IndexOf(args, "-startDir");
            int xml = Array.IndexOf(args, "-xmlPath");
            if (!args.Contains("-v") || start < 0 || xml < 0 || start + 1 >= args.Length || xml + 1 >= args.Length)
            {
                Console.Error.WriteLine("usage: NIFCIV -v -startDir <folder> -xmlPath <checksum file>");
                return 2;
            }

            XElement root;
            try
            {
                root = XDocument.Load(LocalPath(args[xml + 1])).Root;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 2;
            }

            var results = new XElement("verifyResults");
            bool allMatch = true;
            foreach (XElement entry in root.Elements())
            {
                string name = (string)entry.Element("name");
                string path = Path.Combine(LocalPath(args[start + 1]), LocalPath(name));
                string result = !File.Exists(path) ? "Missing"
                    : string.Equals(Md5(path), (string)entry.Element("md5"), StringComparison.OrdinalIgnoreCase) ? "OK" : "Mismatch";
                allMatch &= result == "OK";
                results.Add(new XElement("file", new XAttribute("name", name), new XAttribute("result", result)));
            }

            Console.WriteLine(results);
            return allMatch ? 0 : 1;
        }

        static string LocalPath(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        static string Md5(string path)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(path))
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty);
            }
        }
    }
}
