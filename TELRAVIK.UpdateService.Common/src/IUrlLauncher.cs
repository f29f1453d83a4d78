namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Opens URLs in the default browser. A false return means no browser was started, so callers
    /// need a fallback.
    /// </summary>
    public interface IUrlLauncher
    {
        /// <summary>
        /// Launches the specified URL in the default browser
        /// </summary>
        /// <param name="url">URL to launch</param>
        /// <returns>true if a browser was launched; otherwise, false</returns>
        bool LaunchUrl(string url);
    }
}
