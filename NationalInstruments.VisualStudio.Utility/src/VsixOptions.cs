/*
 * Command-line options for the vsix verb. File, directory and uninstall ID sit in separate option
 * sets, so only one can be given, while MinimumVersion and Timeout apply to all three. Log prints
 * the chosen action, the targeted version range and any custom timeout before VsixInstaller.Run
 * uses the options.
 */
using CommandLine;
using CommandLine.Text;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.VisualStudio.Utility
{
    [Verb("vsix", HelpText = "Install Visual Studio extensions through VSIX.")]
    public class VsixOptions
    {
        [Option('f', "file", HelpText = "The VSIX file to install.", SetName = "file")]
        public string VsixFile { get; set; }

        [Option('d', "directory", HelpText = "A directory from which all VSIX files will be installed.", SetName = "directory")]
        public string Directory { get; set; }

        /// <summary>
        /// The ID must not contain quotes or whitespace; VsixInstaller.Run rejects such values.
        /// </summary>
        [Option('u', "uninstall", HelpText = "Specifiy the VSIX ID to uninstall.", SetName = "uninstall")]
        public string UninstallVsixId { get; set; }

        /// <summary>
        /// Only the major number sets the upper bound, so 14.0 targets [14.0, 15.0); when left
        /// unset every instance found is targeted.
        /// </summary>
        [Option("minimumVersion", Required = false, HelpText = "The minimum version (or lower bound) of Visual Studio to install the VSIX to. For example specifying 15.6 would install to all versions of VS2017 in the range [15.6, 16.0).")]
        public Version MinimumVersion { get; set; }

        /// <summary>
        /// Left at 0 when not given, and VsixInstaller.Run then uses 60 seconds; the value is in
        /// seconds and is converted to milliseconds there.
        /// </summary>
        [Option('t', "timeout", Required = false, HelpText = "The time (in seconds) to let the VSIX try to complete in, before exiting the process. The default value is 60.")]
        public int Timeout { get; set; }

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
                    new Example("Install a VSIX file to Visual Studio 2017", new VsixOptions(){ VsixFile = @"C:\Windows\Temp\MyVSExtension.vsix", MinimumVersion = new Version("15.0")}),
                    new Example("Uninstall a Visual Studio extension from Visual Studio 2015", new VsixOptions(){ UninstallVsixId = "12345678-1234-5678-1234-123456780000", MinimumVersion = new Version("14.0")}),
                };
            }
        }

        public void Log()
        {
            Console.WriteLine("Verb specified: vsix");

            // Stays empty when no source is set, so the range line then starts with the words all
            // versions.
            string messagePrep = string.Empty;
            // File, directory and uninstall ID are checked in the same order VsixInstaller.Run
            // uses.
            if(VsixFile != null)
            {
                Console.WriteLine($"Installing VSIX file: {VsixFile}");
                messagePrep = Constants.MessageInstallingToPrep;
            }
            else if(Directory != null)
            {
                Console.WriteLine($"Installing VSIX file(s) from the following directory: {Directory}");
                messagePrep = Constants.MessageInstallingToPrep;
            }
            else if(UninstallVsixId != null)
            {
                Console.WriteLine($"Uninstalling VSIX with ID: {UninstallVsixId}");
                messagePrep = Constants.MessageUninstallingFromPrep;
            }

            if (MinimumVersion != null)
            {
                Console.WriteLine($"Minimum version of Visual Studio specified as: {MinimumVersion}");
                // Same bound that VisualStudioInstance.VersionInRange computes: 14.0 gives 15.0,
                // so the line reads [14.0, 15.0).
                var bound = new Version(MinimumVersion.Major + 1, 0);

                Console.WriteLine($"{messagePrep} all versions of Visual Studio in range [{MinimumVersion.ToString()}, {bound.ToString()})");
            }
            else
            {
                Console.WriteLine($"{messagePrep} all versions of Visual Studio.");
            }

            // Only a positive timeout is printed, because zero or negative values fall back to the
            // default in VsixInstaller.Run.
            if (Timeout > 0)
            {
                Console.WriteLine($"Using a timeout of {Timeout} seconds.");
            }
        }
    }
}
