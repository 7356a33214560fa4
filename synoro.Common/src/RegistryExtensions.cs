/*
 * Thin helpers over the Windows registry in which a hkcu flag picks HKEY_CURRENT_USER when true
 * and HKEY_LOCAL_MACHINE when false. Lookups return null or a default instead of throwing when a
 * key or value is missing.
 */
using Microsoft.Win32;
using System;

namespace Synoro.Products.Common
{
    public static class RegistryExtensions
    {
        public static bool ValueExists(bool hkcu, string registryPath, string valueName)
        {
            RegistryKey key;
            if (hkcu)
                key = Registry.CurrentUser.OpenSubKey(registryPath, false);
            else
                key = Registry.LocalMachine.OpenSubKey(registryPath, false);
            return key != null && key.GetValue(valueName) != null;
        }

        public static bool KeyExists(bool hkcu, string registryPath)
        {
            return GetKey(hkcu, registryPath) != null;
        }

        public static RegistryKey GetKey(bool hkcu, string registryPath, bool writeable = false)
        {
            if (hkcu)
                return Registry.CurrentUser.OpenSubKey(registryPath, writeable);
            else
                return Registry.LocalMachine.OpenSubKey(registryPath, writeable);
        }

        public static RegistryKey GetKey(RegistryKey key, string subKeyName, bool writeable = false)
        {
            return key.OpenSubKey(subKeyName, writeable);
        }

        /// <summary>
        /// Compares names with case-sensitive ==, so a value stored as "isexcelplugin" does not
        /// match "IsExcelPlugin".
        /// </summary>
        public static bool ContainsValue(RegistryKey key, string value)
        {
            foreach (string s in key.GetValueNames())
                if (s == value)
                    return true;
            return false;
        }

        /// <summary>
        /// defVal is returned when the value is missing and is then converted to T; for example, a
        /// DWord 5 read with T string yields "5".
        /// </summary>
        public static T GetValue<T>(this RegistryKey key, string value, T defVal)
        {
            return (T)Convert.ChangeType(key.GetValue(value, defVal), typeof(T));
        }

        public static RegistryKey CreateKey(bool hkcu, string registryPath)
        {
            if (hkcu)
                return Registry.CurrentUser.CreateSubKey(registryPath);
            else
                return Registry.LocalMachine.CreateSubKey(registryPath);
        }

        /// <summary>
        /// Defaults to RegistryValueKind.DWord, so strings and other non-integer values need the
        /// kind passed explicitly.
        /// </summary>
        public static void SetValue<T>(this RegistryKey key, string value, T val, RegistryValueKind type = RegistryValueKind.DWord)
        {
            key.SetValue(value, val, type);
        }
    }
}
