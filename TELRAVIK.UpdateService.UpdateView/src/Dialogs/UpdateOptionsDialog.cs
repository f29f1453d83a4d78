/*
 * Edits the engine's update options: the scheduled check with its day and hour, and download-only
 * mode. The constructor copies the current IUpdateOptions into the controls and builds a save
 * closure over that same options object and the background checker; nothing is written while the
 * dialog is open. The ShowDialog declared here runs save only when the result is OK, so Cancel or
 * closing the window leaves the options as they were. Because it hides Form.ShowDialog with new
 * rather than overriding it, a call made through a Form reference shows the dialog but never
 * saves.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using TELRAVIK.UpdateService.Common;
using Resources = TELRAVIK.UpdateService.UpdateView.Properties.Resources;

namespace TELRAVIK.UpdateService.UpdateView.Dialogs
{
    /// <summary>
    /// The preferences: the scheduled check (on or off, day and hour) and whether updates are only downloaded.
    /// After OK, ShowDialog stores them in the engine's options and schedules the background check accordingly.
    /// </summary>
    public class UpdateOptionsDialog : XtraForm
    {
        private readonly CheckBox scheduled = new CheckBox { Text = Resources.Options_ScheduledChecking, AutoSize = true };
        /// <summary>
        /// Bound to the enum's values, so every item is a boxed OptionsScheduleDay, which the cast
        /// in save relies on.
        /// </summary>
        private readonly ComboBox day = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DataSource = Enum.GetValues(typeof(OptionsScheduleDay)) };
        /// <summary>
        /// Setting Value outside 0 to 23 throws, which is why the stored hour is clamped before it
        /// is assigned.
        /// </summary>
        private readonly NumericUpDown hour = new NumericUpDown { Minimum = 0, Maximum = 23, Width = 50 };
        private readonly CheckBox downloadOnly = new CheckBox { Text = Resources.Options_DownloadOnly, AutoSize = true };
        private readonly Action save;

        public UpdateOptionsDialog(IUpdateEngine engine, IBackgroundChecker backgroundChecker)
        {
            Text = Resources.Options_Title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(380, 170);
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(10) };
            var when = new FlowLayoutPanel { AutoSize = true };
            when.Controls.AddRange(new Control[] { new Label { Text = Resources.Options_Day, AutoSize = true }, day, new Label { Text = Resources.Options_Hour, AutoSize = true }, hour });
            panel.Controls.AddRange(new Control[] { scheduled, when, downloadOnly });
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            var cancel = new Button { Text = Resources.Button_Cancel, DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = Resources.Button_OK, DialogResult = DialogResult.OK };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(panel);
            Controls.Add(buttons);

            IUpdateOptions options = engine.Options;
            scheduled.Checked = options.ScheduledChecking;
            // A DataSource-bound combo box fills its items only once the form has a binding
            // context, so the stored day is selected on Load instead of here.
            Load += (s, e) => day.SelectedItem = options.ScheduleDay;
            // Clamps a stored hour into range, so 30 shows as 23 and -2 as 0; on OK the clamped
            // value is what gets saved.
            hour.Value = Math.Max(0, Math.Min(23, options.ScheduleHour));
            // Any mode other than DownloadOnly shows unchecked, and saving an unchecked box writes
            // DownloadAndInstall.
            downloadOnly.Checked = options.DownloadMode == OptionsDownloadMode.DownloadOnly;
            save = () =>
            {
                options.ScheduledChecking = scheduled.Checked;
                options.ScheduleDay = (OptionsScheduleDay)day.SelectedItem;
                options.ScheduleHour = (int)hour.Value;
                options.DownloadMode = downloadOnly.Checked ? OptionsDownloadMode.DownloadOnly : OptionsDownloadMode.DownloadAndInstall;
                // Reschedules from the values just written to options, so the schedule matches
                // what was stored.
                backgroundChecker.ScheduleBackgroundChecking(options.ScheduledChecking, options.ScheduleDay, options.ScheduleHour);
            };
        }

        /// <summary>
        /// Shows the dialog; after OK stores the options and schedules the check, so that a failure reaches the caller.
        /// </summary>
        public new DialogResult ShowDialog()
        {
            DialogResult result = base.ShowDialog();
            if (result == DialogResult.OK)
            {
                // Runs after the form has closed, so an exception from the options or the
                // scheduler reaches the caller instead of the dialog's message loop.
                save();
            }

            return result;
        }
    }
}
