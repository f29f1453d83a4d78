/*
 * Builds a list of installed Visual Studio instances as soon as it is constructed. The constructor
 * runs the 2017 search and then the 2015 registry lookup, and both append to
 * VisualStudioInstances, so a finder reflects the machine at the moment it was created. The
 * installers create a fresh finder for each operation and only read that list. ConvertInstance
 * turns a setup-configuration instance into a VisualStudioInstance with a parsed version, its
 * install path and a short edition name.
 */
using Microsoft.VisualStudio.Setup.Configuration;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;

namespace NationalInstruments.VisualStudio.Utility
{
    public partial class VisualStudioFinder
    {
        private const int REGDB_E_CLASSNOTREG = -2147221164;
        public List<VisualStudioInstance> VisualStudioInstances { get; private set; } = new List<VisualStudioInstance>();

        public VisualStudioFinder()
        {
            // The list is filled here, so it is ready as soon as construction returns and callers
            // need no separate call.
            Run();
        }

        private void Run()
        {
            // First look for any VS2017 instances.
            FindVS2017();

            // Look for VS2015 instances.
            FindVS2015();
        }

        private void FindVS2015()
        {
             // Read from the 32-bit registry view of LocalMachine; the value named 14.0 under this
             // key holds the install path.
             const string registry = "SOFTWARE\\Microsoft\\VisualStudio\\SxS\\VS7";
            try
            {
                using (RegistryKey keyPath = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(registry))
                {
                    // keyPath is null when the key is absent, so the ?. yields null and no
                    // instance is added.
                    string pathFromRegistry = (string)keyPath?.GetValue(Constants.VS2015InstanceVersion);
                    if (pathFromRegistry != null)
                    {
                        // The 2015 entry gets a fixed version 14.0 and an empty edition.
                        VisualStudioInstances.Add(new VisualStudioInstance()
                        {
                            Version = new Version(14, 0),
                            Path = pathFromRegistry,
                            Edition = string.Empty
                        });
                    }
                }
            }
            catch (Exception e)
            {
                // Errors go to stderr and are swallowed, so any instances already found by the
                // 2017 search stay in the list.
                Console.Error.WriteLine($"Error 0x{e.HResult:x8}: {e.Message}");
                return;
            }

            return;
        }

        void ConvertInstance(ISetupInstance setupInstance, ISetupHelper helper)
        {
            if(setupInstance == null || helper == null)
            {
                return;
            }

            // An instance whose version string does not parse is skipped without a message.
            if(!Version.TryParse(setupInstance.GetInstallationVersion(), out Version versionResult))
            {
                return;
            }

            var setupInstance2 = (ISetupInstance2)setupInstance;
            VisualStudioInstances.Add(new VisualStudioInstance()
            {
                Version = versionResult,
                Path = setupInstance2.GetInstallationPath(),
                Edition = ConvertDisplayNameToSku(setupInstance2.GetProduct()?.GetId()),
            });
        }

        /// <summary>
        /// Maps a product ID to the short SKU name used after /skuName:, testing Enterprise, then
        /// Professional, then Community with case-sensitive Contains; an ID containing Professional
        /// returns Pro, and null or unmatched input returns an empty string.
        /// </summary>
        private string ConvertDisplayNameToSku(string displayName)
        {
            if (displayName == null)
            {
                return string.Empty;
            }

            if (displayName.Contains("Enterprise"))
            {
                return "Enterprise";
            }

            if (displayName.Contains("Professional"))
            {
                return "Pro";
            }

            if (displayName.Contains("Community"))
            {
                return "Community";
            }

            return string.Empty;
        }
    }
}
