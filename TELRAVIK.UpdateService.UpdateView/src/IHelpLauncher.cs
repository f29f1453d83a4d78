using System.Windows.Forms;

namespace TELRAVIK.UpdateService.UpdateView
{
    /// <summary>
    /// Opens the update service help.
    /// </summary>
    public interface IHelpLauncher
    {
        /// <summary>
        /// Shows help at the given help topic.
        /// </summary>
        /// <param name="control">Control that will be the owner of the help error messages.</param>
        /// <param name="topic">Help Topic</param>
        void LaunchHelp(Control control, string topic);

        /// <summary>
        /// Shows the help window with default table of contents.
        /// </summary>
        /// <param name="control">Control that will be the owner of the help error messages.</param>
        void LaunchHelp(Control control);
    }
}
