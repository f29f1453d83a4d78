/*
 * Loads a named native library, falling back to the folder stored in the update-service registry
 * value for pipeline libraries.
 */
namespace TELRAVIK.UpdateService.Common
{
    public static class WebPipelineLoader
    {
        private const string dllPathRegValueName = "PipelineLibDir";

        public static TELRAVIK.UpdateService.Common.Win32.SafeLibraryHandle LoadDll(string dllName)
        {
            return DynamicLibLoader.LoadDll(new RegistryUtils(), dllName, RegistryUtils.USRegKey.UpdateService, dllPathRegValueName);
        }
    }
}
