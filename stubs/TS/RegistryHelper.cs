// Stand-in for TS.Common.Helper.RegistryHelper of the maker's TS library, which cannot be had:
// only the members the project calls, reading and writing the registry for real.
using Microsoft.Win32;

namespace TS.Common.Helper
{
    public static class RegistryHelper
    {
        /// <summary>
        /// Reads a value under subKey of baseKey as a string; null when the key or value is missing.
        /// </summary>
        public static string GetRegistryData(RegistryKey baseKey, string subKey, string name)
        {
            using (var key = baseKey.OpenSubKey(subKey))
            {
                return key?.GetValue(name)?.ToString();
            }
        }

        /// <summary>
        /// Writes a string value under subKey of baseKey, creating the key when it is missing.
        /// </summary>
        public static void SetRegistryData(RegistryKey baseKey, string subKey, string name, string value)
        {
            using (var key = baseKey.CreateSubKey(subKey))
            {
                key.SetValue(name, value);
            }
        }
    }
}
