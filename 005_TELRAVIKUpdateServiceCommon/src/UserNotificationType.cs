namespace TELRAVIK.UpdateService.Common
{
   /// <summary>
   /// Members have no explicit values, so inserting or reordering one shifts the underlying integer
   /// of every later member.
   /// </summary>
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
   }
}
