using NationalInstruments.VisualStudio.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace NationalInstruments.VisualStudio.Utility
{
    class DebugVisualizerInstaller
    {
        /// <summary>
        /// Exactly one of file or directory is acted on; with neither set, the tool reports failure
        /// without any message.
        /// </summary>
        public static int Run(DebugVisualizerOptions options)
        {
            // Log options, for debugging purposes.
            options.Log();

            if (options.AssemblyFile != null)
            {
                if (!File.Exists(options.AssemblyFile))
                {
                    Console.WriteLine($"Error: Invalid file specified for DebugVisualizer: {options.AssemblyFile} does not exist.");
                    return Constants.ExitFailure;
                }

                if (!options.Uninstall)
                {
                    // Install as single file.
                    return Install(options.AssemblyFile, options.MinimumVersion);
                }
                else
                {
                    // Uninstall single file.
                    return Uninstall(options.AssemblyFile, options.MinimumVersion);
                }
            }
            else if (options.Directory != null)
            {
                if (!Directory.Exists(options.Directory))
                {
                    Console.WriteLine($"Error: Invalid directory specified for DebugVisualizer: {options.Directory} does not exist.");
                    return Constants.ExitFailure;
                }

                // Find all DLL files in the directory.
                var debugVisualizerFiles = Directory.EnumerateFiles(options.Directory, "*.dll").ToList();
                // EnumerateFiles never yields null; the empty check is what rejects a directory
                // without DLLs.
                if (debugVisualizerFiles == null || debugVisualizerFiles.Count == 0)
                {
                    Console.WriteLine($"Error: Invalid directory specified for DebugVisualizer: {options.Directory} does contain any dlls.");
                    return Constants.ExitFailure;
                }

                if (!options.Uninstall)
                {
                    // Install all files in the directory.
                    return Install(debugVisualizerFiles, options.MinimumVersion);
                }
                else
                {
                    // Uninstall all files in the directory.
                    return Uninstall(debugVisualizerFiles, options.MinimumVersion);
                }
            }

            return Constants.ExitFailure;
        }

        /// <summary>
        /// Stops at the first failing file, so any files before it stay installed.
        /// </summary>
        private static int Install(List<string> files, Version specifiedVersion)
        {
            foreach(var file in files)
            {
                // Try each file, if one fails then fail the entire step immediately.
                if (Install(file, specifiedVersion) < 0)
                {
                    return Constants.ExitFailure;
                }
            }

            return Constants.ExitSuccess;
        }

        /// <summary>
        /// Each call enumerates the IDE instances again, so a directory of N files queries the
        /// machine N times.
        /// </summary>
        private static int Install(string file, Version specifiedVersion)
        {
            // Query the VS instances on the computer.
            var vsFinder = new VisualStudioFinder();

            // Get accessory data for the file.
            string filePathFull = Path.GetFullPath(file);
            string fileName = Path.GetFileName(file);

            // Copy file to the VS Search Folder:
            // <VS>\Common7\Packages\Debugger\Visualizers
            // Install the debug visualizer to all versions of VS.
            foreach (var instance in vsFinder.VisualStudioInstances)
            {
                // With no version given, every found instance is targeted; otherwise only the
                // major line from the minimum up.
                bool installThisInstance = specifiedVersion == null || VisualStudioInstance.VersionInRange(instance.Version, specifiedVersion);
                try
                {
                    if (installThisInstance)
                    {
                        // Copy the file.
                        string destination = Path.Combine(
                            instance.Path,
                            $"Common7\\Packages\\Debugger\\Visualizers",
                            fileName);
                        // An existing visualizer of the same name is overwritten.
                        File.Copy(filePathFull, destination, true);
                    }
                }
                catch (Exception e)
                {
                    // One failing instance aborts the remaining instances for this file.
                    Console.WriteLine($"Error: Could not copy DLL to Visual Studio location. 0x{e.HResult:x8}: {e.Message}");
                    return Constants.ExitFailure;
                }
            }

            return Constants.ExitSuccess;
        }

        private static int Uninstall(List<string> files, Version specifiedVersion)
        {
            foreach (var file in files)
            {
                // Try each file, if one fails then fail the entire step immediately.
                if (Uninstall(file, specifiedVersion) < 0)
                {
                    return Constants.ExitFailure;
                }
            }

            return Constants.ExitSuccess;
        }

        /// <summary>
        /// Only the file name is used, so the source file does not have to exist once the directory
        /// listing has found it.
        /// </summary>
        private static int Uninstall(string file, Version specifiedVersion)
        {
            // Query the VS instances on the computer.
            var vsFinder = new VisualStudioFinder();

            // Get accessory data for the file.
            string fileName = Path.GetFileName(file);

            // Remove file from the VS Search Folder:
            // <VS>\Common7\Packages\Debugger\Visualizers
            // Uninstall the debug visualizer from all versions of VS.
            foreach (var instance in vsFinder.VisualStudioInstances)
            {
                bool uninstallThisInstance = specifiedVersion == null || VisualStudioInstance.VersionInRange(instance.Version, specifiedVersion);
                try
                {
                    if (uninstallThisInstance)
                    {
                        string destinationToDelete = Path.Combine(
                            instance.Path,
                            $"Common7\\Packages\\Debugger\\Visualizers",
                            fileName);
                        // File.Delete does nothing if the file is absent, so uninstalling from an
                        // instance that never had it still succeeds.
                        File.Delete(destinationToDelete);
                    }

                }
                catch (Exception e)
                {
                    Console.WriteLine($"Error: Could not remove DLL from Visual Studio location. 0x{e.HResult:x8}: {e.Message}");
                    return Constants.ExitFailure;
                }
            }

            return Constants.ExitSuccess;
        }
    }
}
