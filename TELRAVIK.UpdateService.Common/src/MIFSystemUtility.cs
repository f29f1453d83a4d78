/*
 * Loads a native library when constructed, binds its exported functions to delegates, and turns
 * the data it reports into managed Product and Distribution sequences. The constructor must finish
 * before the enumeration methods are used. It loads the library, resolves every export, opens the
 * library and checks that it answers in Unicode, and it throws UpdateServiceException with
 * ErrorType.MifSystemUtilityLoadError at the first failure. Both enumeration methods index the
 * library by position, from zero up to a count it reports, and read each string through a returned
 * pointer. Disposal closes the library session and then releases the library handle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using TELRAVIK.UpdateService.Common.Win32;

namespace TELRAVIK.UpdateService.Common
{
    [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "MIF", Justification = "Prefer to keep MIF as all-caps.")]
    public class MIFSystemUtility : AstDisposable
    {
        private const string MIFSystemDllName = "MIFSystemUtility.dll";

        /// <summary>
        /// This handle is owned by this instance. It is checked in the constructor and released in
        /// DisposeMembers after Close has run.
        /// </summary>
        private SafeLibraryHandle libraryHandle;

        /// <summary>
        /// Each delegate field below is bound once in the constructor and points into the loaded
        /// library, so none may be called after the handle is disposed.
        /// </summary>
        private MIFSystemUtility_Open Open;

        private MIFSystemUtility_Close Close;

        private MIFSystemUtility_IsUnicode IsUnicode;

        private NISysInfo_GetNumProducts GetNumProducts;

        private NISysInfo_Product_GetNIUpdateProductCode GetNIUpdateProductCode;

        private NISysInfo_Product_GetNIUpdateProductVersion GetNIUpdateProductVersion;

        private NISysInfo_Product_GetNISxS GetNISxS;

        private NISysInfo_Product_GetNISxSMinUPV GetNISxSMinUPV;

        private NISysInfo_GetNumDistributions GetNumDistributions;

        private NISysInfo_Dist_GetDistGuid GetDistGuid;

        private NISysInfo_Dist_GetDistVersion GetDistVersion;

        private NISysInfo_Dist_GetDistLang GetDistLang;

        public MIFSystemUtility()
        {
            // The bare file name leaves the location to the standard Windows library search order.
            // A failed load gives an invalid handle instead of an exception, so the check below
            // raises one that wraps the Win32 error code.
            this.libraryHandle = NativeMethods.LoadLibrary(MIFSystemDllName);
            if (this.libraryHandle.IsInvalid)
            {
                throw new UpdateServiceException(
                    new Win32Exception(Marshal.GetLastWin32Error()), ErrorType.MifSystemUtilityLoadError, "Error loading the MIFSystemUtility library");
            }

            // A missing export throws from GetDelegateForFunction, so construction stops at the
            // first export that cannot be bound.
            this.Open = this.GetDelegateForFunction<MIFSystemUtility_Open>("MIFSystemUtility_Open");
            this.Close = this.GetDelegateForFunction<MIFSystemUtility_Close>("MIFSystemUtility_Close");
            this.IsUnicode = this.GetDelegateForFunction<MIFSystemUtility_IsUnicode>("MIFSystemUtility_IsUnicode");

            this.GetNumProducts =
                this.GetDelegateForFunction<NISysInfo_GetNumProducts>("NISysInfo_GetNumProducts");
            this.GetNIUpdateProductCode =
                this.GetDelegateForFunction<NISysInfo_Product_GetNIUpdateProductCode>("NISysInfo_Product_GetNIUpdateProductCode");
            this.GetNIUpdateProductVersion =
                this.GetDelegateForFunction<NISysInfo_Product_GetNIUpdateProductVersion>("NISysInfo_Product_GetNIUpdateProductVersion");
            this.GetNISxS = this.GetDelegateForFunction<NISysInfo_Product_GetNISxS>("NISysInfo_Product_GetNISxS");
            this.GetNISxSMinUPV =
                this.GetDelegateForFunction<NISysInfo_Product_GetNISxSMinUPV>("NISysInfo_Product_GetNISxSMinUPV");

            this.GetNumDistributions =
                this.GetDelegateForFunction<NISysInfo_GetNumDistributions>("NISysInfo_GetNumDistributions");
            this.GetDistGuid = this.GetDelegateForFunction<NISysInfo_Dist_GetDistGuid>("NISysInfo_Dist_GetDistGuid");
            this.GetDistVersion =
                this.GetDelegateForFunction<NISysInfo_Dist_GetDistVersion>("NISysInfo_Dist_GetDistVersion");
            this.GetDistLang = this.GetDelegateForFunction<NISysInfo_Dist_GetDistLang>("NISysInfo_Dist_GetDistLang");

            // Open runs only after all exports are bound. Any nonzero result counts as failure,
            // and the returned value is quoted in the exception message.
            int openResult = this.Open(-1);
            if (openResult != 0)
            {
                throw new UpdateServiceException(
                    ErrorType.MifSystemUtilityLoadError,
                    FormattableString.Invariant($"MIFSystemUtility_Open returned '{openResult}'"));
            }

            // All strings are later read as UTF-16 with Marshal.PtrToStringUni, so any answer
            // other than exactly 1 is rejected.
            int isUnicodeResult = this.IsUnicode();
            if (isUnicodeResult != 1)
            {
                throw new UpdateServiceException(
                    ErrorType.MifSystemUtilityLoadError, "MIFSystemUtility identified itself as non-Unicode");
            }
        }

        private delegate void MIFSystemUtility_Close();

        private delegate int MIFSystemUtility_IsUnicode();

        private delegate int MIFSystemUtility_Open(int isUnicode);

        private delegate IntPtr NISysInfo_Dist_GetDistGuid(int distIndex);

        private delegate IntPtr NISysInfo_Dist_GetDistLang(int distIndex);

        private delegate IntPtr NISysInfo_Dist_GetDistVersion(int distIndex);

        private delegate int NISysInfo_GetNumDistributions();

        private delegate int NISysInfo_GetNumProducts();

        private delegate IntPtr NISysInfo_Product_GetNISxS(int productIndex);

        private delegate IntPtr NISysInfo_Product_GetNISxSMinUPV(int productIndex);

        private delegate IntPtr NISysInfo_Product_GetNIUpdateProductCode(int productIndex);

        private delegate IntPtr NISysInfo_Product_GetNIUpdateProductVersion(int productIndex);

        /// <summary>
        /// Close must run before the handle is disposed because the Close delegate points into the
        /// library. An invalid handle skips both calls.
        /// </summary>
        protected override void DisposeMembers()
        {
            if (!this.libraryHandle.IsInvalid)
            {
                this.Close();
                this.libraryHandle.Dispose();
            }

            base.DisposeMembers();
        }

        /// <summary>
        /// The method is lazy: the native calls run only while the sequence is enumerated, so the
        /// instance must not be disposed before enumeration ends. The count is read once, at the
        /// start of each enumeration.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1024:UsePropertiesWhereAppropriate",
            Justification = "Method performs a conversion from unmanaged data")]
        public IEnumerable<Product> GetInstalledProducts()
        {
            var productCount = this.GetNumProducts();
            for (var i = 0; i < productCount; i++)
            {
                // Marshal.PtrToStringUni returns null for a zero pointer, so a missing field
                // arrives as null and is caught by the IsNullOrEmpty checks below.
                var productCodeString = Marshal.PtrToStringUni(this.GetNIUpdateProductCode((int)i));
                var productVersionString = Marshal.PtrToStringUni(this.GetNIUpdateProductVersion((int)i));
                var productSxSString = Marshal.PtrToStringUni(this.GetNISxS((int)i));
                var productMinUPVString = Marshal.PtrToStringUni(this.GetNISxSMinUPV((int)i));

                // An index that lacks a product code or a version yields nothing. The side-by-side
                // flag and the minimum version are optional.
                if (!string.IsNullOrEmpty(productCodeString) && !string.IsNullOrEmpty(productVersionString))
                {
                    var productCode = new AstGuid(productCodeString);
                    var productVersion = new AstVersion(productVersionString);
                    // Only the exact string "1" gives true. The strings "0" and "true", as well as
                    // null and empty, all give false.
                    var productSxS = productSxSString == "1";
                    // A null or empty value becomes AstVersion.MinValue. Any other value goes to
                    // the AstVersion constructor, which may throw during enumeration.
                    var productMinUPV = string.IsNullOrEmpty(productMinUPVString)
                                            ? AstVersion.MinValue
                                            : new AstVersion(productMinUPVString);
                    yield return new Product(productCode, productVersion, productSxS, productMinUPV);
                }
            }
        }

        /// <summary>
        /// This follows the same lazy, indexed pattern as GetInstalledProducts, but the strings are
        /// handed to Distribution unparsed.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1024:UsePropertiesWhereAppropriate",
            Justification = "Method performs a conversion from unmanaged data")]
        public IEnumerable<Distribution> GetInstalledDistributions()
        {
            var distributionCount = this.GetNumDistributions();
            for (var i = 0; i < distributionCount; i++)
            {
                var distributionGuidString = Marshal.PtrToStringUni(this.GetDistGuid((int)i));
                var distributionVersionString = Marshal.PtrToStringUni(this.GetDistVersion((int)i));
                // The language is not checked, so it may be null or empty when passed on.
                var distributionLanguage = Marshal.PtrToStringUni(this.GetDistLang((int)i));

                if (!string.IsNullOrEmpty(distributionGuidString) && !string.IsNullOrEmpty(distributionVersionString))
                {
                    yield return new Distribution(
                        distributionGuidString, distributionVersionString, distributionLanguage);
                }
            }
        }

        /// <summary>
        /// This looks up an export by name and throws instead of returning null, so every delegate
        /// field is non-null once construction completes.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Interoperability",
            "CA1404:CallGetLastErrorImmediatelyAfterPInvoke",
            Justification = "Code between GetLastWin32Error and last native method cannot cause the value to change")]
        private T GetDelegateForFunction<T>(string functionName)
            where T : class
        {
            T dllFunctionPointer = NativeMethods.GetProcAddress<T>(this.libraryHandle, functionName);
            if (dllFunctionPointer == null)
            {
                throw new UpdateServiceException(
                    new Win32Exception(Marshal.GetLastWin32Error()),
                    ErrorType.MifSystemUtilityLoadError,
                    FormattableString.Invariant($"Error loading the function delegate for '{functionName}'"));
            }

            return dllFunctionPointer;
        }
    }
}
