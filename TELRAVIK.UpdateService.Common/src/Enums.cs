/*
 * Enumerations shared across the update service for installer kinds, check and run modes,
 * notification categories, software types, and the state and warnings of each update. Several
 * enums give more than one name to the same number. Those names compare equal, a switch can list
 * only one of them as a case, and turning such a value into text yields just one of its names.
 * UpdateState and UpdateWarnings are bit sets, so their values are tested with bitwise masks or
 * HasFlag rather than only with equality. Every member carries an explicit number, so reordering
 * members changes no value, but renumbering one does.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace TELRAVIK.UpdateService.Common
{
    public enum InstallerType
    {
        Suite = 0,
        Distribution = 1,
        Product = 2
    }

    public enum PlaceholderGroupStatus
    {
        Normal = 0,
        Empty = 1,
        ExpandToCheck = 2,
        Severity = 3,
        // The presenter (003), the grid and the description panel (004) name the same states each in their own words.
        ExpandPossible = ExpandToCheck,
        /// <summary>
        /// GroupHeader and GroupHeaderPlaceHolder both equal Severity (3), so once stored in a
        /// variable the three cannot be told apart.
        /// </summary>
        GroupHeader = Severity,
        GroupHeaderPlaceHolder = Severity,
        /// <summary>
        /// NoUpdatesAvailable, NoUpdatesFound and NothingPossible all equal Empty (1), just as
        /// NotChecked and ViewMore join ExpandPossible on ExpandToCheck (2).
        /// </summary>
        NoUpdatesAvailable = Empty,
        NoUpdatesFound = Empty,
        /// <summary>
        /// None shares zero with Normal, which is also the value of a default-initialized field of
        /// this type.
        /// </summary>
        None = Normal,
        NotChecked = ExpandToCheck,
        NothingPossible = Empty,
        ViewMore = ExpandToCheck,
    }

    public enum RelaunchLocation
    {
        Preferences = 0,
        OptionsDialog = 1,
    }

    public enum StartupCheckType
    {
        None = 0,
        QueryPipeline = 1,
        LoadCache = 2,
        Automatic = 3,
        CheckForUpdates = 4,
        LoadCacheOfResumedSession = 5,
        Manual = 6,
        No = 7,
        PreflightOnly = 8,
        Yes = 9,
    }

    public enum UpdateNotificationType
    {
        Incompatibility = 0,
        SSP = 1,
        IEVersion = 2,
        /// <summary>
        /// FAT32 (3) and Fat32 (9) differ only in letter case but are separate numbers, so
        /// comparing one with the other is false.
        /// </summary>
        FAT32 = 3,
        Precondition = 4,
        InformationOnly = 5,
        DisabledRequirement = 6,
        PackageManager = 7,
        CannotBeSaved = 8,
        Fat32 = 9,
        Fat32Warning = 10,
        IERequired = 11,
        NotShownOnNInotifier = 12,
        Notification = 13,
        PreconditionNotice = 14,
        SspExpired = 15,
        SspNotFound = 16,
        SspUndetermined = 17,
        SystemMaintenanceCompleted = 18,
        Uninstallable = 19,
        UpdateInclusion = 20,
    }

    public enum UpdateServiceRunMode
    {
        Undetermined = 0,
        Normal = 1,
        CheckForUpdates = 2,
        /// <summary>
        /// Toast (3) and ToastMode (11) are distinct values, not aliases.
        /// </summary>
        Toast = 3,
        NewInstall = 4,
        NewInstallAsk = 5,
        StartupTask = 6,
        GuiCheckForAll = 7,
        InstallAsk = 8,
        RunStartupTasks = 9,
        ScheduledCheckForUpdates = 10,
        ToastMode = 11,
        Unknown = 12,
    }

    [Serializable]
    public enum UpdateSoftwareType
    {
        /// <summary>
        /// ADE (0) and Ade (13) are separate values despite matching letters.
        /// </summary>
        ADE = 0,
        Application = 1,
        Module = 2,
        Toolkit = 3,
        Driver = 4,
        RunTime = 5,
        Utility = 6,
        API = 7,
        Firmware = 8,
        Hardware = 9,
        Reference = 10,
        Other = 11,
        Undefined = 12,
        Ade = 13,
        Suite = 14,
    }

    /// <summary>
    /// UpdateState mixes a phase bit with sub-state bits: 0x1000 goes with the download names,
    /// 0x2000 with the install names, 0x100 is Paused and 0x200 is Error. For example,
    /// ErrorDownloading 0x1200 is Downloading 0x1000 plus Error 0x200, and DownloadPending 0x1001
    /// is Downloading plus Pending 0x1.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1714:FlagsEnumsShouldHavePluralNames", Justification = "Changing the enumeration name to plural would not make sense in this case.")]
    [SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue", Justification = "This warning is requiring addition of a 'None' value. The name 'Unselected' is more appropriate in this case.")]
    [SuppressMessage("Microsoft.Usage", "CA2217:DoNotMarkEnumsWithFlags", Justification = "This enumeration has a combination of enumerable values and flags")]
    [Flags]
    public enum UpdateState
    {
        /// <summary>
        /// Unselected is zero, so HasFlag(Unselected) is true for every value, and checking for it
        /// needs equality.
        /// </summary>
        Unselected = 0,
        Pending = 1,
        Paused = 0x100,
        Error = 0x200,
        Downloading = 0x1000,
        DownloadPending = 0x1001,
        DownloadInProgress = 0x1002,
        DownloadResuming = 0x1003,
        DownloadComplete = 0x1004,
        /// <summary>
        /// Verifying 0x1005 contains all the bits of DownloadComplete 0x1004 and of DownloadPending
        /// 0x1001, so HasFlag cannot separate these sub-states; exact sub-states need ==.
        /// </summary>
        Verifying = 0x1005,
        VerificationComplete = 0x1006,
        Extracting = 0x1007,
        ExtractionComplete = 0x1009,
        ErrorDownloading = 0x1200,
        Installing = 0x2000,
        InstallationPending = 0x2001,
        InstallationCanceled = 0x2007,
        InstallationComplete = 0x2009,
        ErrorInstalling = 0x2200,
        Done = 0x4000,
        /// <summary>
        /// Downloaded, Installed and Validated are second names for DownloadComplete,
        /// InstallationComplete and VerificationComplete and equal them.
        /// </summary>
        Downloaded = DownloadComplete,
        /// <summary>
        /// Each member from Done 0x4000 up to UnknownInstall 0x800000 is a single bit that overlaps
        /// none of the phase or sub-state bits.
        /// </summary>
        FailedLicensing = 0x8000,
        InstallationPendingVerification = 0x10000,
        Installed = InstallationComplete,
        Undefined = 0x20000,
        Unknown = 0x40000,
        Validated = VerificationComplete,
        CancelledForInstall = 0x80000,
        ReadyForLocal = 0x100000,
        ReadyForStagingDownload = 0x200000,
        RunningInstaller = 0x400000,
        UnknownInstall = 0x800000,
    }

    /// <summary>
    /// Every member but None is its own single bit, from 1 up to 0x40000, so warnings combine
    /// freely; for example, SspExpired | Fat32 is 2 | 8 = 10.
    /// </summary>
    [Flags]
    public enum UpdateWarnings
    {
        None = 0,
        SspNotFound = 1,
        SspExpired = 2,
        IEVersion = 4,
        Fat32 = 8,
        InformationOnly = 16,
        DisablingPrecondition = 32,
        UnavailableRequirement = 64,
        SspUndetermined = 128,
        NewNiPkgRequired = 256,
        NiPkgSingleton = 512,
        ErrorSimulatingInstall = 1024,
        CannotBeSaved = 2048,
        FAT32FilesystemDetected = 0x1000,
        IERequired = 0x2000,
        IncludesDisabledRequirement = 0x4000,
        LabVIEWMaintenanceCompleted = 0x8000,
        RepositoryMaintenanceCompleted = 0x10000,
        SspMatchingFailed = 0x20000,
        SystemMaintenanceCompleted = 0x40000,
    }
}
