/*
 * Hosts a web browser in the view and switches panels as a page loads. OpenUrl shows the loading
 * panel and starts timing. The success handler then reveals the browser, or the error handler
 * shows the error panel. Whichever result comes first in this view's lifetime reports the load
 * time in whole seconds to analytics. Script calls routed through the base class reach the loaded
 * page's document.
 */
using CommonRegister.Helpers;
using CommonRegister.Web;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;

namespace CommonRegister.Views.ViewControls
{
    /// <summary>
    /// BrowserView.xaml 的交互逻辑
    /// </summary>
    public partial class BrowserView : BrowserViewBase
    {
        //////////////////////////////////////////////////////////////////////////
        protected DateTime _beginLoad;
        /// <summary>
        /// Set by whichever navigation handler runs first and never cleared, so later loads,
        /// including refreshes, are not reported.
        /// </summary>
        protected bool _gaUploadFlag ;

        /// <summary>
        /// webHeight sets the height of the web area, 477 by default. objForScript is handed to the
        /// browser as its scripting object.
        /// </summary>
        public BrowserView(object objForScript = null, double webHeight = 477)
        {
            InitializeComponent();
            this.gridWeb.Height = webHeight;
            this.browser.ObjectForScripting = objForScript;
            this.browser.NavigateError += Browser_NavigateError;
            this.browser.NavigateSuccess += Browser_NavigateSuccess;
        }

        //////////////////////////////////////////////////////////////////////////
        #region 公共方法

        public override void OpenUrl(string url)
        {
            // Start time for the duration reported by the handlers. The integer cast truncates, so
            // a 2.7 second load is reported as "2".
            _beginLoad = DateTime.Now;
            _url = url;
            // The loading panel stays up and the browser and error panel stay hidden until one of
            // the navigation handlers responds.
            browserHost.Visibility = Visibility.Hidden;
            gridNavigating.Visibility = Visibility.Visible;
            gridNavigateError.Visibility = Visibility.Hidden;
            this.browser.Reset();
            this.browser.Url = new System.Uri(url, UriKind.RelativeOrAbsolute);
        }

        protected override void BrowserInvokeScript(string scriptName, object[] param)
        {
            this.browser.Document.InvokeScript(scriptName, param);
        }

        #endregion
        //////////////////////////////////////////////////////////////////////////
        #region 私有方法

        private void Browser_NavigateSuccess(object sender, DocumentCompleteEventArgs e)
        {
            // Any exception from analytics reporting is swallowed, so the browser is still shown.
            try
            {
                if (!_gaUploadFlag)
                {
                    _gaUploadFlag = true;
                    var totalSec = (int)((DateTime.Now - _beginLoad).TotalSeconds);
                    CommonUrlAction.OnGACollect("BuyFunction_CN", "H5PageLoadSuccess", string.Format("{0}", totalSec));
                }
            }
            catch { }

            // Only the browser host is changed, through the dispatcher. The loading panel keeps
            // the visibility OpenUrl gave it.
            this.Dispatcher.Invoke(() =>
            {
                this.browserHost.Visibility = Visibility.Visible;
            });
        }

        private void Browser_NavigateError(object sender, WebBrowserNavigateErrorEventArgs e)
        {
            try
            {
                if (!_gaUploadFlag)
                {
                    _gaUploadFlag = true;
                    var totalSec = (int)((DateTime.Now - _beginLoad).TotalSeconds);
                    CommonUrlAction.OnGACollect("BuyFunction_CN", "H5PageLoadFailed", string.Format("{0}", totalSec));
                }
            }
            catch { }

            // Error state: the browser and loading panel are hidden and the error panel and its
            // image are shown. The refresh button reopens the stored URL.
            browserHost.Visibility = Visibility.Hidden;
            gridNavigating.Visibility = Visibility.Hidden;
            gridNavigateError.Visibility = Visibility.Visible;
            imgError.Visibility = Visibility.Visible;
        }


        #endregion
    }
}
