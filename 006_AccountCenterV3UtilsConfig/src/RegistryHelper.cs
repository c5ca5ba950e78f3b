/*
 * Reads, writes and deletes single registry values addressed by a full path whose first segment
 * names the root key. Each public method goes through OpenKey, which maps that name through
 * GetHive and opens or creates the sub key, and disposes the key after one operation. Every error,
 * an unknown root name included, is caught and becomes false or the caller's default.
 */
using System;
using Microsoft.Win32;

namespace AccountCenterV3.Utils
{
    /// <summary>
    /// 注册表读写工具；键路径为带根键名的完整路径，如 HKEY_CURRENT_USER\SOFTWARE\Brand\AccountV3
    /// </summary>
    public static class RegistryHelper
    {
        /// <summary>
        /// 写入值（键不存在时创建）；失败返回 false
        /// </summary>
        public static bool WriteRegistryValue(string valueName, object value, string fullKeyPath)
        {
            try
            {
                // create is true, so a missing sub key and its parents are made, and CreateSubKey
                // opens it writable as SetValue needs.
                using (var key = OpenKey(fullKeyPath, true, true))
                {
                    key.SetValue(valueName, value);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 读取值；键或值不存在、读取失败时返回 defaultValue
        /// </summary>
        public static object ReadRegistryValue(string valueName, object defaultValue, string fullKeyPath)
        {
            try
            {
                // Opened without creating, so a missing key comes back null instead of being made,
                // and the ternary then gives defaultValue.
                using (var key = OpenKey(fullKeyPath, false, false))
                {
                    return key == null ? defaultValue : key.GetValue(valueName, defaultValue);
                }
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// 删除值；值已不存在时也返回 true，失败返回 false
        /// </summary>
        public static bool DeleteRegistryValue(string valueName, string fullKeyPath)
        {
            try
            {
                // A missing key gives null, the ?. skips the delete and the method still returns
                // true; the false argument keeps DeleteValue from throwing when the value is
                // absent.
                using (var key = OpenKey(fullKeyPath, true, false))
                {
                    key?.DeleteValue(valueName, false);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static RegistryKey OpenKey(string fullKeyPath, bool writable, bool create)
        {
            // Splits at the first backslash: HKEY_CURRENT_USER\SOFTWARE\Brand gives the root
            // HKEY_CURRENT_USER and the sub path SOFTWARE\Brand; a path without a backslash gives
            // an empty sub path.
            var separator = fullKeyPath.IndexOf('\\');
            var hiveName = separator < 0 ? fullKeyPath : fullKeyPath.Substring(0, separator);
            var subKeyPath = separator < 0 ? string.Empty : fullKeyPath.Substring(separator + 1);
            var hive = GetHive(hiveName);

            return create ? hive.CreateSubKey(subKeyPath) : hive.OpenSubKey(subKeyPath, writable);
        }

        private static RegistryKey GetHive(string hiveName)
        {
            // Case does not matter, but only full root names match; a short form such as HKCU
            // reaches the default and throws.
            switch (hiveName.ToUpperInvariant())
            {
                case "HKEY_CURRENT_USER":
                    return Registry.CurrentUser;
                case "HKEY_LOCAL_MACHINE":
                    return Registry.LocalMachine;
                case "HKEY_CLASSES_ROOT":
                    return Registry.ClassesRoot;
                case "HKEY_USERS":
                    return Registry.Users;
                case "HKEY_CURRENT_CONFIG":
                    return Registry.CurrentConfig;
                default:
                    throw new ArgumentException($"Unknown registry hive '{hiveName}'.", nameof(hiveName));
            }
        }
    }
}
