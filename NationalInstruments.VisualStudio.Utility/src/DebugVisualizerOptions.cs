/*
 * Command-line options for the debugvisualizer verb. The file and directory options sit in
 * different option sets, so the parser accepts only one of them, while Uninstall and
 * MinimumVersion apply to either. Log echoes the chosen action, the source and the targeted
 * version range to the console before DebugVisualizerInstaller acts on them.
 */
using CommandLine;
using CommandLine.Text;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.VisualStudio.Utility
{
    [Verb("debugvisualizer", HelpText = "Install debug visualizers to the proper Visual Studio locations.")]
    public class DebugVisualizerOptions
    {
        [Option('f', "file", HelpText = "The dll file, representing a debug visualizer, to install.", SetName = "file")]
        public string AssemblyFile { get; set; }

        [Option('d', "directory", HelpText = "A directory from which all .dll files will be installed as debug visualizers.", SetName = "directory")]
        public string Directory { get; set; }

        [Option('u', "uninstall", Required = false, HelpText = "Flag specifying to uninstall, or delete, the debug visualizers from the Visual Studio locations.")]
        public bool Uninstall { get; set; }

        /// <summary>
        /// Only the major number sets the upper bound, so 15.6 targets [15.6, 16.0); when left
        /// unset every instance found is targeted.
        /// </summary>
        [Option("minimumVersion", Required = false, HelpText = "The minimum version (or lower bound) of Visual Studio to install the debug visualizer to. For example specifying 15.6 would install to all versions of VS2017 in the range [15.6, 16.0).")]
        public Version MinimumVersion { get; set; }

        /// <summary>
        /// These examples appear in the generated help text under the application alias.
        /// </summary>
        [Usage(ApplicationAlias = Constants.ApplicationAlias)]
        public static IEnumerable<Example> Examples
        {
            get
            {
                return new List<Example>()
                {
                    new Example("Install a debug visualizer to Visual Studio 2017", new DebugVisualizerOptions(){ AssemblyFile = @"C:\Windows\Temp\MyDebugVisualizer.dll", MinimumVersion = new Version("15.0")}),
                    new Example("Install a debug visualizer to 15.6 or greater versions of Visual Studio 2017.", new DebugVisualizerOptions(){ AssemblyFile = @"C:\Windows\Temp\MyDebugVisualizer.dll", MinimumVersion = new Version("15.6")}),
                    new Example("Uninstall a debug visualizer from Visual Studio 2015", new DebugVisualizerOptions(){ AssemblyFile = @"C:\Windows\Temp\MyDebugVisualizer.dll", Uninstall = true, MinimumVersion = new Version("14.0")}),
                };
            }
        }

        public void Log()
        {
            Console.WriteLine("Verb specified: debugvisualizer");

            // The verb and preposition are swapped together so one set of message templates serves
            // both install and uninstall.
            string messageVerb = "Installing";
            string messagePrep = "to";
            if (Uninstall)
            {
                messageVerb = "Uninstalling";
                messagePrep = "from";
            }

            // File is checked before directory, in the same order DebugVisualizerInstaller.Run
            // checks them; if neither is set no source line is printed.
            if(AssemblyFile != null)
            {
                Console.WriteLine($"{messageVerb} debug visualizer: {AssemblyFile}");
            }
            else if (Directory != null)
            {
                Console.WriteLine($"{messageVerb} debug visualizer(s) using the following directory: {Directory}");
            }

            if (MinimumVersion != null)
            {
                Console.WriteLine($"Minimum version of Visual Studio specified as: {MinimumVersion}");
                // Same bound that VisualStudioInstance.VersionInRange computes: the next major at
                // minor 0, so 15.6 gives 16.0 and the line reads [15.6, 16.0).
                var bound = new Version(MinimumVersion.Major + 1, 0);

                // Only this line uses the preposition, giving for example "Uninstalling from all
                // versions of Visual Studio in range [14.0, 15.0)".
                Console.WriteLine($"{messageVerb} {messagePrep} all versions of Visual Studio in range [{MinimumVersion.ToString()}, {bound.ToString()})");
            }
            else
            {
                Console.WriteLine($"{messageVerb} {messagePrep} all versions of Visual Studio.");
            }
        }
    }
}
