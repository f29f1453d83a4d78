/*
 * Exposes a single read-only UpdateServiceName string.
 */
namespace TELRAVIK.UpdateService.Common
{
    public interface IResourceUtils
    {
        string UpdateServiceName { get; }
    }
}
