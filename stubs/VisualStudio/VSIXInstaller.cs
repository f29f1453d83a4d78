// Stand-in for Visual Studio's VSIXInstaller.exe: it installs nothing and records the arguments
// it was started with, one line a start, in VSIXInstaller.log beside itself.
using System;
using System.IO;

namespace VisualStudio.Stub
{
    public static class VsixInstallerProgram
    {
        public static int Main(string[] args)
        {
            // Started by a Windows-style path, so the folder is taken from the path with its backslashes turned.
            string self = typeof(VsixInstallerProgram).Assembly.Location.Replace('\\', '/');
            string log = Path.Combine(Path.GetDirectoryName(self), "VSIXInstaller.log");
            File.AppendAllText(log, string.Join("|", args) + Environment.NewLine);
            return 0;
        }
    }
}
