using System;
using System.Diagnostics.CodeAnalysis;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Identifies who started an update check. The values are 0, 3 and 5 with gaps, so treat them
    /// as fixed codes rather than an index.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1027:MarkEnumsWithFlags",
        Justification = "This enumeration does not represent flags")]
    public enum UpdateCheckInvokerType : int
    {
        /// <summary>
        /// The check was started from the user interface.
        /// </summary>
        UI = 0,
        /// <summary>
        /// The check was started in the background.
        /// </summary>
        Background = 3,
        /// <summary>
        /// The check was started by the installer.
        /// </summary>
        Installer = 5,
        CommandLineForNewInstall = 6,
        CommandLineForUpdates = 7,
        ScheduledCheckForUpdates = Background,
        Standard = UI,
        UIInteractiveCheck = UI,
    }

    /// <summary>
    /// Pipeline status codes arranged as bit groups. Bit 30 (0x40000000) marks status, bit 29
    /// (0x20000000) marks a warning, and the sign bit (0x80000000) marks an error. 0x1000 is the
    /// Request group and 0x2000 the Download group, and the low bits give the detail code.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.SpacingRules",
         "SA1025:CodeMustNotContainMultipleWhitespaceInARow",
         Justification = "Spacing is for readability.")]
    public enum PipelineStatus : int
    {
        /// <summary>
        /// Zero with no class bit set means success.
        /// </summary>
        Success = 0,
        /// <summary>
        /// 0x40000000 is the status class bit.
        /// </summary>
        Status = 1073741824,
        /// <summary>
        /// 0x20000000 is the warning class bit.
        /// </summary>
        Warning = 536870912,
        /// <summary>
        /// 0x80000000 is int.MinValue, so every error code is negative and a "status &lt; 0" test
        /// detects errors.
        /// </summary>
        Error = -2147483648,

        /// <summary>
        /// 0x40001000 is the status bit combined with the Request group.
        /// </summary>
        Request = 1073745920,
        /// <summary>
        /// 0x40001001. SerialNumberReturnCode.RequestInactive uses the same number.
        /// </summary>
        Request_Inactive = 1073745921,
        /// <summary>
        /// 0x40001002. SerialNumberReturnCode.RequestActive uses the same number.
        /// </summary>
        Request_Active = 1073745922,
        /// <summary>
        /// 0x40001003, the request has finished and its result can be read.
        /// </summary>
        Request_Complete = 1073745923,

        /// <summary>
        /// 0x40002000 is the status bit combined with the Download group; the members below add
        /// detail codes 1 to 5.
        /// </summary>
        Download = 1073750016,
        /// <summary>
        /// 0x40002001. SerialNumberReturnCode.KeyNotFound has the same numeric value.
        /// </summary>
        Download_NotConnected = 1073750017,
        /// <summary>
        /// 0x40002002, the connection is being established.
        /// </summary>
        Download_Connecting = 1073750018,
        /// <summary>
        /// 0x40002003, a previous download is being resumed.
        /// </summary>
        Download_Resuming = 1073750019,
        /// <summary>
        /// 0x40002004, the download is in progress.
        /// </summary>
        Download_InProgress = 1073750020,
        /// <summary>
        /// 0x40002005, the download has finished.
        /// </summary>
        Download_Finished = 1073750021,

        /// <summary>
        /// 0x80002000 is the error bit combined with the Download group, used for HTTP failures.
        /// </summary>
        Error_Http = -2147475456,
        /// <summary>
        /// 0x80002007, detail code 7 within the HTTP error group.
        /// </summary>
        Error_Http_FileNotFound = -2147475449,

        /// <summary>WININET Error - There is insufficient space on the drive containing the pagefile.</summary>
        Error_Http_NotEnoughDiskSpace = -2147475440
    }

    /// <summary>
    /// Result of PipelinePing.
    /// </summary>
    public enum PipelinePingStatus
    {
        /// <summary>
        /// The pipeline server answered.
        /// </summary>
        PipelineUp,

        /// <summary>
        /// The pipeline server could not be reached.
        /// </summary>
        PipelineDown,

        /// <summary>
        /// The server answered but requires credentials before it will continue.
        /// </summary>
        AuthenticationRequired,
        LatentConnectionDetected = 3,
        PingFailed = PipelineDown,
        PingSuccess = PipelineUp,
    }

    /// <summary>
    /// Query Wrapper API. Abstracts the pinging of the Pipeline server and search result operations,
    /// as well as basic download support.
    /// </summary>
    public interface IPipelineBase: IDisposable
    {
        /// <summary>
        /// Raw code from the last pipeline call. It is unsigned, so the PipelineStatus error codes,
        /// which are negative ints, show up here as values at or above 0x80000000.
        /// </summary>
        uint LastReturnCode { get; }
        /// <summary>
        /// When set, this response text is used in place of a live server reply.
        /// </summary>
        String SimulatedResponse { get; set; }
    }
}
