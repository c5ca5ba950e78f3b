/*
 * Static helper that the host application calls for account-based registration: it works out the
 * account API domain, reads cached login data from the registry, opens the purchase page and the
 * logon or account dialogs, and checks per-account device limits. Most members forward to the
 * shared LogonViewModel taken from ViewModelLocator, so login state, user info and device results
 * live there and not in this class. The environment checks and the registry cache read their
 * sources on demand. The purchase flow opens an embedded browser whose script callbacks run
 * registration on a background task and report the result back to the page.
 */
using CommonRegister.HelpersInternal;
using CommonRegister.Models.HttpJsons;
using CommonRegister.ViewModels.NewRegister;
using CommonRegister.Views.ViewControls;
using DllWrapper.Register;
using DllWrapper.Weblog;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using System.Windows;
using CommonRegister.Enums;
using ConvertHelper = CommonRegister.HelpersInternal.ConvertHelper;

namespace CommonRegister.Helpers
{
    public class NewRegisterBuyHelper
    {
        #region automatic logon
        /// <summary>
        /// Defaults to true and is changed only through SetAutoLogonOnLoginUserLoaded; this class
        /// stores the flag for other code to read.
        /// </summary>
        public static bool IsAutoLogonOnLoginUserLoaded { get; private set; } = true;
        /// <summary>
        /// When set, ShowRegister calls this instead of showing the built-in account view for a
        /// registered client, and passes ShowLogonView so the custom center can switch to the logon
        /// dialog.
        /// </summary>
        public static Action<Action> CustomAccountCenter { get; set; } = null;
        #endregion

        /// <summary>
        /// Runs once, before the first use of any static member, so resources are loaded before any
        /// view is built.
        /// </summary>
        static NewRegisterBuyHelper()
        {
            ResourceDictionaryHelper.Init();
            // The local is discarded; reading Instance is what matters, because it forces that
            // singleton to be created along with this class.
            var m = RegisterInteractivHelper.Instance;
        }

        /// <summary>
        /// The only window that CloseRegisterWin closes; it stays null until set from elsewhere in
        /// the assembly.
        /// </summary>
        internal static Window CurrentRegisterWin { get; set; }

        /// <summary>
        /// 当前客户端是否已经注册
        /// </summary>
        public static bool IsRegisted => ViewModelLocator.Instance.LogonViewModel.Model.IsRegisted;

        #region account  system domain
        /// <summary>
        /// Null until the first read; after that the result is cached for the life of the process,
        /// so the marker file is checked only once.
        /// </summary>
        protected static bool? _isTestEnv = null;
        public static bool IsTestEnv
        {
            get
            {
                if (_isTestEnv.HasValue)
                {
                    return _isTestEnv.Value;
                }
                // Caching false before the try means that a missing file, a version mismatch or
                // any exception all leave the result as false.
                _isTestEnv = false;
                try
                {
                    string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "actest");
                    if (File.Exists(file))
                    {
                        string c = File.ReadAllText(file);
                        // The expected content is the AES encryption of CommonRegister.dll's file
                        // version, so the marker only matches the build it was made for.
                        string d = FileVersionInfo.GetVersionInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CommonRegister.dll")).FileVersion;
                        string t = ConvertHelper.AesEncrypt(d, "<AES_KEY>", "<AES_IV>");
                        if (c == t)
                        {
                            _isTestEnv = true;
                        }
                    }
                }
                catch { }
                return _isTestEnv.Value;
            }
        }

