using System.Collections.Generic;
using TELRAVIK.UpdateService.Common;
using static TELRAVIK.UpdateService.UpdateView.Properties.Resources;

namespace TELRAVIK.UpdateService.UpdateView
{
    /// <summary>
    /// Class to write the update list to a file.
    /// </summary>
    public static class UpdateListWriter
    {
        /// <summary>
        /// Writes the updates to the given file using the given updates, writer, and engine
        /// </summary>
        /// <param name="filename">Name of the file to write</param>
        /// <param name="updates">Updates to write to file</param>
        /// <param name="writer">Update writer</param>
        /// <param name="engine">Update Service Policy Engine</param>
        public static void WriteFile(string filename, IEnumerable<Update> updates, IFileWriter writer, IUpdateEngine engine)
        {
            if (writer == null || engine == null)
            {
                // A missing writer or engine throws. Null updates return quietly without writing a
                // file at all.
                throw new UpdateServiceException(ErrorType.InvalidArgument, "Cannot write file because the writer or engine is null.");
            }

            if (updates == null)
            {
                return;
            }

            writer.DrawText(UpdateServiceDialogTitle, FileWriterStyle.Header);
            writer.DrawDivisionLine(true);
            foreach (var update in updates)
            {
                writer.DrawText(update.DisplayName, FileWriterStyle.Header);
                // Downloaded updates show a status instead of a size. Undownloaded updates show
                // the recursive download size in whole megabytes.
                if (update.Downloaded)
                {
                    writer.DrawText(Downloaded, FileWriterStyle.Description);
                }
                else
                {
                    writer.DrawText(StringUtils.FormatLocal(DownloadSize, ResourceUtils.BytesToFormattedString(update.DownloadSizeRecursive, false)), FileWriterStyle.Description);
                }

                writer.DrawParagraph(ResourceUtils.GetUpdateDisplayDescription(update, engine.Context), FileWriterStyle.Normal);

                // The Url can be null in the case of updates that were loaded from an XML response file.
                if (!string.IsNullOrEmpty(update.Url))
                {
                    writer.DrawParagraph(update.Url, FileWriterStyle.Url);
                }

                // Every IncreaseIndent here is matched by a DecreaseIndent before the division
                // line. The notification description sits one level deeper than its title.
                writer.IncreaseIndent();
                foreach (var notification in update.Notifications)
                {
                    writer.DrawParagraph(ResourceUtils.GetNotificationTitle(notification, engine.Context), FileWriterStyle.Notification, splitType: true);
                    // The description and its URL line are written only when the notification has
                    // a description. A title alone gets no URL line.
                    if (!string.IsNullOrEmpty(ResourceUtils.GetNotificationDescription(notification)))
                    {
                        writer.IncreaseIndent();
                        writer.DrawParagraph(ResourceUtils.GetNotificationDescription(notification), FileWriterStyle.Normal);
                        writer.DrawParagraph(StringUtils.FormatLocal(NotificationDescriptionUrlTextFormat, notification.Url), FileWriterStyle.Notification);
                        writer.DecreaseIndent();
                    }
                }

                writer.DecreaseIndent();
                writer.DrawDivisionLine(false);
            }

            // The text is only written out after the closing division line.
            writer.DrawDivisionLine(true);
            writer.WriteToFile(filename);
        }
    }
}
