/*
 * Base for views that host a web page. It keeps the last URL so a refresh can reopen it, and it
 * marshals script calls onto the UI thread before handing them to a subclass hook. It also opens
 * the buy and support links, then runs an optional analytics callback for each.
 */
using CommonRegister.Helpers;
using CommonRegister.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;

namespace CommonRegister.Views.ViewControls
{
    public class BrowserViewBase : ViewControlBase
    {
        //////////////////////////////////////////////////////////////////////////
        protected string _url;

        public Action ActionGABuy { get; set; }
        public Action ActionGASupport { get; set; }

        //////////////////////////////////////////////////////////////////////////

        protected override void OnViewLoad(object sender)
        {
            base.OnViewLoad(sender);
            // ParentWindow is set by ViewControlBase before this runs. If the host is not a
            // DialogBase it is null, and the exception is logged by the base load handler.
            this.ParentWindow.ShowCloseWindow = false;
        }

        public virtual void OpenUrl(string url)
        {
        }

        /// <summary>
        /// Dispatcher.Invoke blocks the caller until the script has run on the UI thread, so this
        /// can be called from any thread.
        /// </summary>
        public void InvokeScript(string scriptName, params object[] param)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.BrowserInvokeScript(scriptName, param);
            });
        }

        protected virtual void BrowserInvokeScript(string scriptName, object[] param)
        {
        }


        //////////////////////////////////////////////////////////////////////////
        #region 事件回调


        protected void ButtonRefresh_Click(object sender, RoutedEventArgs e)
        {
            // _url is only ever set by a subclass's OpenUrl. The base OpenUrl is empty, so a
            // refresh does nothing without an override.
            this.OpenUrl(_url);
        }
       
        protected void TextBlock_Buy_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CommonUrlAction.OnOfficalBuyProduct(EnumBuyType.WebBrowser);
            ActionGABuy?.Invoke();
        }

        protected void TextBlock_Support_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CommonUrlAction.OnSupport();
            ActionGASupport?.Invoke();
        }
        #endregion
    }
}
