using System;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Return codes of the serial number cache. RequestInactive and RequestActive have the same
    /// values as the PipelineStatus Request codes, and KeyNotFound has the value of
    /// PipelineStatus.Download_NotConnected.
    /// </summary>
    public enum SerialNumberReturnCode
    {
        /// <summary>
        /// The call succeeded.
        /// </summary>
        Success = 0,
        /// <summary>
        /// 0x40001001, the request is inactive.
        /// </summary>
        RequestInactive = 1073745921,
        /// <summary>
        /// 0x40001002, the request is active.
        /// </summary>
        RequestActive = 1073745922,
        /// <summary>
        /// 0x40002001, no entry exists for the key.
        /// </summary>
        KeyNotFound = 1073750017,
        AllCacheValid = KeyNotFound,
        ErrorInProgress = 1073750018,
    }

    /// <summary>
    /// Software Service Program (SSP) state of a serial. Zero is Undetermined, so an unset value
    /// does not read as Active.
    /// </summary>
    public enum SerialNumberSspStatus
    {
        /// <summary>
        /// The state could not be determined.
        /// </summary>
        Undetermined = 0,
        /// <summary>
        /// The SSP is active.
        /// </summary>
        Active = 1,
        /// <summary>
        /// The SSP is not active.
        /// </summary>
        NotActive = 2,
        /// <summary>
        /// The SSP has expired.
        /// </summary>
        Expired = 3,
        /// <summary>
        /// No SSP is needed.
        /// </summary>
        NotRequired = 4,
        // The names the engine (006) and the presenters (003, 004) use for the same states.
        VALID = Active,
        INVALID = NotActive,
        EXPIRED = Expired,
        IN_PROGRESS = Undetermined,
        Unknown = Undetermined,
        SSP_NOT_REQUIRED = NotRequired,
        NotFound = NotActive,
        ReachableSasEligible = Active,
        NotReachableReserveLocked = NotRequired,
    }

    /// <summary>
    /// Abstracts the serial number cache API interface
    /// </summary>
    public interface ISerialNumberApi : IDisposable
    {
        /// <summary>
        /// Gets the count of the serials in the serial number info structure
        /// </summary>
        int SerialNumberCount { get; }

        /// <summary>
        /// Opens the cache; creates it if it doesn't exist
        /// </summary>
        /// <returns>whether open was successful</returns>
        bool Open();

        /// <summary>
        /// Gets the xth serial information struct in the cache
        /// </summary>
        /// <param name="index">Index of the serial number info structure</param>
        /// <returns>The serial number at the index requested</returns>
        string GetSerialNumber(int index);

        /// <summary>
        /// Gets the name of the main product for a serial
        /// </summary>
        /// <param name="serialNumber">serial number</param>
        /// <returns>the product name</returns>
        string GetSerialNumberProduct(string serialNumber);

        /// <summary>
        /// Gets the status of the SSP for the Serial
        /// </summary>
        /// <param name="serialNumber">serial number</param>
        /// <returns>SSP Active status, not found for undetermined or not found</returns>
        SerialNumberSspStatus GetSerialNumberSspStatus(string serialNumber);

        /// <summary>
        /// Gets a serial expiration date
        /// </summary>
        /// <param name="serialNumber">serial number</param>
        /// <returns>DateTime, today if current/expired, or actual expiration date in the future</returns>
        DateTime GetSerialNumberSspExpires(string serialNumber);

        /// <summary>
        /// Gets a serial's registration status
        /// </summary>
        /// <param name="serialNumber">serial number</param>
        /// <returns>true if the serial is registered</returns>
        bool GetSerialNumberRegistrationStatus(string serialNumber);

        /// <summary>
        /// Gets a serial's hardware status
        /// </summary>
        /// <param name="serialNumber">serial number</param>
        /// <returns>true if the serial is associated with a hardware product</returns>
        bool GetSerialNumberIsHardware(string serialNumber);

        /// <summary>
        /// Gets the count of the products a serial controls
        /// </summary>
        /// <param name="serialNumber">Serial number to get related products.</param>
        /// <returns>Number of products the serial controls, never zero. When a serial gives access to 1 or
        /// more hardware product, all other associated software products are shown. Therefore the minimum return value is 1.</returns>
        int GetSerialNumberEntitledProductsCount(string serialNumber);

        /// <summary>
        /// Gets the name of the xth product the serial controls
        /// </summary>
        /// <param name="serialNumber">Serial number to get a related product name.</param>
        /// <param name="productIndex">Index of the product controlled by the serial, 0-(SNEntitledProductsCount - 1)</param>
        /// <returns>Product name</returns>
        string GetSerialNumberEntitledProductName(string serialNumber, int productIndex);

        /// <summary>
        /// Gets the version of the xth product the serial controls
        /// </summary>
        /// <param name="serialNumber">Serial number to get a related product version.</param>
        /// <param name="productIndex">Index of the product controlled by the serial, 0-(SNEntitledProductsCount - 1)</param>
        /// <returns>Product version</returns>
        string GetSerialNumberEntitledProductVersion(string serialNumber, int productIndex);

        /// <summary>
        /// Adds new information to the serial cache
        /// </summary>
        /// <param name="serialNumber">Serial</param>
        /// <param name="productName">Main product name</param>
        /// <param name="isHardware">Product is hardware?</param>
        bool SetSerialNumber(string serialNumber, string productName, bool isHardware);

        /// <summary>
        /// Tells the serial number cache to start loading information
        /// </summary>
        /// <param name="timeout">maximum time in seconds to run the requests, zero means no timeout</param>
        /// <returns>Success or failure to update</returns>
        bool UpdateCache(uint timeout);

        /// <summary>
        /// Checks to see if the SNUpdateCache call has finished
        /// </summary>
        /// <returns>If the SNUpdateCache is finished yet</returns>
        bool UpdateCacheFinished();

        /// <summary>
        /// Kills the timeout thread and the looped request thread
        /// </summary>
        void CancelUpdateCache();

        /// <summary>
        /// Adds a feature ready to activate with the newly-set serial number(s)
        /// </summary>
        /// <param name="packageName">Package that the serial unlocked and that we need to activate.</param>
        /// <param name="version">Version number for the package.</param>
        /// <param name="serialNumber">Serial number to activate.</param>
        void AddFeatureForActivation(string packageName, AstVersion version, string serialNumber);

        /// <summary>
        /// Activates the added (incompatible) products.
        /// </summary>
        /// <param name="registerUserInformation">Whether or not to register the name, company, email, etc. of the user in the activation request.</param>
        /// <param name="sendEmailConfirmation">Whether or not to send an email confirmation of activation.</param>
        /// <param name="abortSignal">Signal to abort the activations and stop the process if the value is true.</param>
        /// <returns>A multiple activation result object containing activation status for each feature and whether a reboot is required or not.</returns>
        WsMultipleActivationResult ActivateFeatures(bool registerUserInformation, bool sendEmailConfirmation, ref bool abortSignal);

        /// <summary>
        /// Gets the activation result of a single indexed (and already executed) activation.
        /// </summary>
        /// <param name="featureIndex">Index of the activation.</param>
        /// <returns>A result object containing activation status information.</returns>
        WsSingleActivationResult GetFeatureActivationResult(ulong featureIndex);

        /// <summary>
        /// Tells the API to clear all feature activations previously added through calls to AddFeatureForActivation()
        /// </summary>
        void ClearFeaturesForActivation();
    }
}
