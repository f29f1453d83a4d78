using System.Linq;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// One file that is downloaded, checked against DownloadChecksum, and optionally unpacked into
    /// UncompressLocation. The On* callbacks report its lifecycle. When resuming a saved session,
    /// OnDownloadBegin may be skipped and only OnDownloadVerified may be raised, so implementers
    /// should not rely on seeing every callback.
    /// </summary>
    public interface IDownloadable
    {
        /// <summary>Name to display in progress display for downloading</summary>
        string DownloadName { get; }

        /// <summary>Unique ID for the thing you're downloading.  Used for verifying the desired download completed.</summary>
        string Id { get; }

        /// <summary>URL used to find file to download</summary>
        string DownloadUrl { get; }

        /// <summary>Location on disk to cache file</summary>
        string DownloadLocation { get; }

        /// <summary>Expected file's checksum</summary>
        string DownloadChecksum { get; }

        /// <summary>Expected size.  If set to 0, it is not reported to the user.</summary>
        ulong DownloadSize { get; }

        /// <summary>Whether the file has been verified or not</summary>
        bool DownloadVerified { get; }

        /// <summary>Whether the file has been uncompressed or not</summary>
        bool DownloadUncompressed { get; }

        /// <summary>Location on disk to uncompress file</summary>
        string UncompressLocation { get; }

        /// <summary>Whether to allow replacing existing files during uncompress or not</summary>
        bool ReplaceUncompressLocation { get; }

        /// <summary>
        /// Performs file validation prior to install by using IFileValidation, if it exists.  This way, we don't have to
        /// wait until the end of the download phase to catch errors.  If we're resuming from a saved session, and this file
        /// has already failed validation, then we should try to resume downloading it (for another user).
        /// </summary>
        /// <param name="fileValidator">Whether the validate a file or not</param>
        /// <returns>If there is an error, false is returned.  Otherwise returns true.</returns>
        bool PreValidate(IFileValidation fileValidator);

        /// <summary>
        /// This will be called exactly once for each installer during StageInstall.
        /// </summary>
        void OnDownloadStageBegin();

        /// <summary>
        /// This will be called whenever a download is beginning.  Note, if we're resuming from a previous session, this file may
        /// already be downloaded and only OnDownloadVerified will be called.
        /// </summary>
        void OnDownloadBegin();

        /// <summary>
        /// This will be called whenever a file has been validated.  This might be because we downloaded it and verified it or because
        /// we are resuming from a previous download session and previously verified it.
        /// </summary>
        void OnDownloadVerified();

        /// <summary>
        /// This will be called whenever there is a fatal error while downloading the file.  Currently we will just delete the file.
        /// </summary>
        void OnDownloadError();

        /// <summary>
        /// This will be called whenever a user has canceled the download.  Most implementers should NOT need to retain the
        /// <code>Paused</code> or <code>Pending</code> status.
        /// </summary>
        void OnDownloadCancel();

        /// <summary>
        /// This will be called whenever a download is resumed.  This means we had previously been downloading the file and
        /// something happened that canceled the download, but instead of starting over from the beginning we are going to resume
        /// downloading where we left off.
        /// </summary>
        void OnDownloadResume();

        /// <summary>
        /// This will be called whenever a file finishes downloading.  No validation has happened at this point.
        /// </summary>
        void OnDownloadComplete();

        /// <summary>
        /// This will be called whenever Verification is starting for the file.
        /// </summary>
        void OnVerificationBegin();

        /// <summary>
        /// This will be called whenever the file is being extracted
        /// </summary>
        void OnExtractionBegin();

        /// <summary>
        /// This will be called whenever the file has been extracted
        /// </summary>
        void OnExtractionComplete();
    }
}
