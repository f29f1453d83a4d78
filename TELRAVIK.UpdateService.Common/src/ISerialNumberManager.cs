using System.Collections.Generic;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Outcome of the most recent serial cache update. Checking means it is still running, so poll
    /// again before acting on the result.
    /// </summary>
    public enum SerialNumberUpdateStatus
    {
        /// <summary>
        /// The update completed.
        /// </summary>
        Success = 0,
        /// <summary>
        /// The update ran past its timeout.
        /// </summary>
        TimedOut = 1,
        /// <summary>
        /// The update failed.
        /// </summary>
        Failed = 2,
        /// <summary>
        /// The update is still running.
        /// </summary>
        Checking = 3,
        CANCELED = 4,
        FAILED = 5,
        IN_PROGRESS = 6,
        SUCCEEDED = 7,
    }

    /// <summary>
    /// High-level serial number handling on top of ISerialNumberApi. Call Open before reading
    /// SerialNumbers or starting an update.
    /// </summary>
    public interface ISerialNumberManager
    {
        /// <summary>
        /// Opens the serial number cache
        /// </summary>
        bool Open();

        /// <summary>
        /// Gets the list of SerialNumbers.
        /// </summary>
        Dictionary<string, SerialNumber> SerialNumbers { get; }

        /// <summary>
        /// Call to start a check for serial numbers updates
        /// </summary>
        /// <param name="updateFromWeb">flag, whether to check the web or just read from disk</param>
        void StartSerialNumberUpdate(bool updateFromWeb);

        /// <summary>
        /// Tells whether we're currently checking for serial numbers
        /// </summary>
        /// <returns>check in progress or not</returns>
        bool IsSerialNumberCheckInProgress();

        /// <summary>
        /// Gets the status of the SNUpdateCache command that is periodically called
        /// </summary>
        /// <remarks>
        /// Even if the method call fails to complete, the client needs to know that.
        /// </remarks>
        SerialNumberUpdateStatus UpdateStatus();

        /// <summary>
        /// Find the best serial number to use for the update.
        /// </summary>
        /// <param name="update">The update.</param>
        /// <returns>The best serial number for the update.</returns>
        SerialNumber GetBestSerialNumberForUpdate(Update update);

        /// <summary>
        /// Find out if there's a serial number that entitles the user to the product referenced by this update.
        /// </summary>
        /// <remarks>This function does not check if the serial number works with this update.</remarks>
        /// <param name="update">The update object.</param>
        /// <returns>
        ///   <c>true</c> if the product is licensed.
        ///   <c>false</c> otherwise.
        /// </returns>
        bool IsUserEntitledToProduct(Update update);

        /// <summary>
        /// Tells whether the user is entitled to an update we have not yet downloaded, or is missing both SSP
        /// and license but all other criteria for download are met.
        /// </summary>
        /// <param name="update">The update object.</param>
        /// <returns>
        ///   <c>true</c> if the product is licensed.
        ///   <c>false</c> otherwise.
        /// </returns>
        bool IsUserEntitledToUpdate(Update update);

        /// <summary>
        /// Attempt to activate the serial numbers.
        /// </summary>
        /// <param name="activationPackages">List of packages to activate.</param>
        /// <returns>
        /// Struct containing the activation information, including arrays for
        /// the serials, message results, and result codes for each activation.
        /// </returns>
        WsMultipleActivationResult ActivateSerialNumbers(IEnumerable<ActivationPackage> activationPackages);

        /// <summary>
        /// Sets the SSP status for a serial number
        /// </summary>
        /// <param name="serial">The serial.</param>
        /// <param name="status">The status.</param>
        /// <param name="expiration">The expiration.</param>
        void SetSspStatusForSerial(string serial, SerialNumberSspStatus status, System.DateTime expiration);

        /// <summary>
        /// Sets the products entitled for a serial number
        /// </summary>
        /// <param name="serial">The serial.</param>
        /// <param name="products">The products.</param>
        void SetProductsForSerial(string serial, IEnumerable<UpdateInfoLicensedProduct> products);

        /// <summary>
        /// Determines the serial number's SSP Status for an update.
        /// </summary>
        /// <param name="update">The update.</param>
        /// <returns>user's SSP status for this update</returns>
        SerialNumberSspStatus GetSspStatusForUpdate(Update update);

        /// <summary>
        /// Determines the SSP Status for the product in the update, and returns the SSP expiration date.
        /// </summary>
        /// <param name="update">The update (or product).</param>
        /// <param name="expirationDate">[out] The expiration date of the SSP for that product.</param>
        /// <returns>user's SSP status for this update</returns>
        SerialNumberSspStatus GetSspStatusForUpdate(Update update, out System.DateTime expirationDate);
    }
}
