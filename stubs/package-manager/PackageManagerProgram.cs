// Stand-in for the package manager program, the one that the registry values GUIExecutableFullPath (or Path and
// GUIExecutableName) under HKLM\SOFTWARE\TELRAVIK\Package Manager name and that 006 PackagePlugin.Install starts as
// `PackageManager.exe install "name=version" ...`. It installs those versions from the configured feeds into the
// state folder through the package-manager library stand-in (stubs/NationalInstruments.PackageManagement: the
// folder is NIPKG_STATE_DIR; its Installed file lists what is installed), each replacing the installed version of
// its package. Exit code 0 when all are installed; 1, with the error on standard error, when a package or version
// is not in the feeds, the state folder or a feed is missing, or the command is not an install.
using System;
using System.Linq;
using NationalInstruments.PackageManagement.Core;

namespace Stubs.Packages
{
    public static class PackageManagerProgram
    {
        public static void Main(string[] args)
        {
            // Mono would otherwise wait up to a minute at exit for the thread-pool worker that ran the request.
            Environment.Exit(Install(args));
        }

        static int Install(string[] args)
        {
            if (args.Length < 2 || args[0] != "install")
            {
                Console.Error.WriteLine("usage: PackageManager install \"name=version\" ...");
                return 1;
            }

            try
            {
                using (var packageManager = new PackageManager(null))
                using (var request = packageManager.Install(args.Skip(1)))
                {
                    request.WaitUntilRequestCompletes();
                }

                return 0;
            }
            catch (NIPkgException e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
