namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Registry key R/W utility class.
    /// </summary>
    public interface IRegistryUtils
    {
        /// <summary>
        /// Get a value from the UpdateService registry key.
        /// </summary>
        string GetRegistryKey(bool hklm, string value, string defaultValue);


        /// <summary>
        /// Get a value from the UpdateService registry key.
        /// </summary>
        string GetRegistryKey(bool hklm, RegistryUtils.USRegKey regKey, string value, string defaultValue);

        /// <summary>
        /// Get a value from the UpdateService registry subkey.
        /// </summary>
        string GetRegistrySubKey(bool hklm, RegistryUtils.USRegKey regKey, string subKey, string value, string defaultValue);

        /// <summary>
        /// Get a value from the UpdateService registry key.
        /// </summary>
        bool GetRegistryKeyAsBool(bool hklm, string value, bool defaultValue);


        /// <summary>
        /// Get a value from the UpdateService registry key.
        /// </summary>
        bool GetRegistryKeyAsBool(bool hklm, RegistryUtils.USRegKey regKey, string value, bool defaultValue);

        /// <summary>
        /// Set a value of the NIUpdateCommonData registry subkey, may create the key/value
        /// </summary>
        void SetRegistryKey(bool hklm, RegistryUtils.USRegKey regKey, string valueName, object valueValue);

        /// <summary>
        /// Set a value of the NIUpdateCommonData registry subkey, may create the key/value
        /// </summary>
        void SetRegistryKey(bool hklm, string valueName, object valueValue);
        
        /// <summary>
        /// Set a value of the NIUpdateCommonData registry subkey, may create the key/value
        /// </summary>
        void SetRegistrySubKey(bool hklm, RegistryUtils.USRegKey regKey, string subKey, string valueName, object valueValue);
        
        /// <summary>
        /// Gets the subkeys
        /// </summary>
        string[] GetSubKeyNames(bool hklm, RegistryUtils.USRegKey regKey, bool throwIfMissing = true);

        /// <summary>
        /// Deletes a registry value
        /// </summary>
        /// <param name="hklm">True if reading from HKLM, false for HKCU</param>
        /// <param name="regKey">The registry key to read</param>
        /// <param name="valueName">The value name to read</param>
        void DeleteRegistryValue(bool hklm, RegistryUtils.USRegKey regKey, string valueName);
    }
}
