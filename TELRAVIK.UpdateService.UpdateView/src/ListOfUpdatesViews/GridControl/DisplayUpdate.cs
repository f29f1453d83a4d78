/*
 * Wraps an Update as one grid row, turning it into display strings, an icon and check-box rules,
 * or stands in for a group that has no updates. The first constructor makes a real row; the second
 * makes a placeholder whose UpdateBase stays null, and the display properties test IsPlaceholder
 * before touching UpdateBase. Severity holds the group title computed once from the update
 * severity, and SetGroupSeverity can append a count to it. Notification severities are ranked by
 * their position in the importance array for both SetHighestSeverityIcon and
 * GetHighestNotificationSeverity. Callers set flags such as DisabledDueToInclusion, which
 * GetUpdateCheckboxBehavior then reads.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using TELRAVIK.UpdateService.Common;
using TELRAVIK.UpdateService.UpdatePresentation;

namespace TELRAVIK.UpdateService.UpdateView.ListOfUpdatesViews.GridControl
{
    /// <summary>
    /// One row of the list of updates: an update with its check state, or a placeholder row of an empty group.
    /// The grid reads the properties named by its columns (Checked, DisplayTitle, StatusIndicator, SeverityIcon,
    /// Progress, DisplaySize) and groups the rows by Severity and SoftwareType.
    /// </summary>
    public class DisplayUpdate
    {
        /// <summary>
        /// What a click on the row's check box may do.
        /// </summary>
        public enum CheckboxBehavior
        {
            Allowed,
            /// <summary>
            /// Returned last, when the update cannot be downloaded or the engine still has
            /// incomplete updates.
            /// </summary>
            Disabled,
            /// <summary>
            /// Returned first, when another update includes or duplicates this one.
            /// </summary>
            NotAllowed,
            SspLocked,
            InformationOnly
        }

        /// <summary>
        /// Notification severities from the most to the least important.
        /// </summary>
        private static readonly NotificationSeverity[] importance =
        {
            NotificationSeverity.Fatal, NotificationSeverity.UrgentUpdate, NotificationSeverity.Critical, NotificationSeverity.Warning,
            NotificationSeverity.SspRequired, NotificationSeverity.Alert, NotificationSeverity.Upgrade, NotificationSeverity.ServicePack,
            NotificationSeverity.Information, NotificationSeverity.Info, NotificationSeverity.Low, NotificationSeverity.Verbose
        };

        /// <summary>
        /// The untouched group title, kept so that SetGroupSeverity can rebuild Severity any number
        /// of times without stacking counts: title T with counts 3 then 4 gives "T (4)", not "T (3)
        /// (4)".
        /// </summary>
        private readonly string groupTitle;

        public DisplayUpdate(Update update, bool updateChecked, bool canHide)
        {
            UpdateBase = update;
            Checked = updateChecked;
            CanHide = canHide;
            // On by default, so DisplaySize counts the downloads of chained updates too.
            IncludeChainedUpdatesInDisplaySize = true;
            PlaceholderStatus = PlaceholderGroupStatus.None;
            groupTitle = GetGroupTitle(update.Severity);
            Severity = groupTitle;
        }

        /// <summary>
        /// Placeholder row: UpdateBase stays null and Checked false, and the title is shown instead
        /// of an update name.
        /// </summary>
        public DisplayUpdate(UpdateSeverity severity, PlaceholderGroupStatus status, string title)
        {
            PlaceholderStatus = status;
            placeholderTitle = title;
            groupTitle = GetGroupTitle(severity);
            Severity = groupTitle;
        }

        private readonly string placeholderTitle;

        public Update UpdateBase { get; set; }

        public bool Checked { get; set; }

        public bool CanHide { get; set; }

        public bool DisabledDueToInclusion { get; set; }

        public bool DisabledDueToDuplication { get; set; }

        public List<string> IncluderUpdateNames { get; } = new List<string>();

        public List<string> DuplicateUpdateNames { get; } = new List<string>();

        public bool IncludeChainedUpdatesInDisplaySize { get; set; }

        /// <summary>
        /// Download or install progress in percent; below zero while the progress is unknown.
        /// </summary>
        public int Progress { get; set; }

        public PlaceholderGroupStatus PlaceholderStatus { get; }

        public bool IsPlaceholder => PlaceholderStatus != PlaceholderGroupStatus.None;

        /// <summary>
        /// The title of the row's group (first grouping level).
        /// </summary>
        public string Severity { get; private set; }

        /// <summary>
        /// The kind of software (second grouping level).
        /// </summary>
        public string SoftwareType
        {
            get
            {
                // A placeholder or a null UpdateBase is treated as Undefined and yields an empty
                // second-level group label.
                switch (UpdateBase == null || IsPlaceholder ? UpdateSoftwareType.Undefined : UpdateBase.SoftwareType)
                {
                    case UpdateSoftwareType.ADE:
                    // Both spellings of this type map to the same section.
                    case UpdateSoftwareType.Ade: return Properties.Resources.Control_adeSection;
                    case UpdateSoftwareType.Application: return Properties.Resources.Control_applicationSection;
                    case UpdateSoftwareType.Module: return Properties.Resources.Control_moduleSection;
                    case UpdateSoftwareType.Toolkit: return Properties.Resources.Control_toolkitSection;
                    case UpdateSoftwareType.Driver: return Properties.Resources.Control_driverSection;
                    case UpdateSoftwareType.RunTime: return Properties.Resources.Control_runTimeSection;
                    case UpdateSoftwareType.Utility: return Properties.Resources.Control_utilitySection;
                    case UpdateSoftwareType.Firmware: return Properties.Resources.Control_firmwareSection;
                    case UpdateSoftwareType.Hardware: return Properties.Resources.Control_hardwareSection;
                    case UpdateSoftwareType.Reference: return Properties.Resources.Control_referenceSection;
                    case UpdateSoftwareType.Undefined: return string.Empty;
                    // Types without a section resource are shown under their enum name; UpdateBase
                    // is non-null here, since the null case was mapped to Undefined.
                    default: return UpdateBase.SoftwareType.ToString();
                }
            }
        }

        public string DisplayTitle => IsPlaceholder ? placeholderTitle : UpdateBase.DisplayName;

        public string StatusIndicator => !IsPlaceholder && UpdateBase.Downloaded ? Properties.Resources.Downloaded : string.Empty;

        public string DisplaySize
        {
            get
            {
                if (IsPlaceholder)
                {
                    return string.Empty;
                }

                // The recursive size adds the chained updates' downloads to this update's own
                // size.
                return ResourceUtils.BytesToFormattedString(IncludeChainedUpdatesInDisplaySize ? UpdateBase.DownloadSizeRecursive : UpdateBase.DownloadSize, false);
            }
        }

        public Image SeverityIcon { get; private set; }

        public string SeverityIconTooltip { get; private set; }

        /// <summary>
        /// Locked only when the update requires SSP and at least one of the two SSP warnings is
        /// set.
        /// </summary>
        public bool SspLocked => !IsPlaceholder && UpdateBase.SspRequired
            && (UpdateBase.Warnings & (UpdateWarnings.SspNotFound | UpdateWarnings.SspExpired)) != 0;

        public bool EnableCustomizeInstaller => !IsPlaceholder && UpdateBase.InstallCustomizationAllowed;

        /// <summary>
        /// Shows the icon of the update's most important notification, else the urgent icon for urgent updates.
        /// </summary>
        public void SetHighestSeverityIcon()
        {
            // For a placeholder UpdateBase is null, so top is null; OrderBy is stable, so
            // notifications of equal rank keep their original order.
            Notification top = UpdateBase?.Notifications.OrderBy(n => Rank(n.Severity)).FirstOrDefault();
            SeverityIconTooltip = top?.Title;
            // Fatal and Critical share the critical icon, Warning gets the warning icon, any other
            // severity the alert icon, and no notification at all falls back to the update's
            // section icon.
            switch (top?.Severity)
            {
                case NotificationSeverity.Fatal:
                case NotificationSeverity.Critical:
                    SeverityIcon = Properties.Resources.CriticalIcon;
                    break;
                case NotificationSeverity.Warning:
                    SeverityIcon = Properties.Resources.WarningIcon;
                    break;
                case null:
                    SeverityIcon = UpdateSeverityResources.GetSectionIconForUpdate(UpdateBase);
                    // The urgent tooltip is set only when a section icon came back.
                    SeverityIconTooltip = SeverityIcon != null ? Properties.Resources.UpdateListSectionTitle_Urgent : null;
                    break;
                default:
                    SeverityIcon = Properties.Resources.AlertIcon;
                    break;
            }
        }

        /// <summary>
        /// Shows the number of updates in the group title.
        /// </summary>
        public void SetGroupSeverity(int count, bool showCount)
        {
            // With title T and count 5 this gives "T (5)"; showCount false restores the bare
            // title.
            Severity = showCount ? StringUtils.FormatInvariant("{0} ({1})", groupTitle, count) : groupTitle;
        }

        public CheckboxBehavior GetUpdateCheckboxBehavior(IUpdateEngine engine)
        {
            // The checks run in a fixed order: inclusion or duplication, then SSP lock, then
            // information-only, then downloadability.
            if (DisabledDueToInclusion || DisabledDueToDuplication)
            {
                return CheckboxBehavior.NotAllowed;
            }

            if (SspLocked)
            {
                return CheckboxBehavior.SspLocked;
            }

            if ((UpdateBase.Warnings & UpdateWarnings.InformationOnly) != 0)
            {
                return CheckboxBehavior.InformationOnly;
            }

            // Any incomplete update in the engine disables every box that would otherwise be
            // allowed.
            return UpdateBase.CanBeDownloaded && !engine.HasIncompleteUpdates() ? CheckboxBehavior.Allowed : CheckboxBehavior.Disabled;
        }

        /// <summary>
        /// The most important severity among the update's notifications of a type (and its chained updates'), or null.
        /// </summary>
        public NotificationSeverity? GetHighestNotificationSeverity(UpdateNotificationType type, bool includeChainedUpdates)
        {
            // Needs a real row, since UpdateBase is null on a placeholder.
            var updates = includeChainedUpdates ? UpdateBase.UpdateAndChainedUpdatesRecursive : new[] { UpdateBase };
            // The cast to a nullable type makes FirstOrDefault return null when no notification
            // has the type, instead of the enum's default value.
            return updates.SelectMany(u => u.Notifications).Where(n => n.NotificationType == type)
                .Select(n => (NotificationSeverity?)n.Severity).OrderBy(s => Rank(s.Value)).FirstOrDefault();
        }

        /// <summary>
        /// A severity that is not in the array gets -1 and so sorts ahead of Fatal.
        /// </summary>
        private static int Rank(NotificationSeverity severity) => System.Array.IndexOf(importance, severity);

        private static string GetGroupTitle(UpdateSeverity severity)
        {
            // Only Critical and Patch, after mapping, get their own group titles; every other
            // severity falls into the other group.
            severity = UpdateSeverityBehavior.GetSeverityForGrouping(severity);
            return severity == UpdateSeverity.Critical ? Properties.Resources.UpdateListSectionTitle_Critical
                : severity == UpdateSeverity.Patch ? Properties.Resources.UpdateListSectionTitle_Patch
                : Properties.Resources.UpdateListSectionTitle_Other;
        }
    }
}
