namespace TELRAVIK.UpdateService.UpdateEngine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using TELRAVIK.UpdateService.Common;

    /// <summary>
    /// Provides SerialNumber component.
    /// Encapsulates SN engine based.
    /// </summary>
    public class SerialNumberManager : ISerialNumberManager
    {
        #region Constants
        #endregion

        #region Data

        /// <summary>
        /// List of serial numbers.
        /// </summary>
        private Dictionary<string, SerialNumber> serialNumberList;

        /// <summary>
        /// Status of the serial number update.
        /// </summary>
        private SerialNumberUpdateStatus updateStatus;

        /// <summary>
        /// Context (version, locale).
        /// </summary>
        private IContext context;

        /// <summary>
        /// Report interface.
        /// </summary>
        private IReport report;

        /// <summary>
        /// Serial Number API.
        /// </summary>
        private ISerialNumberApi serialNumberApi;

        /// <summary>
        /// The timeout used when updating the serial number cache from the web.
        /// </summary>
        private uint updateFromWebTimeout;

        /// <summary>
        /// Time in milliseconds to pass to the WsSnQueryCheck function when updating the cache from the web.
        /// </summary>
        private int updateFromWebWait = 500;
        #endregion

        /// <summary>
        /// Initializes a new instance of the SerialNumberManager class.
        /// </summary>
        /// <param name="serialNumberApi">Serial Number API object.</param>
        /// <param name="context">Provides context (Update Service version and locale).</param>
        public SerialNumberManager(ISerialNumberApi serialNumberApi, IContext context)
        {
            // serialNumberApi is not validated. A null value fails at the Open call below.
            RefUtils.Validate(context, "context");
            this.context = context;
            this.serialNumberApi = serialNumberApi;
            this.report = context.Report;

            this.Initialize();

            this.Open();
        }

        #region ISerialNumberManager Members

        /// <summary>
        /// Returns a collection of SerialNumbers.
        /// </summary>
        public Dictionary<string, SerialNumber> SerialNumbers
        {
            get
            {
                return this.serialNumberList;
            }
        }
        #endregion

        /// <summary>
        /// Initialize internal settings.
        /// </summary>
        private void Initialize()
        {
            this.serialNumberList = new Dictionary<string, SerialNumber>();
        }

        #region ISerialNumberManager Members

        /// <summary>
        /// Open Serial Number manager.
        /// </summary>
        /// <returns>True if success, false otherwise.</returns>
        public bool Open()
        {
            return this.serialNumberApi.Open();
        }
        #endregion

        /// <summary>
        /// Loads serial list from SN web engine.
        /// </summary>
        private void LoadSerialNumberList()
        {
            this.serialNumberList.Clear();
            // The count is read once, before the loop starts. Serials added natively during
            // loading are not picked up.
            for (int i = 0, numSerialNumbers = this.serialNumberApi.SerialNumberCount; i < numSerialNumbers; i++)
            {
                string sn = this.serialNumberApi.GetSerialNumber(i);
                // If a serial appears twice, only one dictionary entry is kept. The load below
                // still runs again and overwrites that entry.
                if (!this.serialNumberList.ContainsKey(sn))
                {
                    this.serialNumberList.Add(sn, new SerialNumber(sn, string.Empty));
                }

                this.LoadSerialNumberFromAPI(sn);
            }
        }

        /// <summary>
        /// Retrieves serial number status from API.
        /// </summary>
        /// <param name="serialNumber">Serial number.</param>
        private void LoadSerialNumberFromAPI(string serialNumber)
        {
            // The entry is replaced, not updated. Products added earlier through
            // SetProductsForSerial are dropped on reload.
            this.serialNumberList[serialNumber] = new SerialNumber(serialNumber, this.serialNumberApi.GetSerialNumberProduct(serialNumber))
            {
                Registered = this.serialNumberApi.GetSerialNumberRegistrationStatus(serialNumber),
                Ssp = this.serialNumberApi.GetSerialNumberSspStatus(serialNumber),
                SspExpires = this.serialNumberApi.GetSerialNumberSspExpires(serialNumber)
            };
            for (int i = 0, numProducts = this.serialNumberApi.GetSerialNumberEntitledProductsCount(serialNumber); i < numProducts; i++)
            {
                try
                {
                    string productName = this.serialNumberApi.GetSerialNumberEntitledProductName(serialNumber, i);
                    AstVersion version = VersionUtils.ConvertToVersion(this.serialNumberApi.GetSerialNumberEntitledProductVersion(serialNumber, i));

                    // if the version is of format "a.b" build would be -1 and the UpdateInfoLicensedProduct2 
                    // internally treats build as 0, the code that called us assumes that the build is zero
                    // so we override it to be consistent
                    if (version.Build == -1)
                    {
                        // A version such as "2.1" is parsed with Build -1. Normalising it to 2.1.0
                        // makes it compare equal to the licensed-product version, which treats a
                        // missing build as 0.
                        version = new AstVersion(version.Major, version.Minor, 0);
                    }

                    UpdateInfoLicensedProduct product = new UpdateInfoLicensedProduct(productName, version);
                    this.serialNumberList[serialNumber].AddProduct(product);
                }
                catch (Exception e)
                {
                    this.report.LogError(ErrorCode.SerialNumberLoadFromApi, "SerialNumberManager:LoadSerialNumberFromAPI", true, e, "Error parsing entitled product");
                    // The error is logged, then rethrown. One bad product aborts the whole list
                    // load, leaving the dictionary partly filled.
                    throw;
                }
            }
        }

        /// <summary>
        /// Updates serial number cache from the web and loads the serial number list from the API.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We want to stop execution on all exception types")]
        private void UpdateFromWebAndLoadList()
        {
            try
            {
                // Initiate the cache update
                this.serialNumberApi.UpdateCache(this.updateFromWebTimeout);

                // Wait for the update to finish
                this.updateStatus = SerialNumberUpdateStatus.IN_PROGRESS;

                bool isFinished;
                // This blocks the calling thread until the native code reports finished.
                // UpdateCacheFinished throws on error codes, which ends the loop through the catch
                // below.
                while (!(isFinished = this.serialNumberApi.UpdateCacheFinished()))
                {
                    UIUtils.ThreadSleep(this.updateFromWebWait);
                }

                // Because the loop exits only when isFinished is true, the CANCELED branch below
                // is never reached.
                if (isFinished)
                {
                    this.LoadSerialNumberList();
                    this.updateStatus = SerialNumberUpdateStatus.SUCCEEDED;
                }
                else
                {
                    this.updateStatus = SerialNumberUpdateStatus.CANCELED;
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from loading the list, marks the update FAILED.
                // GetSspStatusForUpdate then answers IN_PROGRESS.
                this.updateStatus = SerialNumberUpdateStatus.FAILED;
                this.report.LogError(ErrorCode.SerialNumberUpdateFromWebError, "SerialNumberManager:UpdateFromWeb", true, e, "Error updating the serial number cache");
            }
        }

        #region ISerialNumberManager Members

        /// <summary>
        /// Can start serial number check, from cache or from web based on isRefresh parameter.
        /// </summary>
        /// <param name="updateFromWeb">True for update from web, false for cache.</param>
        public void StartSerialNumberUpdate(bool updateFromWeb)
        {
            if (updateFromWeb)
            {
                this.UpdateFromWebAndLoadList();
            }
            else
            {
                // Loading from the cache does not change updateStatus. A cache-only load never
                // reaches SUCCEEDED.
                this.LoadSerialNumberList();
            }
        }

        /// <summary>
        /// Returns true if IsSerialNumberCheckInProcess() thread was spawned and is still running.
        /// </summary>
        /// <returns>True or false.</returns>
        public bool IsSerialNumberCheckInProgress()
        {
            return this.updateStatus == SerialNumberUpdateStatus.IN_PROGRESS;
        }

        /// <summary>
        /// Update Serial number check current status.
        /// </summary>
        /// <returns>Update Status result.</returns>
        public SerialNumberUpdateStatus UpdateStatus()
        {
            return this.updateStatus;
        }

        /// <summary>
        /// Get the best serial number to use for the specified update.
        /// </summary>
        /// <param name="update">Update in question.</param>
        /// <returns>Serial number.</returns>
        public SerialNumber GetBestSerialNumberForUpdate(Update update)
        {
            RefUtils.Validate(update, "update");

            // BS 1242916 If there is a valid and an invalid SSP available
            // for the target product, the invalid one has a higher expiration date
            // the Update Service would favor it if it would take the expiration date
            // only into account when deciding the best serial number for the product
            //
            // So we need to use as well to fix the above case
            SerialNumber retval = new SerialNumber(string.Empty, string.Empty)
            {
                Ssp = SerialNumberSspStatus.INVALID,
                SspExpires = DateTime.MinValue
            };

            // The best serial is picked among those that match. Starting from an INVALID
            // placeholder means no match gives an empty serial with INVALID status.
            IEnumerable<SerialNumber> serialsWithMatchingUpdate = this.serialNumberList.Values.Where(s => update.Matches(s));
            foreach (SerialNumber s in serialsWithMatchingUpdate)
            {
                // A later expiry wins, and so does the first VALID serial over a non-VALID one. A
                // VALID serial can still be replaced by an invalid serial with a later expiry.
                if (s.SspExpires > retval.SspExpires ||
                    ((retval.Ssp != SerialNumberSspStatus.VALID) && (s.Ssp == SerialNumberSspStatus.VALID)))
                {
                    retval = s;
                }
            }

            return retval;
        }

        /// <summary>
        /// Checks if the user is entitled to the specified product (regardless of the product version).
        /// </summary>
        /// <param name="update">Update (product) for which to check.</param>
        /// <returns>True if the user is entitled, false otherwise.</returns>
        public bool IsUserEntitledToProduct(Update update)
        {
            RefUtils.Validate(update, "update");

            foreach (SerialNumber sn in this.serialNumberList.Values)
            {
                if (update.Matches(sn))
                {
                    // Only the first matching serial is checked, and dictionary order decides
                    // which one that is.
                    return sn.Ssp == SerialNumberSspStatus.VALID;
                }
            }

            return false;
        }

        #region Software Activation

        /// <summary>
        /// Determines if the specified update can be downloaded or not.
        /// </summary>
        /// <param name="update">Update in question.</param>
        /// <returns>True if the user is allowed to download, false otherwise.</returns>
        public bool IsUserEntitledToUpdate(Update update)
        {
            // BS:433127 If update is null then your entitled because your not really trying to do anything
            if (update == null)
            {
                // No update counts as entitled.
                return true;
            }

            // BS 1216878 the UpdateService behaves like there is no entitlement
            // because no serial number is installed
            // but if notify only is set, this shouldn't apply
            if (this.context.NoSsp)
            {
                // With NoSsp set, entitlement is never enforced.
                return true;
            }

            if (update.SspRequired)
            {
                SerialNumber serial = this.GetBestSerialNumberForUpdate(update);
                switch (serial.Ssp)
                {
                    case SerialNumberSspStatus.VALID:
                        return true;
                    case SerialNumberSspStatus.EXPIRED:
                        // An expired SSP still covers updates released before it expired. For
                        // example, GoLive on 1 March with an expiry on 1 June returns true.
                        return update.GoLive < serial.SspExpires;
                    case SerialNumberSspStatus.INVALID:
                    default:
                        return false;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Activate a list of serial numbers.
        /// Nothing will happen if you pass in a null list.
        /// This call may throw exceptions if called while a request
        /// is still in progress.
        /// </summary>
        /// <param name="activationPackages">Targets to activate.</param>
        /// <returns>Value indicating whether the operation succeeded.</returns>
        public WsMultipleActivationResult ActivateSerialNumbers(IEnumerable<ActivationPackage> activationPackages)
        {
            // An empty or null list skips the native calls and reports Success.
            if (activationPackages == null || !activationPackages.Any())
            {
                return WsMultipleActivationResult.Success;
            }

            foreach (ActivationPackage package in activationPackages)
            {
                this.serialNumberApi.AddFeatureForActivation(package.Product.Package, package.Product.Version, package.SerialNumber);
            }

            bool abortSignal = false;
            WsMultipleActivationResult activationResult = this.serialNumberApi.ActivateFeatures(false, false, ref abortSignal);
            // The list is cleared even after an error, so the next batch does not include features
            // from this one. An exception thrown by ActivateFeatures would skip this step.
            this.serialNumberApi.ClearFeaturesForActivation();

            return activationResult;
        }
        #endregion

        /// <summary>
        /// Sets the SSP information for the specified serial.
        /// </summary>
        /// <param name="serial">Serial number.</param>
        /// <param name="status">SSP status.</param>
        /// <param name="expiration">SSP expiration date.</param>
        public void SetSspStatusForSerial(string serial, SerialNumberSspStatus status, DateTime expiration)
        {
            // Throws KeyNotFoundException if the serial is not loaded.
            this.serialNumberList[serial].Ssp = status;
            this.serialNumberList[serial].SspExpires = expiration;
        }

        /// <summary>
        /// Sets the entitled products for the specified serial number.
        /// </summary>
        /// <param name="serial">Serial number.</param>
        /// <param name="products">List of products.</param>
        public void SetProductsForSerial(string serial, IEnumerable<UpdateInfoLicensedProduct> products)
        {
            // Products are added to the existing ones, not swapped in. A later list reload
            // discards them.
            this.serialNumberList[serial].AddProducts(products);
        }

        /// <summary>
        /// Gets the serial number's applicability for SSP.
        /// </summary>
        /// <param name="update">Update in question.</param>
        /// <returns>Serial number SSP status.</returns>
        /// <remarks>
        /// Kept for compatibility reasons. This function behaves the same way it did in previous versions of UpdateEngine.
        /// Valid SSPs only apply to SoftWare SSPs.
        /// </remarks>
        public SerialNumberSspStatus GetSspStatusForUpdate(Update update)
        {
            DateTime expirationDate;
            return this.GetSspStatusForUpdate(update, out expirationDate);
        }

        /// <summary>
        /// Gets the serial number's applicability for SSP.
        /// </summary>
        /// <param name="update">Update in question.</param>
        /// <param name="expirationDate">SSP expiration date as a DateTime object.</param>
        /// <returns>Serial number SSP status.</returns>
        public SerialNumberSspStatus GetSspStatusForUpdate(Update update, out DateTime expirationDate)
        {
            if (update == null || !update.SspRequired)
            {
                expirationDate = DateTime.MinValue;
                return SerialNumberSspStatus.SSP_NOT_REQUIRED;
            }

            // Any status other than SUCCEEDED, including FAILED, is reported as IN_PROGRESS.
            if (this.updateStatus != SerialNumberUpdateStatus.SUCCEEDED)
            {
                expirationDate = DateTime.MinValue;
                return SerialNumberSspStatus.IN_PROGRESS;
            }

            // Either entitlement makes the update VALID and hides the expiry date by returning
            // MinValue.
            if (this.IsUserEntitledToProduct(update) || this.IsUserEntitledToUpdate(update))
            {
                expirationDate = DateTime.MinValue;
                return SerialNumberSspStatus.VALID;
            }

            SerialNumber serial = this.GetBestSerialNumberForUpdate(update);
            expirationDate = serial.SspExpires;
            return serial.Ssp;
        }
        #endregion
    }
}
