namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Interface defining a set of common objects shared and persisted throughout the Update Service process.
    /// </summary>
    public interface IEngineComponents
    {
        /// <summary>
        /// Used internally for the Update Service phone home system UI.
        /// </summary>
        ForceToastInfo ForceToastInfo { get; }
    }
}
