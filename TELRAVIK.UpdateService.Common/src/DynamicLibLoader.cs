using System.IO;
using TELRAVIK.UpdateService.Common.Win32;

namespace TELRAVIK.UpdateService.Common
{
    public static class DynamicLibLoader
    {
        /// <summary>
        /// Returns the handle even when both attempts fail, so callers must check IsInvalid.
        /// </summary>
        public static SafeLibraryHandle LoadDll(IRegistryUtils registry, string dllName, RegistryUtils.USRegKey regKey, string regValueName)
        {
            // First try to load the DLL without giving its path, that would trigger the normal loading procedure
            SafeLibraryHandle handle = NativeMethods.LoadLibrary(dllName);
            if (handle.IsInvalid)
            {
                // On failure, look in the registry for a file path to load from
                string fullDllPath = null;
                if (registry != null)
                {
                    fullDllPath = registry.GetRegistryKey(true, regKey, regValueName, string.Empty);
                }

                if (!string.IsNullOrEmpty(fullDllPath))
                {
                    // Let dependencies of the DLL be found in the same folder
                    NativeMethods.SetDllDirectory(fullDllPath);

                    // Append the name of the DLL to the path from the registry
                    fullDllPath = Path.Combine(fullDllPath, dllName);
                }

                // Load the DLL using the given file path
                handle = NativeMethods.LoadLibrary(fullDllPath);
                // Resets the DLL search path to the default so the registered folder does not stay
                // in effect for later loads.
                NativeMethods.SetDllDirectory(null);
            }

            return handle;
        }
    }
}