        /// <summary>
        /// Cached the same way as _isTestEnv and read from the same marker file.
        /// </summary>
        protected static bool? _isStageEnv = null;
        internal static bool IsStageEnv
        {
            get
            {
                if (_isStageEnv.HasValue)
                {
                    return _isStageEnv.Value;
                }
                _isStageEnv = false;
                try
                {
                    string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "actest");
                    if (File.Exists(file))
                    {
                        string c = File.ReadAllText(file);
                        string d = FileVersionInfo.GetVersionInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CommonRegister.dll")).FileVersion;
                        // The stage marker is the test marker plus "-Stage". One file can match
                        // only one of the two, so test and stage are never both true.
                        string t = ConvertHelper.AesEncrypt(d, "<AES_KEY>", "<AES_IV>") + "-Stage";
                        if (c == t)
                        {
                            _isStageEnv = true;
                        }
                    }
                }
                catch { }
                return _isStageEnv.Value;
            }
        }

        public static readonly string OutsideDomain = "https://account.vendor.example";
        public static readonly string CnDomain = "https://account-cn.vendor.example";
        protected static string _accountDomain = string.Empty;
        /// <summary>
        /// Test takes precedence over stage. The stored value set by callers is returned only when
        /// neither marker matches, and it is an empty string until something assigns it.
        /// </summary>
        public static string AccountDomain
        {
            get
            {
                if (IsTestEnv)
                {
                    return "https://account-test-api.vendor.example";
                }
                if (IsStageEnv)
                {
                    return "https://account-stage-api.vendor.example";
                }
                return _accountDomain;
            }
            set
            {
                _accountDomain = value;
            }
        }

        #endregion

        #region Login user

        public static LogonResponseData UserInfo => ViewModelLocator.Instance.LogonViewModel.Model.UserInfo;

        public static void AutoLogon()
        {
            ViewModelLocator.Instance.LogonViewModel.AutoLogon();
        }

        /// <summary>
        /// Returns null when nothing is cached, when the value does not decrypt, or when any step
        /// throws; a thrown exception is logged before returning.
        /// </summary>
        public static LogonResponseData GetCachedUserInfoFromRegedit()
        {
            try
            {
                string str = RegEditHelper.GetRegistryData(RegEditHelper.ProductInfoPath, RegEditHelper.ReginfoKey);
                if (string.IsNullOrWhiteSpace(str))
                {
                    // Retry with the key path rebuilt by decoding its UTF-8 bytes in the system
                    // default code page, so a path that was stored under that encoding is still
                    // found.
                    str = RegEditHelper.GetRegistryData(System.Text.Encoding.Default.GetString(System.Text.Encoding.UTF8.GetBytes(RegEditHelper.ProductInfoPath)), RegEditHelper.ReginfoKey);
                }

                if (string.IsNullOrWhiteSpace(str))
                {
                    return null;
                }
                // A value that comes back unchanged from Decrypt is treated as not encrypted, so
                // null is returned instead of deserializing it.
                if(CommonRegister.HelpersInternal.ConvertHelper.Decrypt(str) == str)
                {
                    return null;
                }
                return CommonRegister.HelpersInternal.ConvertHelper.DecrypteObject<LogonResponseData>(str);
            }
            catch (Exception e)
            {
                LogHelper.WriteExceptionLog("GetCachedUserInfoFromRegedit", e);
            }
            return null;
        }

        #endregion

        #region LogonViewModel

        public static void SetAutoLogonOnLoginUserLoaded(bool enable)
        {
            IsAutoLogonOnLoginUserLoaded = enable;
        }

        public static void LogoutAndClearAccountInfo()
        {
            ViewModelLocator.Instance.LogonViewModel.LogoutAndClearAccountInfo();
        }

        /// <summary>
        /// Shorthand for the shared view model. Public members here use either this or the full
        /// ViewModelLocator path, and both reach the same object.
        /// </summary>
        private static LogonViewModel LogonViewModel => ViewModelLocator.Instance.LogonViewModel;

        #endregion

        #region Show web interface

        /// <summary>
        ///  product_purchase_page
        /// </summary>
        /// <param name="url"></param>
        /// <param name="owner"></param>
        /// <param name="webHeight"></param>
        /// <param name="registerFun"></param>
        /// <param name="checkRegister"></param>
        private static void ShowBrowser(string url, Window owner, double webHeight, Func<string, string, bool> registerFun, Action<Window> checkRegister = null)
        {
            // Stays true when the dialog opens and closes normally; the catch sets it to false,
            // and that is the only case in which the fallback below runs.
            bool isSystemError = true;

            try
            {
                CommonRegister.Web.ExtendedWebBrowser.SetBrowserEmulation();

                LogHelper.WriteLog("ShowCNBuy website:url=" + url);

                Web.JSObj.BuyObjForScript objForScript = new Web.JSObj.BuyObjForScript();
                CommonRegister.Views.ViewControls.BrowserViewBase win = new CommonRegister.Views.ViewControls.BrowserView(objForScript, webHeight);
                // Called from page script with the order JSON. Registration runs on a background
                // task so the script call returns at once; the page is then told the boolean
                // result through "activeState".
                objForScript.ActionGetOrderInfo = new Action<string>((s) =>
                {
                    OrderInfoJson orderinfo = ConvertHelper.DeserializeObject<OrderInfoJson>(s);
                    Task.Factory.StartNew(new Action(() =>
                    {
                        try
                        {
                            LogHelper.WriteLog("CNBuy get order info");
                            // If the JSON does not deserialize, orderinfo is null, this line
                            // throws, and the catch below logs the error, so the page never
                            // receives "activeState".
                            bool res = registerFun(orderinfo.Email, orderinfo.Code);
                            LogHelper.WriteLog($"CNBuy register result:{res}");
                            if (res)
                            {
                                CommonUrlAction.OnRegisterStateChanged(DllWrapper.Register.RegisterResult.success, null);
                                CommonUrlAction.OnRegisterSuccessNaviWebUrl();
                                CommonUrlAction.OnGACollect("BuyFunction_CN", "ProductAutoRegisteredSuc", "");

                                // Runs only after a successful registration; the legacy flow
                                // passes a register-state check here, and the new account flow
                                // passes none.
                                checkRegister?.Invoke(owner);
                            }
                            else
                            {
                                CommonUrlAction.OnGACollect("BuyFunction_CN", "AutoRegistFailedOnH5Page", "ProgramIssues");
                            }
                            win.InvokeScript("activeState", res);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteExceptionLog("ShowCNBuy Register", ex);
                        }
                    }));
                });
                objForScript.ActionGetAgreementUrl = new Action<string>(agreementUrl =>
                {
                    CommonUrlAction.OnOpenBrowser(agreementUrl);
                });
                win.ActionGABuy = new Action(() =>
                {
                    CommonUrlAction.OnGACollect("BuyFunction_CN", "WebSiteUrlClicks", "");
                });
                win.ActionGASupport = new Action(() =>
                {
                    CommonUrlAction.OnGACollect("BuyFunction_CN", "OnlineServiceClicks", "");
                });
                win.OpenUrl(url);

                // 记录尝试
                CommonUrlAction.OnGACollect("BuyFunction_CN", "OpenBuyDialogTimes", "");
                // Blocks until the user closes the dialog, so the close event below is recorded
                // only after that.
                DialogHelper.ShowNoTransparencyDialog(win, 675, "产品购买");
                // 记录关闭
                CommonUrlAction.OnGACollect("BuyFunction_CN", "CloseBuyDialogTimes", "");
            }
            catch (Exception ex)
            {
                LogHelper.WriteExceptionLog("ShowCNBuy", ex);
                isSystemError = false;
            }
            if (!isSystemError)
            {
                try
                {
                    // The fallback reports the OS caption plus "_64" or "_32". With several
                    // instances the last caption wins, and a WMI failure reports an empty label
                    // instead.
                    ManagementClass mc = new ManagementClass("Win32_OperatingSystem");
                    ManagementObjectCollection moc = mc.GetInstances();
                    string osName = string.Empty;
                    foreach (ManagementObject mo in moc)
                    {
                        osName = mo["Caption"]?.ToString();
                    }
                    if (Environment.Is64BitOperatingSystem)
                    {
                        osName += "_64"; //操作系统是64位的异常
                    }
                    else
                    {
                        osName += "_32"; //操作系统是32位的异常
                    }
                    CommonUrlAction.OnGACollect("BuyFunction_CN", "OpenBuyDialogFailed", osName);
                }
                catch { CommonUrlAction.OnGACollect("BuyFunction_CN", "OpenBuyDialogFailed", ""); }
                // Whether or not the report succeeded, the purchase page is then opened in the
                // external browser instead.
                CommonUrlAction.OnOpenBrowser(url);
            }
        }

        /// <summary>
        ///  使用新的账号体系来自动注册
        /// </summary>
        /// <param name="email"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public static bool AotoRegisterAccountSystem(string email, string code)
        {
            // Success means the view model returned 0; any other code counts as failure.
            return ViewModelLocator.Instance.LogonViewModel.LogonOnBuyCN(email, code) == 0;
        }
        /// <summary>
        /// 显示中国CN购买界面
        /// </summary>
        /// <param name="url"></param>
        /// <param name="owner"></param>
        public static void ShowCNBuy(string url, Window owner, bool isNewAccountSystem = false, double webHeight = 477)
        {
            // An optional SP.dat next to the executable can add an adid parameter. For each line,
            // the text between the last '_' and the last '.' is used. For example, the line
            // "setup_1234.exe" gives adid 1234, which is appended as "?adid=1234", or as
            // "&adid=1234" when the url already has a query.
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SP.dat");
            if (File.Exists(file))
            {
                string[] lines = File.ReadAllLines(file, System.Text.Encoding.UTF8);
                foreach (string l in lines)
                {
                    int spindex = l.LastIndexOf("_");
                    int pdindex = l.LastIndexOf(".");
                    if (spindex != -1 && pdindex != -1 && pdindex > spindex)
                    {
                        string adid = l.Substring(spindex + 1, pdindex - spindex - 1);
                        if (!string.IsNullOrWhiteSpace(adid))
                        {
                            if (url.IndexOf("?") != -1)
                            {
                                url = url + "&adid=" + adid;
                                // Only the first line that yields a non-empty adid is used.
                                break;
                            }
                            else
                            {
                                url = url + "?adid=" + adid;
                                break;
                            }
                        }
                    }
                }
            }
            // The new account system registers through LogonOnBuyCN and has no follow-up check.
            // The legacy path registers through Weblog and then checks the register state against
            // the current culture and product name.
            if (isNewAccountSystem)
            {
                ShowBrowser(url, owner, webHeight, AotoRegisterAccountSystem);
                return;
            }

            ShowBrowser(url, owner, webHeight, new Weblog().Register, (window) =>
            {
                RegisterHelper.AutoCheckRegisterState(ResourceDictionaryHelper.CurrentCulture,
                        ResourceDictionaryHelper.ProductInfo.ProductName, window);
            });
        }

        #endregion

        #region Show account center

        /// <summary>
        /// 显示账户信息
        /// </summary>
        public static void ShowRegister()
        {
            if (IsRegisted)
            {
                if (CustomAccountCenter == null)
                {
                    ShowAccountCenterView();
                }
                else
                {
                    CustomAccountCenter(new Action(ShowLogonView));
                }
            }
            else
            {
                ShowLogonView();
            }
        }

        /// <summary>
        /// Prefills email and code and turns on auto-fill before opening the logon dialog. Unlike
        /// the other overload, it ignores CustomAccountCenter when the client is already
        /// registered.
        /// </summary>
        public static void ShowRegister(string mail, string code)
        {
            if (IsRegisted)
            {
                ShowAccountCenterView();
            }
            else
            {
                // The dialog is 700 high when a logon banner resource exists and 500 without one.
                double bannerH = ResourceDictionaryHelper.LogonBanner != null ? 700 : 500;
                ViewModelLocator.Instance.LogonViewModel.Email = mail;
                ViewModelLocator.Instance.LogonViewModel.Code = code;
                ViewModelLocator.Instance.LogonViewModel.IsAutoFill = true;
                DialogHelper.ShowSingtonDialog(new LogonView(), bannerH, "");
            }
        }

        internal static void ShowLogonView()
        {
            // Hides the success panel and clears email and code, so the dialog does not show
            // values left from an earlier prefilled or successful logon.
            LogonViewModel.RegisterSuccessVisible = Visibility.Collapsed;
            double bannerH = ResourceDictionaryHelper.LogonBanner != null ? 700 : 500;
            ViewModelLocator.Instance.LogonViewModel.Email = string.Empty;
            ViewModelLocator.Instance.LogonViewModel.Code = string.Empty;
            DialogHelper.ShowSingtonDialog(new LogonView(), bannerH, "");
        }

        internal static void ShowAccountCenterView()
        {
            DialogHelper.ShowSingtonDialog(new AccountView(), 700, "");
        }

        #endregion

        #region CloseRegisterWin

        /// <summary>
        /// Exceptions from closing the window are swallowed, so callers can call this whether or
        /// not a register window is open.
        /// </summary>
        public static void CloseRegisterWin()
        {
            try
            {
                CurrentRegisterWin?.Close();
            }
            catch { }
        }

        #endregion       

        #region Device id / Device limit method

        /// <summary>
        /// Without a logged-in user this returns VertifyFailed and does not call the view model.
        /// </summary>
        public static EnumResultType AddUsedTimes(int times = 1)
        {
            if(UserInfo == null)
            {
                return EnumResultType.VertifyFailed;
            }
            return ViewModelLocator.Instance.LogonViewModel.AddUsedTimes(times);
        }

        /// <summary>
        /// Returns true with no logged-in user. Only IDs not yet listed for the account are
        /// registered. For example, with deviceids {A,B} and existing {A}, only B is sent. If
        /// nothing is new, it returns false without a call; otherwise it returns true when
        /// registration returns a non-zero code.
        /// </summary>
        public static bool IsExceedDeviceLimit(string[] deviceids)
        {
            if(UserInfo == null)
            {
                return true;
            }
            string[] devices = LogonViewModel.QueryDevices();
            string[] newdevices = deviceids.Except(devices).ToArray();
            if(newdevices.Length == 0)
            {
                return false;
            }
            int ret = ViewModelLocator.Instance.LogonViewModel.RegisterDevices(newdevices);
            return ret != 0;
        }

        /// <summary>
        /// Queries the device list from the view model on every call and does an exact,
        /// case-sensitive match.
        /// </summary>
        public static bool ExistDeviceID(string deviceid)
        {
            string[] devices = LogonViewModel.QueryDevices();
            bool res = false;
            if (devices.Contains(deviceid))
            {
                res = true;
            }
            return res;
        }

        /// <summary>
        /// True only when the account has at least one device and every listed device appears in
        /// the argument. For example, existing {A} with argument {A,B} gives true, and existing
        /// {A,C} with argument {A} gives false.
        /// </summary>
        public static bool ExistDevicesID(string[] devices)
        {
            bool res = false;
            string[] existDevices = LogonViewModel.QueryDevices();
            if(existDevices.Count() != 0 && existDevices.Except(devices).ToArray().Count() == 0)
            {
                res = true;
            }
            return res;
        }

        public static void ShowDeviceLimitDialog()
        {
            // The code comes from the last device registration stored on the model.
            int errCode = LogonViewModel.Model.RegisterDeviceResult;
            LogHelper.WriteLog($"ShowDeviceLimitDialog:Status={(EnumResultType)errCode}:{errCode}");

            // A code of 0 is treated as 200016, so it shows the device-limit message with buy and
            // change-account choices.
            if (errCode == 0) errCode = 200016;
            string title = ""; string button1Text = CommonRegister.HelpersInternal.ViewHelper.GetResource("ComRg_Text_OK"); string button2Text = "";
            if (errCode == 200016)
            {
                title = CommonRegister.HelpersInternal.ViewHelper.GetResource("ComRg_Text_The_current_registration_has_exceeded_the_maximum_device");
                button2Text = CommonRegister.HelpersInternal.ViewHelper.GetResource("ComRg_Text_chage_account");
                button1Text = CommonRegister.HelpersInternal.ViewHelper.GetResource("ComRg_Text_Buy_Now");
            }
            else if (errCode == 200006)
            {
                title = CommonRegister.HelpersInternal.ViewHelper.GetResource("ComRg_Text_Network_abnormal_Please_make_sure_your_network_is_");
            }
            else
            {
                title = CommonRegister.HelpersInternal.ViewHelper.GetResource("ComRg_Text_Your_login_has_expired_Please_log_in_again_");
            }

            MessageBoxView msgView = new MessageBoxView(title, button1Text, button2Text);

            // Blocks until the message box closes; DialogResult is read afterwards, and null means
            // the box was closed without choosing a button.
            DialogHelper.ShowDialog(msgView, 522);

            if (errCode == 200016)
            {

                CommonUrlAction.OnGACollect("DialogOfDeviceLimited", "CloseDialogOfDeviceLimited", "");
                // In the device-limit case, false opens the logon dialog to change account, true
                // starts the official purchase, and null only logs the close.
                if (false == msgView.DialogResult)
                {
                    CommonUrlAction.OnGACollect("DialogOfDeviceLimited", "ChangeAccountClicks", "");
                    ShowLogonView();
                }
                else if (true == msgView.DialogResult)
                {
                    CommonUrlAction.OnGACollect("DialogOfDeviceLimited", "BuyNowClicks", "");
                    CommonUrlAction.OnOfficalBuyProduct(EnumBuyType.Logon);

                }
            }
            else if (errCode == 200006)
            {
                CommonUrlAction.OnGACollect("DialogOfOtherError", "CloseDialogOfOtherError", "");
                if (true == msgView.DialogResult)
                {
                    CommonUrlAction.OnGACollect("DialogOfOtherError", "OKButtonClicks", "");
                }
            }
            else
            {
                // For any other code, confirming reopens the logon dialog so the user can log in
                // again.
                if (true == msgView.DialogResult)
                {
                    ShowLogonView();
                }
            }
        }
        #endregion

        #region

        /// <summary>
        /// Creates a new Weblog for each call and returns its result unchanged.
        /// </summary>
        public static WebPage CheckWebPageUrlOnStart()
        {
            return new Weblog().CheckWebPageUrlOnStart();
        }

        #endregion

        #region test api
        /// <summary>
        /// Returns null when there is no logged-in user or no access token; otherwise it refreshes
        /// using the cached token.
        /// </summary>
        public static LogonResponseData RefreshAuth()
        {
            if (LogonViewModel?.Model?.UserInfo == null || LogonViewModel?.Model?.UserInfo?.access_token == null)
            {
                return null;
            }
            return RefreshAuth(LogonViewModel.Model.UserInfo.access_token);
        }

        internal static LogonResponseData RefreshAuth(string token)
        {
            if (LogonViewModel?.Model?.UserInfo == null)
            {
                return null;
            }
            LogonResponseData res = null;
            // The result is whatever the callback has stored by the time GetInfo returns, and
            // stays null if the callback has not run by then.
            HttpClientHelper.GetInfo<LogonResponseData>(token, AccountApi.RefreshAuthApi, null, (responsejson) =>
            {
                res = responsejson;
                if (responsejson != null)
                {
                    try
                    {
                        // Only the auth field of the cached user is replaced, and only when it
                        // differs. An exception here, such as from a null cached auth, is
                        // swallowed and the response is still returned.
                        if (!LogonViewModel.Model.UserInfo.auth.Equals(responsejson.auth))
                        {
                            LogonViewModel.Model.UserInfo.auth = responsejson.auth;
                        }
                    }
                    catch { }
                }
            });
            return res;
        }

        /// <summary>
        /// Requires a logged-in user but sends the token it is given, which may differ from the
        /// cached one; the callback result is returned the same way as in RefreshAuth.
        /// </summary>
        public static AccountOrdersResponseData Orders(string token)
        {
            if (LogonViewModel?.Model?.UserInfo == null)
            {
                return null;
            }
            AccountOrdersResponseData res = null;
            HttpClientHelper.GetInfo<AccountOrdersResponseData>(token, AccountApi.OrdersApi, null, (responsejson) =>
            {
                res = responsejson;
            });
            return res;
        }

        /// <summary>
        /// Same pattern as Orders, but against the product-permissions endpoint.
        /// </summary>
        public static AccountPermissionsResponseData ProductsPermissions(string token)
        {
            if (LogonViewModel?.Model?.UserInfo == null)
            {
                return null;
            }
            AccountPermissionsResponseData res = null;
            HttpClientHelper.GetInfo<AccountPermissionsResponseData>(token, AccountApi.ProductsPermissionsApi, null, (responsejson) =>
            {
                res = responsejson;
            });
            return res;
        }

        #endregion
    }
}
