namespace TELRAVIK.MetaInstaller.Common.MIFSystemUtility
{
    /// <summary>
    /// Provides access to constants used in the installer scripting language.
    /// </summary>
    public static class MetaRegistry
    {
        /// <summary>
        /// Example usage: NISYSINFO_Product_GetNIArpVisible
        /// </summary>
        public enum NiArpVisibleValue
        {
            /// <summary>
            /// The product will not have an entry in Add/Remove programs.
            /// </summary>
            Hidden = 0,

            /// <summary>
            /// The product has an entry in Add/Remove Programs.
            /// </summary>
            Visible = 1,

            /// <summary>
            /// The product has an entry in Add/Remove Programs, however, users cannot remove the product
            /// from the installation. Instead, removal must be initiated by the OEM.
            /// </summary>
            OemVisible = 2
        }
    }
}
