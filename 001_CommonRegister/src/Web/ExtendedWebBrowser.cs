using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace CommonRegister.Web
{
    public class DocumentCompleteEventArgs : EventArgs
    {
    }

    public class WebBrowserNavigateErrorEventArgs : EventArgs
    {
    }

    /// <summary>
    /// WinForms browser that reports whether a page loaded or the engine showed its error page.
    /// </summary>
    public class ExtendedWebBrowser : WebBrowser
    {
        public event EventHandler<WebBrowserNavigateErrorEventArgs> NavigateError;
        public event EventHandler<DocumentCompleteEventArgs> NavigateSuccess;

        public ExtendedWebBrowser()
        {
            ScriptErrorsSuppressed = true;
            DocumentCompleted += (s, e) =>
            {
                if (e.Url.Scheme == "res")
                {
                    NavigateError?.Invoke(this, new WebBrowserNavigateErrorEventArgs());
                }
                else if (e.Url.Scheme != "about")
                {
                    NavigateSuccess?.Invoke(this, new DocumentCompleteEventArgs());
                }
            };
        }

        /// <summary>
        /// Makes the embedded engine render in IE11 mode for this program (per-user setting).
        /// </summary>
        public static void SetBrowserEmulation()
        {
            string exeName = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION"))
            {
                key.SetValue(exeName, 11001, RegistryValueKind.DWord);
            }
        }

        /// <summary>Stops what the previous navigation left running.</summary>
        public void Reset()
        {
            Stop();
        }
    }
}
