using System;

namespace iTunesRepairCommon.Helpers
{
    internal class iTunesPackageHelper
    {
        /// <summary>
        /// The installer of the current iTunes for Windows 10 and later, for the operating
        /// system's bitness like the file names in ResourceHelper.
        /// </summary>
        internal static string GetDownloadURL()
        {
            if (Environment.Is64BitOperatingSystem)
            {
                return "https://www.apple.com/itunes/download/win64";
            }
            return "https://www.apple.com/itunes/download/win32";
        }
    }
}
