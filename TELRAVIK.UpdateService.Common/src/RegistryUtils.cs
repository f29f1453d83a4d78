using System;
using System.Globalization;
using Microsoft.Win32;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Reads and writes the update service's registry values, under HKLM (hklm true) or HKCU.
    /// Calls without a USRegKey use the UpdateService key.
    /// </summary>
    public class RegistryUtils : IRegistryUtils
    {
        /// <summary>
        /// The keys the update service reads.
        /// </summary>
        public enum USRegKey
        {
            UpdateService,
            UpdateServiceRootKey,
            MetaSuiteKey,
            NiPkgKey,
            EulaDepotKey,
            InstallerKey,
            LicenseManager,
            LicenseManagerCurrent,
            UacEnabled,
            InternetExplorer,
            SystemApi,
            PersistedSettings
        }

        /// <summary>
        /// The path of each key below HKLM or HKCU.
        /// </summary>
        public static string GetKeyPath(USRegKey regKey)
        {
            switch (regKey)
            {
                case USRegKey.UpdateService: return @"SOFTWARE\TELRAVIK\Update Service\NIUpdateCommonData";
                case USRegKey.UpdateServiceRootKey: return @"SOFTWARE\TELRAVIK\Update Service";
                case USRegKey.MetaSuiteKey: return @"SOFTWARE\TELRAVIK\MetaSuite";
                case USRegKey.NiPkgKey: return @"SOFTWARE\TELRAVIK\Package Manager";
                case USRegKey.EulaDepotKey: return @"SOFTWARE\TELRAVIK\Legal";
                case USRegKey.InstallerKey: return @"SOFTWARE\TELRAVIK\Common\Installer";
                case USRegKey.LicenseManager: return @"SOFTWARE\TELRAVIK\License Manager";
                case USRegKey.LicenseManagerCurrent: return @"SOFTWARE\TELRAVIK\License Manager\CurrentVersion";
                case USRegKey.UacEnabled: return @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System";
                case USRegKey.InternetExplorer: return @"SOFTWARE\Microsoft\Internet Explorer";
                case USRegKey.SystemApi: return @"SOFTWARE\TELRAVIK\System API\CurrentVersion";
                case USRegKey.PersistedSettings: return @"SOFTWARE\TELRAVIK\Update Service\PersistedSettings";
                default: throw new ArgumentOutOfRangeException(nameof(regKey));
            }
        }

        public string GetRegistryKey(bool hklm, string value, string defaultValue)
        {
            return GetRegistryKey(hklm, USRegKey.UpdateService, value, defaultValue);
        }

        public string GetRegistryKey(bool hklm, USRegKey regKey, string value, string defaultValue)
        {
            return ReadValue(hklm, GetKeyPath(regKey), value, defaultValue);
        }

        public string GetRegistrySubKey(bool hklm, USRegKey regKey, string subKey, string value, string defaultValue)
        {
            return ReadValue(hklm, GetKeyPath(regKey) + @"\" + subKey, value, defaultValue);
        }

        public bool GetRegistryKeyAsBool(bool hklm, string value, bool defaultValue)
        {
            return GetRegistryKeyAsBool(hklm, USRegKey.UpdateService, value, defaultValue);
        }

        /// <summary>
        /// A number is true when not 0; "true"/"false" are read as such; anything else gives
        /// defaultValue.
        /// </summary>
        public bool GetRegistryKeyAsBool(bool hklm, USRegKey regKey, string value, bool defaultValue)
        {
            string text = GetRegistryKey(hklm, regKey, value, null);
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number))
            {
                return number != 0;
            }

            return bool.TryParse(text, out bool result) ? result : defaultValue;
        }

        public void SetRegistryKey(bool hklm, USRegKey regKey, string valueName, object valueValue)
        {
            WriteValue(hklm, GetKeyPath(regKey), valueName, valueValue);
        }

        public void SetRegistryKey(bool hklm, string valueName, object valueValue)
        {
            SetRegistryKey(hklm, USRegKey.UpdateService, valueName, valueValue);
        }

        public void SetRegistrySubKey(bool hklm, USRegKey regKey, string subKey, string valueName, object valueValue)
        {
            WriteValue(hklm, GetKeyPath(regKey) + @"\" + subKey, valueName, valueValue);
        }

        public string[] GetSubKeyNames(bool hklm, USRegKey regKey, bool throwIfMissing = true)
        {
            using (RegistryKey key = Root(hklm).OpenSubKey(GetKeyPath(regKey)))
            {
                if (key == null)
                {
                    if (throwIfMissing)
                    {
                        throw new UpdateServiceException(ErrorType.ConfigError, "Registry key not found: {0}", GetKeyPath(regKey));
                    }

                    return new string[0];
                }

                return key.GetSubKeyNames();
            }
        }

        public void DeleteRegistryValue(bool hklm, USRegKey regKey, string valueName)
        {
            using (RegistryKey key = Root(hklm).OpenSubKey(GetKeyPath(regKey), true))
            {
                key?.DeleteValue(valueName, false);
            }
        }

        private static RegistryKey Root(bool hklm)
        {
            return hklm ? Registry.LocalMachine : Registry.CurrentUser;
        }

        private static string ReadValue(bool hklm, string keyPath, string valueName, string defaultValue)
        {
            using (RegistryKey key = Root(hklm).OpenSubKey(keyPath))
            {
                object value = key?.GetValue(valueName);
                return value == null ? defaultValue : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        private static void WriteValue(bool hklm, string keyPath, string valueName, object value)
        {
            using (RegistryKey key = Root(hklm).CreateSubKey(keyPath))
            {
                key.SetValue(valueName, value);
            }
        }
    }
}
