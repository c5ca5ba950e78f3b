using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq;

namespace CommonRegister.Helpers
{
    /// <summary>
    /// The module's saved state in the current user's registry: under ProductInfoPath the value
    /// ReginfoKey holds the encrypted account, and each device list is a multi-string value.
    /// </summary>
    public static class RegEditHelper
    {
        public static string ProductInfoPath { get; set; } = @"Software\CommonRegister";
        public static string ReginfoKey { get; set; } = "RegInfo";

        public static string GetRegistryData(string path, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
            {
                return key?.GetValue(name)?.ToString();
            }
        }

        public static void SetRegistryData(string path, string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path))
            {
                key.SetValue(name, value);
            }
        }

        public static void DeleteRegistryData(string path, List<string> names)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path, true))
            {
                foreach (string name in names)
                {
                    key?.DeleteValue(name, false);
                }
            }
        }

        /// <summary>
        /// The device ids saved under key. When none are saved: an empty array if emptyWhenNone,
        /// else null (a login request then sends no device list).
        /// </summary>
        public static string[] GetRegistryDevices(string path, string key, bool emptyWhenNone)
        {
            using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(path))
            {
                string[] devices = string.IsNullOrEmpty(key) ? null : regKey?.GetValue(key) as string[];
                return devices ?? (emptyWhenNone ? new string[0] : null);
            }
        }

        public static void AddRegisteryDevice(string path, string key, string device)
        {
            string[] devices = GetRegistryDevices(path, key, true);
            if (!devices.Contains(device))
            {
                SetRegistryDevices(path, key, devices.Concat(new[] { device }).ToArray());
            }
        }

        public static void RemoveRegistryDevices(string path, string key, string device)
        {
            SetRegistryDevices(path, key, GetRegistryDevices(path, key, true).Where(d => d != device).ToArray());
        }

        private static void SetRegistryDevices(string path, string key, string[] devices)
        {
            using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(path))
            {
                regKey.SetValue(key, devices, RegistryValueKind.MultiString);
            }
        }
    }
}
