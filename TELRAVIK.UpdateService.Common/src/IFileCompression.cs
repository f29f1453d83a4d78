using System;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// This interface abstracts the file compression utility implementation. 
    /// The intent is to be able to provide alternate file compression utilies that are not 7-Zip based in the future.
    /// </summary>
    public interface IFileCompression
    {
        /// <summary>
        /// Starts a file uncompress operation
        /// </summary>
        /// <exception cref="Exception">When an error occurs due to a missing file, or perhaps the executable needed to perform the uncompress is missing.</exception>
        void Uncompress(String file, String directory);

        /// <summary>
        /// Cancels an ongoing uncompress operation
        /// </summary>
        void Cancel();

        /// <summary>
        /// Returns if the uncompress operation has been canceled
        /// </summary>
        /// <value>
        /// true if canceled
        /// false if not canceled
        /// </value>
        bool Canceled { get; }

        /// <summary>
        /// Returns the percentage of the uncompress operation that has been done. 
        /// </summary>
        /// <remarks>
        /// Since the expansion progress rises rather slowly at the beginning it may make sense to make use of an easing function to advance faster at the beginning and then slow down later so that progress appears to be better.
        /// </remarks>
        int PercentDone { get; }
    }
}
