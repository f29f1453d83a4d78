/*
 * Tests the utility as a separate mono process against a fake instance folder inside a per-test
 * temp root. The constructor builds the folder, copies a stub VSIXInstaller.exe into its IDE
 * folder, and registers the folder's path as value 14.0 under the VS7 key. Each test calls Run
 * with a verb and options, then checks the copied files, the process output and exit code, or the
 * VSIXInstaller.log that the vsix tests expect beside the stub, one "/quiet|" line per call.
 * Dispose removes the registry value and the whole temp root.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using Microsoft.Win32;
using NationalInstruments.VisualStudio.Utility;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the utility as its own process against a folder that stands in for a Visual Studio 2015 instance,
    /// registered in Mono's file registry as the code's VS2015 lookup reads it.
    /// </summary>
    public class VisualStudioUtilityTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "vsutil-" + Guid.NewGuid().ToString("N"));
        private readonly string instance;
        private readonly string visualizers;
        private readonly string installerLog;
        /// <summary>
        /// Run sets this after each process ends, so a test reads the exit code of its latest call.
        /// </summary>
        private int exitCode;

        public VisualStudioUtilityTests()
        {
            instance = Path.Combine(root, "VS2015");
            visualizers = Path.Combine(instance, "Common7", "Packages", "Debugger", "Visualizers");
            string ide = Path.Combine(instance, "Common7", "IDE");
            Directory.CreateDirectory(visualizers);
            Directory.CreateDirectory(ide);
            // The stub's assembly is copied under the installer's file name, so the utility starts
            // it in place of a real installer.
            File.Copy(typeof(VisualStudio.Stub.VsixInstallerProgram).Assembly.Location, Path.Combine(ide, "VSIXInstaller.exe"));
            installerLog = Path.Combine(ide, "VSIXInstaller.log");
            // CreateSubKey opens the key if it exists, or creates it.
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\VisualStudio\SxS\VS7"))
            {
                key.SetValue("14.0", instance);
            }
        }

        public void Dispose()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\VisualStudio\SxS\VS7"))
            {
                // Passing false means a missing value is not an error during cleanup.
                key.DeleteValue("14.0", false);
            }
            Directory.Delete(root, true);
        }

        private string Run(params string[] args)
        {
            // Each argument is wrapped in double quotes, so paths and ids with spaces stay one
            // argument.
            var start = new ProcessStartInfo("mono", "\"" + typeof(Program).Assembly.Location + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var process = Process.Start(start))
            {
                // Standard error is drained asynchronously while standard output is read to its
                // end, so neither pipe can fill and stall the child process.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                exitCode = process.ExitCode;
                // Error text follows output, so assertions on messages hold whichever stream the
                // utility writes to.
                return output + error.Result;
            }
        }

        private string MakeFile(string name)
        {
            string path = Path.Combine(root, name);
            // Each file's contents equal its name, so a copy can be matched to its source.
            File.WriteAllText(path, name);
            return path;
        }

        [Fact]
        public void VsixFileStartsTheInstallerOfTheInstance()
        {
            string vsix = MakeFile("One.vsix");
            Run("vsix", "-f", vsix);
            // A single line means the installer ran once, quietly, on that one file.
            Assert.Equal(new[] { "/quiet|" + vsix }, File.ReadAllLines(installerLog));
        }

        [Fact]
        public void VsixDirectoryInstallsEachVsixFile()
        {
            string folder = Path.Combine(root, "many");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "a.vsix"), "a");
            File.WriteAllText(Path.Combine(folder, "b.vsix"), "b");
            File.WriteAllText(Path.Combine(folder, "c.txt"), "c");
            Run("vsix", "-d", folder);
            string[] lines = File.ReadAllLines(installerLog);
            // The lines are sorted because directory enumeration order is not fixed. c.txt must
            // not appear, since only .vsix files are installed.
            Array.Sort(lines);
            Assert.Equal(new[] { "/quiet|" + Path.Combine(folder, "a.vsix"), "/quiet|" + Path.Combine(folder, "b.vsix") }, lines);
        }

        [Fact]
        public void VsixUninstallPassesTheId()
        {
            Run("vsix", "-u", "My.Extension.Id");
            Assert.Equal(new[] { "/quiet|/uninstall:My.Extension.Id" }, File.ReadAllLines(installerLog));
        }

        [Fact]
        public void VsixUninstallRejectsAnIdWithSpaces()
        {
            string output = Run("vsix", "-u", "bad id");
            Assert.Contains("Invalid VSIX ID", output);
            // No log file means the installer never started.
            Assert.False(File.Exists(installerLog));
        }

        [Fact]
        public void DebugVisualizerFileIsCopiedAndUninstalled()
        {
            string dll = MakeFile("My.Visualizer.dll");
            Run("debugvisualizer", "-f", dll);
            Assert.Equal("My.Visualizer.dll", File.ReadAllText(Path.Combine(visualizers, "My.Visualizer.dll")));

            // A new build replaces the installed one.
            File.WriteAllText(dll, "new build");
            Run("debugvisualizer", "-f", dll);
            // A zero exit code shows that overwriting an installed visualizer counts as success.
            Assert.Equal(0, exitCode);
            Assert.Equal("new build", File.ReadAllText(Path.Combine(visualizers, "My.Visualizer.dll")));

            // With -u, the same -f path names the visualizer to remove from the instance.
            Run("debugvisualizer", "-u", "-f", dll);
            Assert.False(File.Exists(Path.Combine(visualizers, "My.Visualizer.dll")));
        }

        [Fact]
        public void DebugVisualizerDirectoryCopiesEveryDll()
        {
            string folder = Path.Combine(root, "dlls");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "A.dll"), "a");
            File.WriteAllText(Path.Combine(folder, "B.dll"), "b");
            Run("debugvisualizer", "-d", folder);
            Assert.True(File.Exists(Path.Combine(visualizers, "A.dll")));
            Assert.True(File.Exists(Path.Combine(visualizers, "B.dll")));
        }

        [Fact]
        public void MinimumVersionAboveTheInstanceSkipsIt()
        {
            string dll = MakeFile("Later.dll");
            // The minimum of 15.0 is above the registered 14.0 instance, so nothing may be copied.
            Run("debugvisualizer", "-f", dll, "--minimumVersion", "15.0");
            Assert.False(File.Exists(Path.Combine(visualizers, "Later.dll")));
        }

        [Fact]
        public void MissingFileIsReportedAndNothingRuns()
        {
            string output = Run("vsix", "-f", Path.Combine(root, "absent.vsix"));
            Assert.Contains("does not exist", output);
            // A nonzero exit code and no log mean the error stopped the run before any installer
            // started.
            Assert.NotEqual(0, exitCode);
            Assert.False(File.Exists(installerLog));
            // The debugvisualizer verb reports a missing file with the same message.
            output = Run("debugvisualizer", "-f", Path.Combine(root, "absent.dll"));
            Assert.Contains("does not exist", output);
        }

        [Fact]
        public void HelpListsTheVerbsAndTheirOptions()
        {
            Assert.Contains("debugvisualizer", Run("--help"));
            string verbHelp = Run("vsix", "--help");
            Assert.Contains("--uninstall", verbHelp);
            Assert.Contains("--minimumVersion", verbHelp);
        }

        [Fact]
        public void FileAndDirectoryTogetherAreRefusedByTheParser()
        {
            string vsix = MakeFile("Two.vsix");
            // Giving -f and -d together must be rejected before any installer runs.
            string output = Run("vsix", "-f", vsix, "-d", root);
            Assert.Contains("not compatible", output);
            Assert.False(File.Exists(installerLog));
        }
    }
}
