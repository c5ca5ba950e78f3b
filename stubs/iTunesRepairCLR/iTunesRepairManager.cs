// Stand-in for the native C++/CLI library iTunesRepairCLR (the maker's iTunes and Apple driver
// repair engine), which cannot be had here. Only the members that iTunesRepairCommon calls.
using Microsoft.Win32;
using System;

namespace iTunesRepairCLR
{
    public class iTunesRepairManager
    {
        /// <summary>ReinstallAppleDrive: the driver was reinstalled.</summary>
        public const int ResultSuccess = 0;

        /// <summary>ReinstallAppleDrive: Apple Mobile Device Support is not installed, so there is no driver to reinstall.</summary>
        public const int ResultDriverNotInstalled = 1;

        private const string UninstallPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// True when an entry of the machine's uninstall registry (HKLM in both views, and HKCU)
        /// has a DisplayName containing the given text.
        /// </summary>
        public bool CheckSoftwareIsInstall(string softwareName)
        {
            foreach (var hive in new[] { RegistryHive.LocalMachine, RegistryHive.CurrentUser })
            {
                foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
                {
                    using (var baseKey = RegistryKey.OpenBaseKey(hive, view))
                    using (var uninstall = baseKey.OpenSubKey(UninstallPath))
                    {
                        if (uninstall == null) { continue; }
                        foreach (var name in uninstall.GetSubKeyNames())
                        {
                            using (var entry = uninstall.OpenSubKey(name))
                            {
                                var displayName = entry?.GetValue("DisplayName") as string;
                                if (displayName != null && displayName.IndexOf(softwareName, StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The real library reinstalls the Apple mobile-device driver of a connected device. This
        /// stand-in does no driver work: when asked to check the driver first it looks for
        /// Apple Mobile Device Support in the uninstall registry, and otherwise reports success.
        /// </summary>
        public int ReinstallAppleDrive(bool isNeedCheckDriver)
        {
            if (isNeedCheckDriver && !CheckSoftwareIsInstall("Apple Mobile Device Support"))
            {
                return ResultDriverNotInstalled;
            }
            return ResultSuccess;
        }
    }
}
