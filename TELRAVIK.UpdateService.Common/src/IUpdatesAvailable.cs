namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Provides an interface for the silent update available alert dialog that appears.
    /// </summary>
    public interface IUpdatesAvailable
    {
        /// <summary>
        /// Shows the updates available GUI to the user, and shows the result of the user's response.
        /// </summary>
        /// <param name="title">Title of the dialog to show.</param>
        /// <param name="message">Message to be displayed about why we need to talk to the user.</param>
        /// <returns>An UpdatesAvailableResult indicating the result of the user's response.</returns>
        UpdatesAvailableResult Show(string title, string message);
    }
}
