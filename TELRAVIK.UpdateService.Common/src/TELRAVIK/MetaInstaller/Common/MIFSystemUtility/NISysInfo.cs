namespace TELRAVIK.MetaInstaller.Common.MIFSystemUtility
{
    using System;

    /// <summary>
    /// NISysInfo is a class that wraps native unmanaged code and provides access to information about
    /// TELRAVIK software products installed on a machine.
    /// </summary>
    public class NISysInfo
    {
        //******  General info

        /// <summary>Gets the number of TELRAVIK products tracked by the native MIFSystemUtility.dll.</summary>
        /// <value> The list of known TELRAVIK products on this system (this is not a full accounting of
        ///         all TELRAVIK product installed), that are known to the MIFSystemUtility API. </value>
        public int ProductCount
        {
            // The count is fetched once per instance and then cached. Products installed or
            // removed later are not seen until a new NISysInfo is created.
            get
            {
                // -1 marks "not yet queried". If the native call itself returns a negative number,
                // that value is not cached and the library is asked again on every read.
                if (productCount < 0)
                {
                    productCount = SafeNativeMethods.NISysInfo_GetNumProducts();
                }
                return productCount;
            }
        }

        /// <summary>Gets a product information object for the given product index</summary>
        /// <param name="index">The zero-based index of the product.</param>
        /// <returns>A product that contains the product information for the given index.</returns>
        public Product GetProduct(int index)
        {
            // The bounds check uses the cached count, so an index is accepted or refused by the
            // state seen at the first count read. A negative or too large index gives null, not an
            // exception.
            if (index < 0 || (index >= ProductCount))
            {
                return null;
            }

            // Product only stores the index. Each property reads from the library when accessed,
            // so nothing is copied here.
            return new Product(index);
        }

        /// <summary>Gets the number of parts tracked by the native MIFSystemUtility.dll.</summary>
        /// <value> The list of known TELRAVIK parts on this system (part = one language of one product,
        ///         i.e. English LabVIEW 7.1). 
        ///         (this is not a full accounting of all TELRAVIK product/language parts installed), that
        ///         are known to the MIFSystemUtility API. </value>   
        public int PartCount
        {
            // The same cache-once rule as ProductCount applies, with its own -1 marker.
            get
            {
                if (partCount < 0)
                {
                    partCount = SafeNativeMethods.NISysInfo_GetNumParts();
                }
                return partCount;
            }
        }

        /// <summary>Gets a part information object for the given part index.</summary>
        /// <param name="index">The zero-based index of the part.</param>
        /// <returns> A part that contains the part information for the given index.</returns>
        public Part GetPart(int index)
        {
            // An index outside 0 to PartCount - 1 gives null. For example, with PartCount 3 the
            // valid indexes are 0, 1 and 2.
            if (index < 0 || (index >= PartCount))
            {
                return null;
            }

            // Part only stores the index, and every property read calls into the library.
            return new Part(index);
        }

        /// <summary>Gets the number of distributions tracked by the native MIFSystemUtility.dll.</summary>
        /// <value> The list of known TELRAVIK distributions on this system (this is not a full accounting of
        ///         all TELRAVIK product distributions installed), that are known to the MIFSystemUtility API. </value>
        public int DistributionCount
        {
            // The same cache-once rule as ProductCount applies. A count of 0 means every
            // GetDistribution call returns null.
            get
            {
                if (distributionCount < 0)
                {
                    distributionCount = SafeNativeMethods.NISysInfo_GetNumDistributions();
                }
                return distributionCount;
            }
        }

        /// <summary>Gets a distribution information object for the given distribution index.</summary>
        /// <param name="index">The zero-based index of the distribution information.</param>
        /// <returns> A distribution that contains the returned distribution
        ///           information for the given index. </returns>
        public Distribution GetDistribution(int index)
        {
            // An index outside 0 to DistributionCount - 1 gives null instead of throwing.
            if (index < 0 || (index >= DistributionCount))
            {
                return null;
            }

            // Distribution only stores the index, and every property read calls into the library.
            return new Distribution(index);
        }

        #region Public class definitions for Product, Part, and Distribution

        /// <summary>Product corresponds to a single TELRAVIK product that is installed on the system.</summary>
        public class Product
        {
            /// <summary>Gets the product code for the specified product.</summary>
            public string ProductCode
            {
                get
                {
                    // The native pointer is converted and copied right away, so the string stays
                    // valid independently of later native calls.
                    return MIFSysMarshal.CharPtrToString(SafeNativeMethods.NISysInfo_Product_GetProductCode(this.m_index));
                }
            }

            /// <summary>Gets the version number of the specified TELRAVIK installed product.</summary>
            public string Version
            {
                get
                {
                    return MIFSysMarshal.CharPtrToString(SafeNativeMethods.NISysInfo_Product_GetVersion(this.m_index));
                }
            }

            /// <summary>Gets the localized name of the TELRAVIK installed product.</summary>
            public string Name
            {
                get
                {
                    return MIFSysMarshal.CharPtrToString(SafeNativeMethods.NISysInfo_Product_GetName(this.m_index));
                }
            }

            /// <summary>Gets the visibility setting of the TELRAVIK product in Add/Remove Programs.
            /// Hidden indicates that the TELRAVIK product not represented. Visible indicates that it is
            /// and OemVisible indicates that it is and, furthermore, customers are not allowed
            /// to remove it.</summary>
            public MetaRegistry.NiArpVisibleValue NIArpVisible
            {
                get
                {
                    // The native int is mapped directly onto NiArpVisibleValue. A value other than
                    // 0, 1 or 2 passes through as an undefined enum member rather than failing.
                    return SafeNativeMethods.NISysInfo_Product_GetNIArpVisible(this.m_index);
                }
            }

            /// <summary>Gets the product code of the optional update product for the specified product.</summary>
            public string NIUpdateProductCode
            {
                get
                {
                    // This can be null or empty when the product has no update product.
                    return MIFSysMarshal.CharPtrToString(SafeNativeMethods.NISysInfo_Product_GetNIUpdateProductCode(this.m_index));
                }
            }

            /// <summary>Gets the product version of the optional update product for the specified product.</summary>
            public string NIUpdateProductVersion
            {
                get
                {
                    return MIFSysMarshal.CharPtrToString(SafeNativeMethods.NISysInfo_Product_GetNIUpdateProductVersion(this.m_index));
                }
            }

            /// <summary>Gets the assembly version of the assemble this product wants installed in the SxS folder.</summary>
            public string NISxS
            {
                get
                {
                    return MIFSysMarshal.CharPtrToString(SafeNativeMethods.NISysInfo_Product_GetNISxS(this.m_index));
                }
            }

            /// <summary>Gets the minimum product version of this product in the SxS folder that this product will accept.</summary>
            public string NISxSMinUpv
            {
                get
                {
                    return MIFSysMarshal.CharPtrToString(SafeNativeMethods.NISysInfo_Product_GetNISxSMinUPV(this.m_index));
                }
            }

            /// <summary>
            /// Internal, so instances come only from the GetProduct method, which has already
            /// checked the index range.
            /// </summary>
            internal Product(int index)
            {
                this.m_index = index;
            }

            /// <summary>
            /// The private parameterless constructor prevents creating a Product without an index.
            /// </summary>
            private Product()
            {
            }

            private int m_index;
        }

        /// <summary>Part corresponds to a specific product and a specific language of that product that
        ///          is installed on the system.</summary>
        public class Part
        {
            /// <summary>Gets the product code of the specified language package.</summary>
            public string ProductCode
            {
                get
                {
                    // As with the other part properties, the value is read fresh from the library
                    // on each access using the stored index.
                    return MIFSysMarshal.CharPtrToString(SafeNativeMethods.NISysInfo_Part_GetProductCode(this.m_index));
                }
            }

            /// <summary>Gets the code identifier of the package for the specified language
            ///          package and architecture.</summary>
            public string PackageCode
            {
                get
                {
                    return MIFSysMarshal.CharPtrToString(SafeNativeMethods.NISysInfo_Part_GetPackageCode(this.m_index));
                }
            }

            /// <summary>Gets the language of the specified TELRAVIK installed product package.</summary>
            public string ProductLanguage
            {
                get
                {
                    return MIFSysMarshal.CharPtrToString(SafeNativeMethods.NISysInfo_Part_GetProductLanguage(this.m_index));
                }
            }

            /// <summary>Gets the localized name of the TELRAVIK installed product.</summary>
            public string ProductName
            {
                get
                {
                    return MIFSysMarshal.CharPtrToString(SafeNativeMethods.NISysInfo_Part_GetProductName(this.m_index));
                }
            }

            /// <summary>Gets the version number of the specified TELRAVIK installed product package.</summary>
            public string ProductVersion
            {
                get
                {
                    return MIFSysMarshal.CharPtrToString(SafeNativeMethods.NISysInfo_Part_GetProductVersion(this.m_index));
                }
            }

            /// <summary>Gets the upgrade code of the specified TELRAVIK installed product package.</summary>
            public string UpgradeCode
            {
                get
                {
                    return MIFSysMarshal.CharPtrToString(SafeNativeMethods.NISysInfo_Part_GetUpgradeCode(this.m_index));
                }
            }

            /// <summary>
            /// Internal, so only GetPart creates parts, after it checks the index.
            /// </summary>
            internal Part(int index)
            {
                this.m_index = index;
            }

            /// <summary>
            /// Prevents creating a Part without an index.
            /// </summary>
            private Part()
            {
            }

            private int m_index;
        }


        /// <summary> Distribution represents and TELRAVIK product distribution installed on the machine
        ///           and all assoicated properties of that distribution. </summary>
        public class Distribution
        {
            /// <summary>Gets the globally unique identifier for the TELRAVIK distribution.</summary>
            public string DistGuid
            {
                get
                {
                    // The value is read fresh on each access, so callers that use it repeatedly
                    // should keep a local copy.
                    return MIFSysMarshal.CharPtrToString(SafeNativeMethods.NISysInfo_Dist_GetDistGuid(this.m_index));
                }
            }
 
            /// <summary>Gets the installer technology specific identifier for the TELRAVIK distribution.</summary>
            public string PackageGuid
            {
                get
                {
                    return MIFSysMarshal.CharPtrToString(SafeNativeMethods.NISysInfo_Dist_GetPackageGuid(this.m_index));
                }
            }

            /// <summary>Gets the language identifier for the TELRAVIK distribution.</summary>
            public string DistLang
            {
                get
                {
                    return MIFSysMarshal.CharPtrToString(SafeNativeMethods.NISysInfo_Dist_GetDistLang(this.m_index));
                }
            }

            /// <summary>Gets the version number for the TELRAVIK distribution.</summary>
            public string DistVersion
            {
                get
                {
                    return MIFSysMarshal.CharPtrToString(SafeNativeMethods.NISysInfo_Dist_GetDistVersion(this.m_index));
                }
            }

            /// <summary>Gets the display name for the TELRAVIK distribution as it appears in the ARP dialog
            ///          on Windows systems. </summary>
            public string Title
            {
                get
                {
                    return MIFSysMarshal.CharPtrToString(SafeNativeMethods.NISysInfo_Dist_GetTitle(this.m_index));
                }
            }

            /// <summary>
            /// Internal, so only GetDistribution creates distributions, after it checks the index.
            /// </summary>
            internal Distribution(int index)
            {
                this.m_index = index;
            }

            /// <summary>
            /// Prevents creating a Distribution without an index.
            /// </summary>
            private Distribution()
            {

            }

            private int m_index;
        }
        #endregion

        #region Private members

        /// <summary>
        /// This skips the security stack walk for each of the many per-property native calls.
        /// </summary>
        [System.Security.SuppressUnmanagedCodeSecurity]
        private static class SafeNativeMethods
        {
            private const System.Runtime.InteropServices.CharSet charSet
                = System.Runtime.InteropServices.CharSet.Unicode;

            private const string MIFSystemDllName = "MIFSystemUtility.dll";

            /// <summary>
            /// Strings are returned as IntPtr and converted through MIFSysMarshal. This keeps
            /// ownership of the native buffer with the library and avoids the marshaller freeing
            /// it.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(MIFSystemDllName, EntryPoint = "NISysInfo_Product_GetProductCode", ExactSpelling = true)]
            internal static extern IntPtr NISysInfo_Product_GetProductCode(int productIndex);

            [System.Runtime.InteropServices.DllImport(MIFSystemDllName, EntryPoint = "NISysInfo_Product_GetVersion", ExactSpelling = true)]
            internal static extern IntPtr NISysInfo_Product_GetVersion(int productIndex);

            [System.Runtime.InteropServices.DllImport(MIFSystemDllName, EntryPoint = "NISysInfo_Product_GetName", ExactSpelling = true)]
            internal static extern IntPtr NISysInfo_Product_GetName(int productIndex);

            /// <summary>
            /// The return value is marshalled as the enum's underlying int, so the enum numbering
            /// has to match the native values.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(MIFSystemDllName, EntryPoint = "NISysInfo_Product_GetNIArpVisible", ExactSpelling = true)]
            internal static extern MetaRegistry.NiArpVisibleValue NISysInfo_Product_GetNIArpVisible(int productIndex);

            [System.Runtime.InteropServices.DllImport(MIFSystemDllName, EntryPoint = "NISysInfo_Product_GetNIUpdateProductCode", ExactSpelling = true)]
            internal static extern IntPtr NISysInfo_Product_GetNIUpdateProductCode(int productIndex);

            [System.Runtime.InteropServices.DllImport(MIFSystemDllName, EntryPoint = "NISysInfo_Product_GetNIUpdateProductVersion", ExactSpelling = true)]
            internal static extern IntPtr NISysInfo_Product_GetNIUpdateProductVersion(int productIndex);

            [System.Runtime.InteropServices.DllImport(MIFSystemDllName, EntryPoint = "NISysInfo_Product_GetNISxS", ExactSpelling = true)]
            internal static extern IntPtr NISysInfo_Product_GetNISxS(int productIndex);
            [System.Runtime.InteropServices.DllImport(MIFSystemDllName, EntryPoint = "NISysInfo_Product_GetNISxSMinUPV", ExactSpelling = true)]
            internal static extern IntPtr NISysInfo_Product_GetNISxSMinUPV(int productIndex);
            [System.Runtime.InteropServices.DllImport(MIFSystemDllName, EntryPoint = "NISysInfo_Part_GetProductCode", ExactSpelling = true)]
            internal static extern IntPtr NISysInfo_Part_GetProductCode(int productIndex);

            [System.Runtime.InteropServices.DllImport(MIFSystemDllName, EntryPoint = "NISysInfo_Part_GetPackageCode", ExactSpelling = true)]
            internal static extern IntPtr NISysInfo_Part_GetPackageCode(int productIndex);

            [System.Runtime.InteropServices.DllImport(MIFSystemDllName, EntryPoint = "NISysInfo_Part_GetProductLanguage", ExactSpelling = true)]
            internal static extern IntPtr NISysInfo_Part_GetProductLanguage(int productIndex);

            [System.Runtime.InteropServices.DllImport(MIFSystemDllName, EntryPoint = "NISysInfo_Part_GetProductName", ExactSpelling = true)]
            internal static extern IntPtr NISysInfo_Part_GetProductName(int productIndex);

            [System.Runtime.InteropServices.DllImport(MIFSystemDllName, EntryPoint = "NISysInfo_Part_GetProductVersion", ExactSpelling = true)]
            internal static extern IntPtr NISysInfo_Part_GetProductVersion(int productIndex);

            [System.Runtime.InteropServices.DllImport(MIFSystemDllName, EntryPoint = "NISysInfo_Part_GetUpgradeCode", ExactSpelling = true)]
            internal static extern IntPtr NISysInfo_Part_GetUpgradeCode(int productIndex);

            [System.Runtime.InteropServices.DllImport(MIFSystemDllName, EntryPoint = "NISysInfo_Dist_GetDistGuid", ExactSpelling = true)]
            internal static extern IntPtr NISysInfo_Dist_GetDistGuid(int distIndex);

            [System.Runtime.InteropServices.DllImport(MIFSystemDllName, EntryPoint = "NISysInfo_Dist_GetPackageGuid", ExactSpelling = true)]
            internal static extern IntPtr NISysInfo_Dist_GetPackageGuid(int distIndex);

            [System.Runtime.InteropServices.DllImport(MIFSystemDllName, EntryPoint = "NISysInfo_Dist_GetDistLang", ExactSpelling = true)]
            internal static extern IntPtr NISysInfo_Dist_GetDistLang(int distIndex);

            [System.Runtime.InteropServices.DllImport(MIFSystemDllName, EntryPoint = "NISysInfo_Dist_GetDistVersion", ExactSpelling = true)]
            internal static extern IntPtr NISysInfo_Dist_GetDistVersion(int distIndex);

            [System.Runtime.InteropServices.DllImport(MIFSystemDllName, EntryPoint = "NISysInfo_Dist_GetTitle", ExactSpelling = true)]
            internal static extern IntPtr NISysInfo_Dist_GetTitle(int distIndex);

            /// <summary>
            /// This is called at most once per instance when it returns a non-negative value. See
            /// ProductCount.
            /// </summary>
            [System.Runtime.InteropServices.DllImport(MIFSystemDllName, EntryPoint = "NISysInfo_GetNumProducts", ExactSpelling = true)]
            internal static extern int NISysInfo_GetNumProducts();

            [System.Runtime.InteropServices.DllImport(MIFSystemDllName, EntryPoint = "NISysInfo_GetNumParts", ExactSpelling = true)]
            internal static extern int NISysInfo_GetNumParts();

            [System.Runtime.InteropServices.DllImport(MIFSystemDllName, EntryPoint = "NISysInfo_GetNumDistributions", ExactSpelling = true)]
            internal static extern int NISysInfo_GetNumDistributions();
        }

        /// <summary>
        /// -1 is the "not yet read" marker that the count properties check for. A real count is
        /// never below 0.
        /// </summary>
        private int productCount = -1;
        private int partCount = -1;
        private int distributionCount = -1;

        #endregion
    }
}
