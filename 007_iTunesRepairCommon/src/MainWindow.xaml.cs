/*
 * Drives the repair window's two tasks and shows each step in text and button state. The
 * constructor paints the starting states; each click handler disables its button, runs the slow
 * work (driver reinstall, installer download, installer run) on a pool thread with Task.Run, and
 * back on the UI thread sets the state label, button and message panel from the result. Every
 * label, colour and caption is a resource reference whose key is a prefix plus an enum name, so
 * those names must match the keys in the language dictionaries. A static field keeps one window at
 * a time.
 */
using iTunesRepairCommon.Helpers;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TS.Base.Download;

namespace iTunesRepairCommon
{
    /// <summary>
    /// The repair window: shows the driver and iTunes states, reinstalls the driver, downloads the
    /// iTunes installer through the host's downloader and runs it, and offers the restart.
    /// Texts and colours come from the resource keys of ResourceHelper and Language/*.xaml.
    /// </summary>
    public partial class MainWindow : Window
    {
        private static MainWindow instance;

        private DriverState driverState = DriverState.Abnormal;

        private FixState iTunesState;

        /// <summary>
        /// Returns the open repair window, or a new one once the last has closed.
        /// </summary>
        public static MainWindow GetInstance(Window owner)
        {
            // The Closed handler clears the static field, so a call after closing builds a new
            // window, while earlier calls reuse the open one and only give it the new owner.
            if (instance == null)
            {
                instance = new MainWindow();
                instance.Closed += (s, e) => instance = null;
            }
            instance.WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;
            instance.Owner = owner;
            return instance;
        }

        private MainWindow()
        {
            InitializeComponent();
            SetDriverState(driverState);
            SetiTunesState(iTunesState);
            SetButtonState(btnRepair, "iTunesFix_Btn_Repair_", ButtonState.Normal);
            SetButtonState(btniTunes, "iTunesFix_Btn_iTunes_", ButtonState.Normal);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A null Culture falls back to left-to-right.
            bool isRightToLeft = ResourceHelper.Culture != null && ResourceHelper.Culture.TextInfo.IsRightToLeft;
            ResourceHelper.SetFlowDirection(this, isRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight);
        }

        private void SetDriverState(DriverState state)
        {
            driverState = state;
            // SetResourceReference binds dynamically, so the text follows a later swap of the
            // language dictionary; the key is the prefix plus the enum name, e.g.
            // iTunesFix_DriverState_IsFixing.
            txtDriverState.SetResourceReference(TextBlock.TextProperty, "iTunesFix_DriverState_" + state);
            txtDriverState.SetResourceReference(TextBlock.ForegroundProperty, state == DriverState.Normal
                ? ResourceHelper.RK_iTunesCheckState_Normal_Foreground : ResourceHelper.RK_iTunesCheckedState_AbNormal_Foreground);
        }

        private void SetiTunesState(FixState state)
        {
            iTunesState = state;
            txtiTunesState.SetResourceReference(TextBlock.TextProperty, "iTunesFix_iTunesState_" + state);
            // Normal and HasInstalled both count as good and get the normal colour; every other
            // state gets the abnormal one.
            txtiTunesState.SetResourceReference(TextBlock.ForegroundProperty, state == FixState.Normal || state == FixState.HasInstalled
                ? ResourceHelper.RK_iTunesCheckState_Normal_Foreground : ResourceHelper.RK_iTunesCheckedState_AbNormal_Foreground);
        }

        private static void SetButtonState(Button button, string keyPrefix, ButtonState state)
        {
            button.SetResourceReference(ContentProperty, keyPrefix + state);
            // Only Normal leaves the button clickable; Ing and Ed both disable it, so the same
            // work cannot be started twice while it runs or after it succeeded.
            button.IsEnabled = state == ButtonState.Normal;
        }

        private void ShowMessage(MessageBoxType type, string key)
        {
            gridMessage.Visibility = Visibility.Visible;
            // MessageBoxType.None shows the message with neither the success nor the warning grid,
            // as used for progress texts.
            gridSuccess.Visibility = type == MessageBoxType.Ok ? Visibility.Visible : Visibility.Collapsed;
            gridWarn.Visibility = type == MessageBoxType.Warn ? Visibility.Visible : Visibility.Collapsed;
            txtMessage.SetResourceReference(TextBlock.TextProperty, key);
        }

