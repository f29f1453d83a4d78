using Microsoft.VisualStudio.Setup.Configuration;
using System;
using System.Runtime.InteropServices;

namespace NationalInstruments.VisualStudio.Utility
{
    public partial class VisualStudioFinder
    {
        /// <summary>
        /// Enumerates the VS2017+ instances through the Setup Configuration API. Where the API
        /// cannot be created the error is reported and no instance is found.
        /// </summary>
        private void FindVS2017()
        {
            try
            {
                var query = new SetupConfiguration();
                IEnumSetupInstances instances = ((ISetupConfiguration2)query).EnumAllInstances();
                var setupInstances = new ISetupInstance[1];
                int fetched;
                do
                {
                    instances.Next(1, setupInstances, out fetched);
                    if (fetched > 0)
                    {
                        ConvertInstance(setupInstances[0], (ISetupHelper)query);
                    }
                }
                while (fetched > 0);
            }
            catch (COMException e) when (e.HResult == REGDB_E_CLASSNOTREG)
            {
                // No VS2017+ setup API is registered, so there is no such instance.
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"Error 0x{e.HResult:x8}: {e.Message}");
            }
        }
    }
}
