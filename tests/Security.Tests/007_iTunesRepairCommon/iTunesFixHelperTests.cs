/*
 * Tests iTunesFixHelper against the real current-user registry and the iTunesRepairManager result
 * codes, and checks that GAHelper forwards analytics events to the delegate set by the host. The
 * constructor registers placeholder WPF assemblies first so that the helper types can load where
 * WPF is absent.
 */
using iTunesRepairCLR;
using iTunesRepairCommon.Helpers;
using Microsoft.Win32;
using System;
using Xunit;

namespace Security.Tests.iTunesRepairCommon
{
    public class iTunesFixHelperTests
    {
        public iTunesFixHelperTests() => WpfTypeLoad.Allow();

        private const string UninstallPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        [Fact]
        public void IsInstalledVCRuntime_FindsTheRuntimeOnlyWhileItsUninstallEntryExists()
        {
            // A unique uninstall subkey whose display name is a VC runtime makes the check pass.
            // Removing the subkey must make the check fail again, so it reads the registry on
            // every call.
            string entry = UninstallPath + @"\Security.Tests.VCRuntime." + Guid.NewGuid().ToString("N");
            Assert.False(iTunesFixHelper.IsInstalledVCRuntime());
            using (var key = Registry.CurrentUser.CreateSubKey(entry))
            {
                key.SetValue("DisplayName", "Microsoft Visual C++ 2015-2019 Redistributable (x64) - 14.29.30133");
            }
            try
            {
                Assert.True(iTunesFixHelper.IsInstalledVCRuntime());
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(entry);
            }
            Assert.False(iTunesFixHelper.IsInstalledVCRuntime());
        }

        [Fact]
        public void ReInstallDriver_HandsOnTheCheckFlagAndTheManagersResult()
        {
            // No Apple Mobile Device Support is registered here: the check fails, a repair without it goes on.
            Assert.Equal(iTunesRepairManager.ResultDriverNotInstalled, iTunesFixHelper.ReInstallDriver());
            // With the check flag false, ReInstallDriver skips the driver check and hands back the
            // manager's success code.
            Assert.Equal(iTunesRepairManager.ResultSuccess, iTunesFixHelper.ReInstallDriver(false));
        }

        [Fact]
        public void GAHelper_HandsTheEventToTheHostsAction()
        {
            string received = null;
            // The delegate is static, so it is reset in finally to keep it from leaking into other
            // tests.
            iTunesFixHelper.iTunesFixGAAction = (category, action, label) => received = category + "/" + action + "/" + label;
            try
            {
                GAHelper.OniTunesFixGAAction("DriveRepair", "open_repair_module", "x");
            }
            finally
            {
                iTunesFixHelper.iTunesFixGAAction = null;
            }
            Assert.Equal("DriveRepair/open_repair_module/x", received);
        }
    }
}
