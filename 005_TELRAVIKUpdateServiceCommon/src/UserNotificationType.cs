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
      DownloadedFileNotFound = 17,
      MetaSuiteBuilderNotFound = 18,
      MetaSuiteNotFound = 19,
      NIPackageUpdateRequired = 20,
      None = 21,
      OutOfDiskSpace = 22,
      PartialSuccess = 23,
      SelfUpdateAvailable = 24,
      UpdateServiceSelfUpdateAvailable = 25,
      UpdateServiceSelfUpdateRequired = 26,
   }
}
