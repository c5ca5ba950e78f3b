/*
 * Public entry point through which a host application configures and opens the repair window. The
 * host calls Init with a downloader, can restyle the window through setters that forward to
 * ResourceHelper.ResetResource, subscribes to FixSuccessAction and RestartAction, and then calls
 * ShowiTunesFixWindow. That call sets the product name and language resources before showing a
 * modal MainWindow. Other members pass requests to one shared iTunesRepairManager or the shared
 * log helper, or raise the host's events.
 */
using iTunesRepairCLR;
using iTunesRepairCommon.Helpers;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using TS.Base.Download;
using TS.Common.Helper;

namespace iTunesRepairCommon.Helpers
{
    public class iTunesFixHelper
    {
        /// <summary>
        /// ga事件回调
        /// </summary>
        public static Action<string, string, string> iTunesFixGAAction;

        public static event Action FixSuccessAction;

        public static event Action RestartAction;

        /// <summary>
        /// Set again on each ShowiTunesFixWindow call from its isInsComplete argument.
        /// </summary>
        internal static bool IsShouldInsComplete { get; private set; } = false;

        /// <summary>
        /// Holds the MainWindow that was shown last, not the owner window passed in by the host.
        /// </summary>
        internal static Window OwnerWin = null;

        internal static IDownload iTunesDownloader { get; private set; }

        /// <summary>
        /// One manager instance, created with the class, serves every static call below.
        /// </summary>
        private static iTunesRepairManager manager = new iTunesRepairManager();

        public static void Init(IDownload downloader)
        {
            iTunesDownloader = downloader;
        }

        public static void SetButtonBackground(Brush brush)
        {
            ResourceHelper.ResetResource(ResourceHelper.RK_ButtonBackground, brush);
        }

        public static void SetButtonForeground(Brush brush)
        {
            ResourceHelper.ResetResource(ResourceHelper.RK_ButtonForeground, brush);
        }

        public static void SetCloseMinButtonForeground(Brush brush)
        {
            ResourceHelper.ResetResource(ResourceHelper.PK_CloseMinForeground, brush);
        }

        public static void SetiTunesCheckedStateNormalForeground(Brush brush)
        {
            ResourceHelper.ResetResource(ResourceHelper.RK_iTunesCheckState_Normal_Foreground, brush);
        }

        public static void SetiTunesCheckedStateAbNormalForeground(Brush brush)
        {
            ResourceHelper.ResetResource(ResourceHelper.RK_iTunesCheckedState_AbNormal_Foreground, brush);
        }

        /// <summary>
        /// The integer gives a uniform CornerRadius; e.g. 4 rounds all four corners by 4.
        /// </summary>
        public static void SetButtonCornerRadius(int value)
        {
            ResourceHelper.ResetResource(ResourceHelper.RK_ButtonCornerRadius, new CornerRadius(value));
        }

        public static void SetWindowCornerRadius(int value)
        {
            ResourceHelper.ResetResource(ResourceHelper.RK_WindowCornerRadius, new CornerRadius(value));
        }

        public static void SetTitleBarHeight(double value)
        {
            ResourceHelper.ResetResource(ResourceHelper.RK_TitleBarHeight, value);
        }

        public static bool IsInstalledVCRuntime()
        {
            return manager.CheckSoftwareIsInstall("Microsoft Visual C++ 2015-2019");
        }

        /// <summary>
        /// Passes isNeedCheckDriver through and returns the manager's int result unchanged.
        /// </summary>
        public static int ReInstallDriver(bool isNeedCheckDriver = true)
        {
            return manager.ReinstallAppleDrive(isNeedCheckDriver);
        }

        internal static void WriteLog(string message)
        {
            iTunesRepairShared.Helpers.LogHelper.WriteLog(message);
            return;
        }

        internal static void FixSuccess()
        {
            FixSuccessAction?.Invoke();
        }

        /// <summary>
        /// Only raises RestartAction; any reset work is left to the subscribed host.
        /// </summary>
        internal static void ResetWinSock()
        {
            RestartAction?.Invoke();
        }

        /// <summary>
        /// Starts a new process from the resource assembly's location with the argument "restart".
        /// It then shuts the current application down even when the start failed, in which case the
        /// failure is only logged.
        /// </summary>
        internal static void ReStartApp()
        {
            string appName = Application.ResourceAssembly.Location;

            try
            {
                Process.Start(new ProcessStartInfo(appName) { Arguments = "restart", UseShellExecute = false });
            }
            catch (Exception ex)
            {
                iTunesFixHelper.WriteLog("ReStartApp Exception" + ex.Message);
            }
            Application.Current.Shutdown();
        }

        /// <summary>
        /// 显示ITunesFix窗口
        /// </summary>
        /// <param name="ownerWin">父窗口</param>
        /// <param name="culture">语言</param>
        /// <param name="productName">产品名称</param>
        /// <param name="isInsComplete">是否需要iTunes安装完成引导</param>
        public static void ShowiTunesFixWindow(Window ownerWin, CultureInfo culture, string productName = "", bool isInsComplete = false)
        {
            // Product name and language resources are written before the window is fetched, so
            // they are in place when it shows; ShowDialog blocks until the window closes, and
            // Owner is set only when a host window is given.
            GAHelper.OniTunesFixGAAction("DriveRepair", "open_repair_module", "");
            IsShouldInsComplete = isInsComplete;
            ResourceHelper.SetProductName(productName);
            ResourceHelper.InitXamlLanguageResource(culture);
            MainWindow win = MainWindow.GetInstance(ownerWin);
            OwnerWin = win;
            if (ownerWin != null)
            {
                win.Owner = ownerWin;
            }
            win.ShowDialog();
        }
    }
}
