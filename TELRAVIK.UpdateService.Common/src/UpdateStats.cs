/*
 * Turns display, download, install, first-check and system API statistics into named groups of
 * string entries and passes each group to report.LogCustomGroup. Every logging method first checks
 * report.IsStatisticReportingEnabled and does nothing when it is off, and the three per-update
 * methods also skip null statistics. The constant group and entry names are the keys written to
 * the report, so changing one changes the report's content. Booleans are written with ToString,
 * giving True or False, and numbers through StringUtils.ToStringInvariant.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace TELRAVIK.UpdateService.Common
{
    public class UpdateStats : IUpdateStatistics
    {
        private IReport report;

        private const string displayGroupName = "displayStatistic";

        private const string downloadGroupName = "downloadStatistic";

        private const string installGroupName = "installStatistic";

        private const string initialCheckName = "initialCheckForUpdatesStatistic";

        private const string sysApiGroupName = "systemApiStatistic";


        private const string updateIdEntryName = "updateId";

        private const string successEntryName = "success";

        private const string canceledEntryName = "canceled";

        private const string returnCodeEntryName = "returnCode";

        private const string shownEntryName = "shown";

        private const string serviceRequiredEntryName = "serviceRequired";

        private const string errorEntryName = "error";

        private const string warningEntryName = "warning";

        private const string messageEntryName = "message";

        private const string durationEntryName = "duration";

        private const string dateEntryName = "date";

        private const string sizeEntryName = "size";

        private const string silentCheckEntryName = "silentCheck";

        private const string checkInvokerEntryName = "checkInvoker";

        private const string enabledEntryName = "enabled";

        private const string notificationIdEntryName = "notificationId";

        private const string sysApiInstalledEntryName = "installed";

        private const string sysApiVersionEntryName = "version";

        private const string sysApiDotNetSupportInstalledEntryName = "dotNetSupportInstalled";

        public UpdateStats(IReport report)
        {
            this.report = report;
        }

        public void LogDisplayedUpdate(string updateId, DisplayStatistics statistics)
        {
            if (report.IsStatisticReportingEnabled && statistics != null)
            {
                ReportGroup reportGroup = new ReportGroup(displayGroupName);         // the group that will be written to the xml report
                reportGroup.AddEntry(updateIdEntryName, updateId);
                reportGroup.AddEntry(enabledEntryName, statistics.Enabled.ToString());
                reportGroup.AddEntry(shownEntryName, statistics.Shown.ToString());
                reportGroup.AddEntry(serviceRequiredEntryName, statistics.ServiceRequired.ToString());
                reportGroup.AddEntry(errorEntryName, statistics.Error.ToString());
                reportGroup.AddEntry(warningEntryName, statistics.Warning.ToString());
                reportGroup.AddEntry(messageEntryName, statistics.Message);

                // One notificationId entry is added per id, all under the same name, so an empty
                // list adds none and a repeated id appears twice.
                foreach (string notificationId in statistics.NotificationIds)
                {
                    reportGroup.AddEntry(notificationIdEntryName, notificationId);
                }

                report.LogCustomGroup(reportGroup);
            }
        }

        public void LogDownloadedUpdate(string updateId, DownloadStatistics statistics)
        {
            if (report.IsStatisticReportingEnabled && (statistics != null))
            {
                ReportGroup reportGroup = new ReportGroup(downloadGroupName);         // the group that will be written to the xml report
                reportGroup.AddEntry(updateIdEntryName, updateId);
                // Duration and size go through the invariant formatter so the text does not depend
                // on the machine's culture; the time is converted to UTC text by the helper below.
                reportGroup.AddEntry(durationEntryName, StringUtils.ToStringInvariant(statistics.Duration));
                reportGroup.AddEntry(dateEntryName, ConvertDateTimeToXmlStringFormat(statistics.Time));
                reportGroup.AddEntry(sizeEntryName, StringUtils.ToStringInvariant(statistics.Size));
                reportGroup.AddEntry(successEntryName, statistics.Success.ToString());
                reportGroup.AddEntry(canceledEntryName, statistics.Canceled.ToString());
                report.LogCustomGroup(reportGroup);
            }
        }

        public void LogInstalledUpdate(string updateId, InstallStatistics statistics)
        {
            if (report.IsStatisticReportingEnabled && (statistics != null))
            {
                ReportGroup reportGroup = new ReportGroup(installGroupName);         // the group that will be written to the xml report
                reportGroup.AddEntry(updateIdEntryName, updateId);
                reportGroup.AddEntry(successEntryName, statistics.Success.ToString());
                reportGroup.AddEntry(returnCodeEntryName, StringUtils.ToStringInvariant(statistics.ReturnCode));
                // The install group stores statistics.Name under the message entry name.
                reportGroup.AddEntry(messageEntryName, statistics.Name);

                report.LogCustomGroup(reportGroup);
            }
        }

        /// <summary>
        /// Converts to UTC before formatting, so the round-trip text ends in Z; a value of Kind
        /// Unspecified is treated as local time by ToUniversalTime.
        /// </summary>
        public static string ConvertDateTimeToXmlStringFormat(DateTime dateTime)
        {
            return StringUtils.ToStringInvariant(dateTime.ToUniversalTime(), "o"); //'o' Format - ( ISO 8601 Compliant - Sortable with WMI)
        }

        public void LogInitialCheckForUpdates(UpdateCheckInvokerType checkInvokerType)
        {
            if (report.IsStatisticReportingEnabled)
            {
                ReportGroup reportGroup = new ReportGroup(initialCheckName);
                // The date comes from report.ServerDate, not from the local clock.
                reportGroup.AddEntry(dateEntryName, ConvertDateTimeToXmlStringFormat(report.ServerDate));
                // silentCheck is True for every invoker type except Standard, and the invoker's
                // name is stored next to it.
                reportGroup.AddEntry(silentCheckEntryName, (checkInvokerType != UpdateCheckInvokerType.Standard).ToString());
                reportGroup.AddEntry(checkInvokerEntryName, checkInvokerType.ToString());
                report.LogCustomGroup(reportGroup);
            }
        }

        public void LogSystemApiVersion(bool isInstalled, string sysApiVersion)
        {
            if (report.IsStatisticReportingEnabled)
            {
                ReportGroup reportGroup = new ReportGroup(sysApiGroupName);
                // The installed entry comes from whether sysApiVersion has text: null or empty
                // gives False, and the version entry is then written with that same null or empty
                // value.
                bool nonEmptyVersion = !string.IsNullOrEmpty(sysApiVersion);
                reportGroup.AddEntry(sysApiInstalledEntryName, nonEmptyVersion.ToString());
                reportGroup.AddEntry(sysApiVersionEntryName, sysApiVersion);
                report.LogCustomGroup(reportGroup);
            }
        }
    }
}
