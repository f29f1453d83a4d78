/*
 * Extends IPipelineBase with a server ping, a query built from groups, terms and text, and file
 * downloads. QuerySubmit takes a hit limit and a timeout, QueryCheck waits, and QueryResult
 * returns the result text. DownloadStart copies a URL to a target file, DownloadCheck fills a
 * DownloadInformation, and both queries and downloads can be cancelled.
 */
using System;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// The IWebPipeline interface, this interface implements pings and searches based on a set of search terms.
    /// </summary>
    public interface IWebPipeline : IPipelineBase
    {
        PipelinePingStatus PipelinePing(UpdateCheckInvokerType checkInvokerType);

        DateTime ServerDate { get; }

        void SetMainWindowHandle(IntPtr handle);

        void ResetPipeline();

        void QueryOpenGroup(WsContentQueryType type);

        void QueryCloseGroup();

        void QueryAddTerm(String tag, String value);

        void QueryAddText(String tag, String value, bool caseSensitive, WsCompareType compareType);

        /// <summary>
        /// maxHits and timeout are unsigned, so negative limits cannot be passed.
        /// </summary>
        bool QuerySubmit(uint maxHits, uint timeout);

        bool QueryCheck(uint wait);

        void QueryCancel();

        void QueryReset();

        string QueryResult();

        void DownloadStart(String url, String targetFile);

        void DownloadCheck(DownloadInformation info);

        void DownloadCancel();
    }
}
