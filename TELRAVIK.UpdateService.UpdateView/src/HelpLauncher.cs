using System.IO;
using System.Windows.Forms;
using TELRAVIK.UpdateService.Common;
using TELRAVIK.UpdateService.UpdateView.Dialogs;
using static TELRAVIK.UpdateService.UpdateView.Properties.Resources;

namespace TELRAVIK.UpdateService.UpdateView
{
    /// <summary>
    /// Class to launch update service help
    /// </summary>
    public class HelpLauncher : IHelpLauncher
    {
        #region Member Fields
        /// <summary>
        /// Help file location within update service.
        /// </summary>
        private const string helpFileDirectory = "Documentation";

        /// <summary>
        /// Path to update service help file
        /// </summary>
        private readonly string helpFileLocation;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new instance of HelpLauncher
        /// </summary>
        /// <param name="context">Update Service Context</param>
        public HelpLauncher(IContext context)
        {
            RefUtils.Validate(context, "context");
            // The help file is expected at <UpdateServicePath>\Documentation\<HelpFileName>.
            this.helpFileLocation = Path.Combine(Path.Combine(context.UpdateServicePath, helpFileDirectory), HelpFileName);
        }
        #endregion

        #region IHelpLauncher Implementation
        /// <summary>
        /// Shows help at the given help topic.
        /// </summary>
        /// <param name="control">Control that will be the owner of the help error messages.</param>
        /// <param name="topic">Help Topic</param>
        public void LaunchHelp(Control control, string topic)
        {
            // If the file is missing, a warning owned by the given control is shown instead of
            // opening help.
            if (File.Exists(this.helpFileLocation))
            {
                // Launching help blocks the calling thread.  This means that widgets that depend on the help system
                // to function cannot be disposed.  For these widgets, the Dispose call will hang until the
                // help system closes.  A way to work around this is to create a form who owns the help window but not
                // blocking on the calling form.
                Help.ShowHelp(GetHelpForm(), this.helpFileLocation, topic);
            }
            else
            {
                ShowHelpErrorMessage(control);
            }
        }

        /// <summary>
        /// Shows the help window with default table of contents.
        /// </summary>
        /// <param name="control">Control that will be the owner of the help error messages.</param>
        public void LaunchHelp(Control control)
        {
            if (File.Exists(this.helpFileLocation))
            {
                // Launching help blocks the calling thread.  This means that widgets that depend on the help system
                // to function cannot be disposed.  For these widgets, the Dispose call will hang until the
                // help system closes.  A way to work around this is to create a form who owns the help window but not
                // blocking on the calling form.
                Help.ShowHelp(GetHelpForm(), this.helpFileLocation, HelpNavigator.TableOfContents);
            }
            else
            {
                ShowHelpErrorMessage(control);
            }
        }

        /// <summary>
        /// Shows a goto the website error message.
        /// </summary>
        /// <param name="control">Control that will be the owner of the help error messages.</param>
        private static void ShowHelpErrorMessage(Control control)
        {
            // The message box is owned by the caller's control, not by the help form, so it
            // appears over the window the user acted in.
            AstMessageBox.Show(
                text: Properties.Resources.HelpDocumentNotFoundBody,
                caption: Properties.Resources.HelpDocumentNotFoundTitle,
                icon: AstMessageBoxIcon.Warning,
                buttons: AstMessageBoxButtons.OK,
                owner: control);
        }

        /// <summary>
        /// Creates a help form for showing help.
        /// </summary>
        /// <returns>A dispose safe form for showing help.</returns>
        private static Form GetHelpForm()
        {
            // The owner form gets its handle forced with CreateControl so it can own the help
            // window. The calling form is not used as owner, so its disposal does not wait on the
            // help viewer.
            return AstDisposable.Create<Form>(form =>
            {
                form.CreateControl();
                return form;
            });
        }

        #endregion

    }
}
