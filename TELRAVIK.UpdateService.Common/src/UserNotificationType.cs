/*
 * Lists the kinds of notice that can be raised to the user, from self-update offers to network,
 * download, disk and install errors; the later names are aliases that reuse an earlier member's
 * value.
 */
namespace TELRAVIK.UpdateService.Common
{
   public enum UserNotificationType
   {
      SelfUpdateOptional,
      SelfUpdateRequired,
      NetworkError,
      DownloadDirectoryError,
      PathTooLongError,
      UncompressError,
      NotEnoughDiskSpace,
      ChecksumError,
      DownloadError,
      DownloadNotFoundError,
      MetaSuiteBuilderNotFoundError,
      MetaSuiteBuilderError,
      MetaSuiteNotFoundError,
      InstallError,
      CheckingForUpdatesPartialSuccess,
      NewNiPkgRequired,
      CannotAcquireInstallersMutex,
      DownloadedFileNotFound = DownloadNotFoundError,
      MetaSuiteBuilderNotFound = MetaSuiteBuilderNotFoundError,
      MetaSuiteNotFound = MetaSuiteNotFoundError,
      NIPackageUpdateRequired = NewNiPkgRequired,
      /// <summary>
      /// Pinned at 17, one past CannotAcquireInstallersMutex at 16, so a new member added after
      /// that one without its own value would also get 17.
      /// </summary>
      None = 17,
      OutOfDiskSpace = NotEnoughDiskSpace,
      PartialSuccess = CheckingForUpdatesPartialSuccess,
      SelfUpdateAvailable = SelfUpdateOptional,
      UpdateServiceSelfUpdateAvailable = SelfUpdateOptional,
      UpdateServiceSelfUpdateRequired = SelfUpdateRequired,
   }
}