        private async void RepairButton_Click(object sender, RoutedEventArgs e)
        {
            SetButtonState(btnRepair, "iTunesFix_Btn_Repair_", ButtonState.Ing);
            SetDriverState(DriverState.IsFixing);
            int result;
            try
            {
                // ReInstallDriver runs on a pool thread so the window stays responsive; an
                // exception from it is logged and handled as the failing result -1.
                result = await Task.Run(() => iTunesFixHelper.ReInstallDriver());
            }
            catch (Exception ex)
            {
                iTunesFixHelper.WriteLog("ReInstallDriver Exception" + ex.Message);
                result = -1;
            }
            iTunesFixHelper.WriteLog("ReInstallDriver result " + result);
            // The repair library answers 0 when the driver was reinstalled.
            if (result == 0)
            {
                SetDriverState(DriverState.Normal);
                SetButtonState(btnRepair, "iTunesFix_Btn_Repair_", ButtonState.Ed);
                ShowMessage(MessageBoxType.Ok, "iTunesFix_Msg_FixSuccess");
                btnRestart.Visibility = Visibility.Visible;
                iTunesFixHelper.FixSuccess();
            }
            else
            {
                SetDriverState(DriverState.FixFailed);
                // Back to Normal so the user can try again.
                SetButtonState(btnRepair, "iTunesFix_Btn_Repair_", ButtonState.Normal);
                ShowMessage(MessageBoxType.Warn, "iTunesFix_Msg_FixFailed");
            }
        }

        private async void iTunesButton_Click(object sender, RoutedEventArgs e)
        {
            SetButtonState(btniTunes, "iTunesFix_Btn_iTunes_", ButtonState.Ing);
            ShowMessage(MessageBoxType.None, "iTunesFix_Download_" + DownLoadState.IsDownloading);
            // The installer is saved in the user's temp folder under the name ResourceHelper
            // gives, and the same path is later run as the installer.
            string filePath = Path.Combine(Path.GetTempPath(), ResourceHelper.GetiTunesSaveFileName());
            DownLoadState downLoadState = await Task.Run(() => DownloadiTunes(filePath));
            // Any other state shows the message keyed by its name, e.g.
            // iTunesFix_Download_DownloadFailed, and re-enables the button.
            if (downLoadState != DownLoadState.DownloadSuccess)
            {
                SetButtonState(btniTunes, "iTunesFix_Btn_iTunes_", ButtonState.Normal);
                ShowMessage(MessageBoxType.Warn, "iTunesFix_Download_" + downLoadState);
                return;
            }
            SetiTunesState(FixState.IsInstalling);
            ShowMessage(MessageBoxType.None, "iTunesFix_iTunesState_" + FixState.IsInstalling);
            // InstalliTunes blocks until the installer exits, so it too runs on a pool thread.
            if (await Task.Run(() => InstalliTunes(filePath)))
            {
                SetiTunesState(FixState.HasInstalled);
                SetButtonState(btniTunes, "iTunesFix_Btn_iTunes_", ButtonState.Ed);
                // The host asks for the guide to finish the installation with a restart.
                if (iTunesFixHelper.IsShouldInsComplete)
                {
                    ShowMessage(MessageBoxType.Ok, "iTunesFix_Msg_InstallComplete");
                    btnRestart.Visibility = Visibility.Visible;
                }
                else
                {
                    ShowMessage(MessageBoxType.Ok, "iTunesFix_Msg_Installed");
                }
            }
            else
            {
                SetiTunesState(FixState.AbNormal);
                SetButtonState(btniTunes, "iTunesFix_Btn_iTunes_", ButtonState.Normal);
                ShowMessage(MessageBoxType.Warn, "iTunesFix_Msg_InstallFailed");
            }
        }

        private static DownLoadState DownloadiTunes(string filePath)
        {
            string url = ResourceHelper.GetiTunesDownLoadUrl();
            IDownload downloader = iTunesFixHelper.iTunesDownloader;
            // Both a URL and the host's downloader are needed; either one missing fails the step
            // at once.
            if (string.IsNullOrEmpty(url) || downloader == null)
            {
                iTunesFixHelper.WriteLog("DownloadiTunes: no download url or no downloader (Init not called)");
                return DownLoadState.DownloadFailed;
            }
            try
            {
                // A false answer and an exception from the downloader both become DownloadFailed,
                // so the caller never sees an exception.
                return downloader.DownloadFile(url, filePath) ? DownLoadState.DownloadSuccess : DownLoadState.DownloadFailed;
            }
            catch (Exception ex)
            {
                iTunesFixHelper.WriteLog("DownloadiTunes Exception" + ex.Message);
                return DownLoadState.DownloadFailed;
            }
        }

        private static bool InstalliTunes(string filePath)
        {
            try
            {
                // UseShellExecute lets the shell start the downloaded file; the call waits for it
                // to exit and counts only exit code 0 as success, any exception as failure.
                using (var process = Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true }))
                {
                    process.WaitForExit();
                    iTunesFixHelper.WriteLog("InstalliTunes exit code " + process.ExitCode);
                    return process.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                iTunesFixHelper.WriteLog("InstalliTunes Exception" + ex.Message);
                return false;
            }
        }

        private void RestartButton_Click(object sender, RoutedEventArgs e)
        {
            iTunesFixHelper.ResetWinSock();
            iTunesFixHelper.ReStartApp();
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void MinButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
