/*
 * Starts the iTunes repair library with a WebClient-based downloader, opens its repair window in
 * the current UI culture, and shuts down once that call returns.
 */
using iTunesRepairCommon.Helpers;
using System.Globalization;
using System.Net;
using System.Windows;
using TS.Base.Download;

namespace iTunesRepairCommonExample
{
    /// <summary>
    /// The host's part and no more: hands the library a downloader, then opens the repair window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            iTunesFixHelper.Init(new WebClientDownload());
            iTunesFixHelper.ShowiTunesFixWindow(null, CultureInfo.CurrentUICulture, "iTunesRepairCommon Example");
            Shutdown();
        }

        private class WebClientDownload : IDownload
        {
            public bool DownloadFile(string url, string filePath)
            {
                // |= adds TLS 1.2 without dropping other protocols; a failed download throws
                // rather than returning false, and DownloadiTunes turns that into DownloadFailed.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                using (var client = new WebClient())
                {
                    client.DownloadFile(url, filePath);
                }
                return true;
            }
        }
    }
}
