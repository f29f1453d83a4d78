/*
 * Runs VSIXInstaller.exe for the vsix verb. Run picks one source, either a single .vsix, every
 * .vsix in a directory or an extension ID to uninstall, and passes each argument to
 * BuildArgumentsAndRun, which builds a fresh instance list and a command line for each instance.
 * RunVsixInstaller starts the installer under that instance's folder, waits up to the timeout and
 * turns timeouts, exceptions and nonzero exit codes into ExitFailure. The first failure stops all
 * remaining work.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace NationalInstruments.VisualStudio.Utility
{
    class VsixInstaller
    {
        public static int Run(VsixOptions options)
        {
            // Log options, for debugging purposes.
            options.Log();

            // This value is still in seconds; zero or negative falls back to the 60-second
            // default, so --timeout 30 ends up as 30000 ms after the next line.
            int timeoutInMilliseconds = options.Timeout > 0 ? options.Timeout : Constants.DefaultTimeoutInSeconds;
            timeoutInMilliseconds *= Constants.SecondsToMilliseconds;

            if (options.VsixFile != null)
            {
                if (!File.Exists(options.VsixFile))
                {
                    Console.WriteLine($"Error: Invalid file specified for VSIX: {options.VsixFile} does not exist.");
                    return Constants.ExitFailure;
                }

                // The path is quoted so one containing spaces stays a single installer argument.
                return BuildArgumentsAndRun($"\"{options.VsixFile}\"", options.MinimumVersion, timeoutInMilliseconds);
            }
            else if (options.Directory != null)
            {
                if (!Directory.Exists(options.Directory))
                {
                    Console.WriteLine($"Error: Invalid directory specified for VSIX: {options.Directory} does not exist.");
                    return Constants.ExitFailure;
                }

                // Only the top directory is searched, not subfolders.
                var vsixFiles = Directory.EnumerateFiles(options.Directory, "*.vsix").ToList();
                // A directory with no .vsix files is reported as an error rather than treated as
                // nothing to do.
                if(vsixFiles == null || vsixFiles.Count == 0)
                {
                    Console.WriteLine($"Error: Invalid directory specified for VSIX: {options.Directory} does contain any VSIX files.");
                    return Constants.ExitFailure;
                }

                // Files run in enumeration order, and files installed before a failure stay
                // installed.
                foreach (var file in vsixFiles)
                {
                    int result = BuildArgumentsAndRun($"\"{file}\"", options.MinimumVersion, timeoutInMilliseconds);
                    if (result < 0)
                    {
                        // If any individual command fails then we need to exit completely.
                        return Constants.ExitFailure;
                    }
                }

                return Constants.ExitSuccess;
            }
            else if (options.UninstallVsixId != null)
            {
                // The ID is placed unquoted after /uninstall:, so an ID containing a quote or
                // whitespace is rejected before any command line is built.
                if (options.UninstallVsixId.Any(c => c == '"' || char.IsWhiteSpace(c)))
                {
                    Console.WriteLine($"Error: Invalid VSIX ID specified for uninstall: {options.UninstallVsixId}");
                    return Constants.ExitFailure;
                }

                return BuildArgumentsAndRun($"/uninstall:{options.UninstallVsixId}", options.MinimumVersion, timeoutInMilliseconds);
            }

            // Reached when none of file, directory or uninstall ID was given.
            return Constants.ExitFailure;
        }

        private static int BuildArgumentsAndRun(string argument, Version specifiedVersion, int timeout)
        {
            // Starts at success, so if no instance matches, the method reports success without
            // running anything.
            int result = 0;
            // Query the VS instances on the computer.
            var instances = new VisualStudioFinder();
            // True when no lower bound is given or the bound lies in [14.0, 15.0).
            bool lowerBoundIs2015OrUnset = specifiedVersion == null || VisualStudioInstance.VersionInRange(specifiedVersion, new Version("14.0"), new Version("15.0"));
            
            foreach(var instance in instances.VisualStudioInstances)
            {
                bool instanceIs2015 = VisualStudioInstance.VersionInRange(instance.Version, new Version("14.0"), new Version("15.0"));
                bool installThisInstance = specifiedVersion == null || VisualStudioInstance.VersionInRange(instance.Version, specifiedVersion);
                
                string vsixArgs = string.Empty;

                // The short form, /quiet followed by the argument, is used only for a 2015
                // instance when the bound is 2015 or unset. With no --minimumVersion, a 14.0
                // instance gets /quiet "x.vsix" while a 15.6 instance gets the full form with
                // install path, SKU and version.
                if (lowerBoundIs2015OrUnset && instanceIs2015)
                {
                    // No version or a VS2015 version was specified. Using the old arguments on VS2015 works, so we'll keep that flow.
                    // /quiet {vsixFile}
                    vsixArgs = $"{Constants.VSIXUnattended} {argument}";
                }
                else if (installThisInstance)
                {
                    // This is the new syntax. Surprisingly this also covers the old syntax used with VS2015 if we target generically.
                    vsixArgs = $"{Constants.VSIXUnattended} {Constants.VSIXAppIdInstallPathFlag}\"{instance.Path}\" {Constants.VSIXAppIdName} {Constants.VSIXAppIdSku}{instance.Edition} {Constants.VSIXAppIdVersion}{instance.Version.ToString()} {argument}";
                }

                // Instances outside the range leave vsixArgs empty and are skipped, and result
                // keeps its previous value.
                if (!string.IsNullOrWhiteSpace(vsixArgs))
                {
                    // The instance's own path locates the VSIXInstaller.exe that is run, so each
                    // installation is handled by its own installer.
                    result = RunVsixInstaller(instance.Path, vsixArgs, timeout);
                }

                if(result < 0)
                {
                    return result;
                }
            }

            return result;
        }

        /// <summary>
        /// Starts the installer with hidden output, then checks in order: no exit within the
        /// timeout, a nonzero exit code, or any exception; each of these returns ExitFailure.
        /// </summary>
        private static int RunVsixInstaller(string vsPath, string arguments, int timeout)
        {
            try
            {
                // Output is redirected and read only after the process exits.
                using (var process = Process.Start(new ProcessStartInfo()
                {
                    CreateNoWindow = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    FileName = $"{vsPath}{Constants.SubPathVSIXInstaller}",
                    WindowStyle = ProcessWindowStyle.Hidden,
                    Arguments = arguments
                }))
                {
                    // A timed-out installer is killed so that reading its output cannot block.
                    if (!process.WaitForExit(timeout))
                    {
                        // The process is killed before failure is reported so it does not keep
                        // running unattended.
                        process.Kill();
                        Console.WriteLine($"Error: VSIX installer did not exit within {timeout} ms.");
                        return Constants.ExitFailure;
                    }
                    // Both streams are drained, but only standard error appears in the failure
                    // message.
                    var output = process.StandardOutput.ReadToEnd();
                    var err = process.StandardError.ReadToEnd();
                    // A nonzero installer exit code counts as failure.
                    var exitCode = process.ExitCode;
                    if (exitCode != 0)
                    {
                        Console.WriteLine($"Error: VSIX installer exited with code {exitCode}. {err}");
                        return Constants.ExitFailure;
                    }
                }
            }
            catch(Exception e)
            {
                // For example, if no VSIXInstaller.exe exists under the instance path,
                // Process.Start throws and the failure is reported here.
                Console.WriteLine($"Error: Could not install vsix file. 0x{e.HResult:x8}: {e.Message}");
                return Constants.ExitFailure;
            }

            return Constants.ExitSuccess;
        }
    }
}
