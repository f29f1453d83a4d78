namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// This interface abstracts file validation. 
    /// The intent is to be able to provide hash based integrity checks on downloaded files for both MD5 and SHA1 at this time. 
    /// Later we may want to add additional hash algorithms.
    /// </summary>
    public interface IFileValidation
    {        
        /// <summary>
        /// Validation status in terms of whether a validation is currently in progress or not.
        /// </summary>
        /// <value>
        /// true if validation is in progress
        /// false if validation is not in progress
        /// </value>
        bool Validating { get; }

        /// <summary>
        /// Returns the hash for the file passed in. 
        /// </summary>
        /// <param name="file">
        /// A file name or full path for a local file.
        /// </param>
        /// <remarks>
        /// MD5 or SHA1 hashing functions to be made centrally available through a UtilityFunctions class.
        /// </remarks>
        string CalculateChecksum(string file);
        
        /// <summary>
        /// Validate based on calculating a check sum on the downloaded file.
        /// </summary>
        /// <param name="file">
        /// A file name or full path for a local file.
        /// </param>
        /// <param name="checksum">
        /// A check sum for the file.
        /// </param>        
        /// <returns>
        /// true if the check sum value matches, false in all other cases or when not performed.
        /// </returns>
        bool Validate(string file, string checksum);

        /// <summary>
        /// Cancels an ongoing validation operation
        /// </summary>
        void Cancel();

        /// <summary>
        /// Returns if the validation has been canceled
        /// </summary>
        /// <value>
        /// true if canceled
        /// false if not canceled
        /// </value>
        bool Canceled { get; }
        
        /// <summary>
        /// Returns the size of all the files the validator has to validate.
        /// </summary>
        /// <remarks>
        /// Convenient if the individual file size is not readily available for the download progress report.      
        /// </remarks>
        long TotalSize { get; }
        
        /// <summary>
        /// This returns the size of files that have been validated during the current validation operation.
        /// </summary>
        long ValidatedSize { get; }
    }
}
