/*
 * Stores the update service's user options and main window placement in the context's
 * IUpdateConfig, reading and writing named keys per section on each property access. The
 * constructor moves the old single Version key to the four-part form, then clears the whole config
 * if the stored version is newer than the running service, so it has to finish before any property
 * is used. ScheduleDay, ScheduleHour and DownloadMode keep an in-memory copy after their first
 * read or write, while the other properties go to the config every time. Date values are written
 * as DateTime tick counts and their keys are removed when set to null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;

namespace TELRAVIK.UpdateService.Common
{
    public class UpdateOptions : IUpdateOptions
    {
        /// <summary>
        /// Section and key names under which window placement is stored; renaming any of them
        /// leaves earlier saved values unread, so the getters fall back to their defaults.
        /// </summary>
        private const string MainWindowSection = "MainWindow";
        private const string MainWindow_X = "x";
        private const string MainWindow_Y = "y";
        private const string MainWindow_Width = "width";
        private const string MainWindow_Height = "height";
        private const string MainWindow_Maximized = "Maximized";

        private IContext context;
        private IUpdateConfig config;

        /// <summary>
        /// Cached configuration values
        /// </summary>
        OptionsScheduleDay? scheduleDay;
        /// <summary>
        /// Null means not yet loaded: the getter fills it from the config and the setter updates it
        /// together with the config, so once it is filled, later changes made to the config by
        /// other means are not seen here.
        /// </summary>
        int? scheduleHour;
        OptionsDownloadMode? downloadMode;

        public UpdateOptions(IContext context)
        {
            RefUtils.Validate(context, "context");
            this.context = context;
            config = context.Config;

            // Convert Version 1 Options to Version 2
            if (config.GetInt("Options", "Version") == 1)
            {
                config.RemoveObject("Options", "Version");
                this.Version = new AstVersion(1, 0, 0, 0);
            }

            // Reading Version writes the running service version when the four keys are missing,
            // so a fresh config compares equal and is kept; only a config with a higher stored
            // version is cleared.
            if (this.Version > this.context.UpdateServiceVersionLong)
            {
                config.ClearConfig();
            }
        }

        public AstVersion Version
        {
            get
            {
                AstVersion version = new AstVersion(
                    config.GetInt("Options", "VersionMajor"),
                    config.GetInt("Options", "VersionMinor"),
                    config.GetInt("Options", "VersionBuild"),
                    config.GetInt("Options", "VersionRevision"));

                if (version.Major == 0) // This is the default return for when the keys are not present, update them to current version by default
                {
                    version = this.context.UpdateServiceVersionLong;
                    config.SetObject("Options", "VersionMajor", version.Major);
                    config.SetObject("Options", "VersionMinor", version.Minor);
                    config.SetObject("Options", "VersionBuild", version.Build);
                    config.SetObject("Options", "VersionRevision", version.Revision);
                }

                return version;
            }
            set
            {
                // A null value is stored as the parts of a parameterless AstVersion.
                AstVersion version = (value == null) ? new AstVersion() : (AstVersion)value;
                config.SetObject("Options", "VersionMajor", version.Major);
                config.SetObject("Options", "VersionMinor", version.Minor);
                config.SetObject("Options", "VersionBuild", version.Build);
                config.SetObject("Options", "VersionRevision", version.Revision);
            }
        }

        public bool ScheduledChecking
        {
            get
            {
                return config.GetBool("Options", "Scheduled");
            }
            set
            {
                config.SetObject("Options", "Scheduled", value);
            }
        }

        public OptionsScheduleDay ScheduleDay
        {
            get
            {
                // The default is today's weekday; the cast keeps DayOfWeek's number (Sunday is 0),
                // so it names the right day only if OptionsScheduleDay numbers its days the same
                // way.
                if (scheduleDay == null)
                    scheduleDay = config.GetEnumValue<OptionsScheduleDay>("Options", "ScheduleDay", (OptionsScheduleDay)DateTime.Now.DayOfWeek);

                return scheduleDay.Value;
            }
            set
            {
                scheduleDay = value; // Cache it so we don't have to go back to the file
                config.SetObject("Options", "ScheduleDay", scheduleDay.ToString());
            }
        }

        public int ScheduleHour
        {
            get
            {
                if (scheduleHour == null)
                    scheduleHour = config.GetInt("Options", "ScheduleHour", DateTime.Now.Hour);

                return scheduleHour.Value;
            }
            set
            {
                // The range check runs before the cache is touched, so a rejected value such as 24
                // or -1 throws and leaves both the cache and the config unchanged.
                if (value < 24 && value >= 0) // Hour range valid between 0-23
                {
                    scheduleHour = value; // Cache it so we don't have to go back to the file
                    config.SetObject("Options", "ScheduleHour", scheduleHour);
                }
                else
                {
                    throw new ArgumentOutOfRangeException("value", "ScheduleHour requires a non-negative value less than 24");
                }
            }
        }

        public OptionsUpdateSearchType UpdateSelection
        {
            get
            {
                return config.GetEnumValue<OptionsUpdateSearchType>("Options", "UpdateSelection", OptionsUpdateSearchType.Critical);
            }
            set
            {
                config.SetObject("Options", "UpdateSelection", value.ToString());
            }
        }

        public OptionsDownloadMode DownloadMode
        {
            get
            {
                if (downloadMode == null)
                    downloadMode = config.GetEnumValue<OptionsDownloadMode>("Options", "DownloadMode", OptionsDownloadMode.Install);

                return downloadMode.Value;
            }
            set
            {
                downloadMode = value; // Cache it so we don't have to go back to the file
                config.SetObject("Options", "DownloadMode", downloadMode.ToString());
            }
        }

        public void ClearHiddenUpdatesList()
        {
            config.RemoveSection("HiddenUpdates");
        }

        public void ClearScheduledTaskName()
        {
            config.RemoveObject("Options", "TaskName");
            // Removing the task name also turns scheduled checking off, so both options are reset
            // together.
            ScheduledChecking = false;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "The exception will be logged and reported.")]
        public DateTime? NextScheduledCheck
        {
            get
            {
                // A read failure is reported without a message box (the false argument) and yields
                // null instead of throwing to the caller.
                try
                {
                    return config.GetDateTime("ActionsHistory", "NextCheckDate", DateTime.MinValue, true);
                }
                catch (Exception e)
                {
                    Record.ReportError(context.Report, ErrorCode.UpdateOptions_NextScheduledCheck, "UpdateOptions.NextScheduledCheck", false, e, "Exception occurred while getting next scheduled check.");
                    return null;
                }
            }
            set
            {
                if (value != null)
                {
                    config.SetObject("ActionsHistory", "NextCheckDate", ((DateTime)value).Ticks);
                }
                else
                {
                    config.RemoveObject("ActionsHistory", "NextCheckDate");
                }
            }
        }

        public DateTime? FirstPeriodicFailure
        {
            get
            {
                // This read is not wrapped in a try, unlike NextScheduledCheck, so an exception
                // from the config reaches the caller.
                return config.GetDateTimeNullable("Startup", "FirstPeriodicFailure");
            }
            set
            {
                if (value != null)
                {
                    config.SetObject("Startup", "FirstPeriodicFailure", ((DateTime)value).Ticks);
                }
                else
                {
                    config.RemoveObject("Startup", "FirstPeriodicFailure");
                }
            }
        }

        public DateTime? NextPeriodicFailureWarning
        {
            get
            {
                return config.GetDateTimeNullable("Startup", "NextPeriodicFailureWarning");
            }
            set
            {
                if (value != null)
                {
                    config.SetObject("Startup", "NextPeriodicFailureWarning", ((DateTime)value).Ticks);
                }
                else
                {
                    config.RemoveObject("Startup", "NextPeriodicFailureWarning");
                }
            }
        }

        public Rectangle MainWindowBounds
        {
            get
            {
                // A missing X or Y reads as -1, meaning no saved position; width and height fall
                // back to 700 by 550.
                int x = config.GetInt(MainWindowSection, MainWindow_X, -1);
                int y = config.GetInt(MainWindowSection, MainWindow_Y, -1);
                int width = config.GetInt(MainWindowSection, MainWindow_Width, 700);
                int height = config.GetInt(MainWindowSection, MainWindow_Height, 550);

                // Any negative coordinate, including a real one from a monitor left of or above
                // the primary screen, leads to centering on the primary screen; e.g. a 1920 by
                // 1080 primary at 0,0 with the default size gives x = 960 - 350 = 610 and y = 540
                // - 275 = 265.
                if ((x < 0) || (y < 0))
                {
                    x = Screen.PrimaryScreen.Bounds.X + (Screen.PrimaryScreen.Bounds.Size.Width / 2) - (width / 2);
                    y = Screen.PrimaryScreen.Bounds.Y + (Screen.PrimaryScreen.Bounds.Size.Height / 2) - (height / 2);
                }

                return new Rectangle(x, y, width, height);
            }
            set
            {
                // The rectangle is written as it is, so a negative position saved here is replaced
                // by a centered one on the next read.
                config.SetObject(MainWindowSection, MainWindow_X, value.X);
                config.SetObject(MainWindowSection, MainWindow_Y, value.Y);
                config.SetObject(MainWindowSection, MainWindow_Width, value.Width);
                config.SetObject(MainWindowSection, MainWindow_Height, value.Height);
            }
        }

        public bool MainWindowMaximized
        {
            get
            {
                return config.GetBool(MainWindowSection, MainWindow_Maximized, false);
            }
            set
            {
                config.SetObject(MainWindowSection, MainWindow_Maximized, value);
            }
        }
    }
}
