/*
 * Runs the logon and account-center views of the registration dialog. It checks an email and code,
 * posts them to the account login endpoint, stores the returned user info encrypted in the
 * registry, and keeps a registry device list in step with the server's. LogonOn does the core
 * work; LogonOnByEmail, LogonOnBuyCN and AutoLogon wrap it in the base class's RunSingleStepMethod
 * or MultiThreadRun and then raise OnRegisterStateChanged, while VMResult reacts on the UI thread.
 * Model.UserInfo is the shared state: a successful response sets it, and failures, blacklist
 * results and token errors clear it, sometimes deleting the stored registry entry too.
 * RegisterDevices and AddUsedTimes read the access token from Model.UserInfo, so they need a
 * logged-on user.
 */
using CommonRegister.Converters;
using CommonRegister.Enums;
using CommonRegister.Helpers;
using CommonRegister.HelpersInternal;
using CommonRegister.Models;
using CommonRegister.Models.HttpJsons;
using CommonRegister.Views;
using CommonRegister.Views.ViewControls;
using CommonRegisterShared.HelpersInternal;
using CommonRegisterShared.Models.HttpJsons;
using DllWrapper;
using DllWrapper.Register;
using DllWrapper.Weblog;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace CommonRegister.ViewModels.NewRegister
{
    /// <summary>
    /// Logon View ViewModel
    /// </summary>
    internal class LogonViewModel : ViewModelBase<LogonModel>
    {

        /// <summary>
        /// 判断是否已经上传设备信息的KEY
        /// </summary>
        private const string UPLOADDEVICESINFO = "IsUploadedDevices";

        #region UI Binding Property

        /// <summary>
        /// Starts true, and ViewLoaded sets it true again when an AccountView loads; nothing in
        /// this class ever sets it false.
        /// </summary>
        private bool _isAccountCheck = true;
        /// <summary>
        /// 是否是账户信息View的标识
        /// </summary>
        public bool IsAccountCheck
        {
            get
            {
                return _isAccountCheck;
            }
            set
            {
                _isAccountCheck = value;
                RaisePropertyChanged("IsAccountCheck");
            }
        }

        /// <summary>
        /// Nothing in this class makes it Visible; VMProcessEnded collapses it when a GetAuth
        /// operation ends, whether the refresh succeeded or not.
        /// </summary>
        private Visibility _loadingVisible = Visibility.Collapsed;
        public Visibility LoadingVisible
        {
            get
            {
                return _loadingVisible;
            }
            set
            {
                _loadingVisible = value;
                RaisePropertyChanged("LoadingVisible");
            }
        }

        /// <summary>
        /// ViewLoaded makes it Visible for either view when NewRegisterBuyHelper reports a test or
        /// stage environment; nothing here collapses it again.
        /// </summary>
        private Visibility _isTestVisible = Visibility.Collapsed;
        public Visibility IsTestVisible
        {
            get
            {
                return _isTestVisible;
            }
            set
            {
                _isTestVisible = value;
                RaisePropertyChanged("IsTestVisible");
            }
        }

        /// <summary>
        /// Banners visibility(for logon view)
        /// </summary>
        private Visibility _bannerVisibility = Visibility.Collapsed;
        /// <summary>
        /// ViewLoaded sets this from whether ResourceDictionaryHelper.LogonBanner is null, so the
        /// banner area is hidden when no banner content is supplied.
        /// </summary>
        public Visibility BannerVisibility
        {
            get
            {
                return _bannerVisibility;
            }
            set
            {
                _bannerVisibility = value;
                RaisePropertyChanged("BannerVisibility");
            }
        }

        /// <summary>
        /// Bound to the logon email box; RegisterCommand trims it before passing it to
        /// LogonOnByEmail.
        /// </summary>
        private string _email;
        public string Email
        {
            get
            {
                return _email;
            }
            set
            {
                _email = value;
                RaisePropertyChanged("Email");
            }
        }

        /// <summary>
        /// Bound to the logon code box; RegisterCommand trims it, and LogonOn upper-cases it only
        /// for the request body.
        /// </summary>
        private string _code;
        public string Code
        {
            get
            {
                return _code;
            }
            set
            {
                _code = value;
                RaisePropertyChanged("Code");
            }
        }

        /// <summary>
        /// ViewLoaded sets this when the model is already running and clears it a few lines later,
        /// so it is false once ViewLoaded returns.
        /// </summary>
        public bool IsAutoFill { get; set; } = false;

        /// <summary>
        /// VMResult makes the success panel Visible only when
        /// ResourceDictionaryHelper.IsShowDefaultViewAtLogonSuccess is true; otherwise
        /// LogonSuccessAction runs instead.
        /// </summary>
        private Visibility _registerSuccessVisible = Visibility.Collapsed;
        public Visibility RegisterSuccessVisible
        {
            get
            {
                return _registerSuccessVisible;
            }
            set
            {
                _registerSuccessVisible = value;
                RaisePropertyChanged("RegisterSuccessVisible");
            }
        }

        /// <summary>
        /// EnableUI sets this together with CodeEnable and SubmitBuyBtnEnable, so the three inputs
        /// are always enabled or disabled as a group.
        /// </summary>
        private bool _emailEnable = true;
        public bool EmailEnable
        {
            get
            {
                return _emailEnable;
            }
            set
            {
                _emailEnable = value;
                RaisePropertyChanged("EmailEnable");
            }
        }

        private bool _codeEnable = true;

        public bool CodeEnable
        {
            get
            {
                return _codeEnable;
            }
            set
            {
                _codeEnable = value;
                RaisePropertyChanged("CodeEnable");
            }
        }
        /// <summary>
        /// Unlike the email and code flags this starts false; within this class only EnableUI
        /// changes it, for example EnableUI(true) in VMResult.
        /// </summary>
        private bool _submitBuyBtnEnable;

        public bool SubmitBuyBtnEnable
        {
            get
            {
                return _submitBuyBtnEnable;
            }
            set
            {
                _submitBuyBtnEnable = value;
                RaisePropertyChanged("SubmitBuyBtnEnable");
            }
        }

        /// <summary>
        /// Account buy command
        /// </summary>
        public VMCommand BuyCommand
        {
            get
            {
                // The parameter is a string naming the calling view: "account" and "logon" choose
                // the buy type and the reported event, and any other string does nothing. A new
                // VMCommand is built each time the property is read.
                return new VMCommand((p) =>
                {
                    string type = (string)p;
                    if (type == "account")
                    {
                        CommonUrlAction.OnGACollect("PageOfAccountInfo", "BuyAgainClicksOnAccountInfo", "");
                        CommonUrlAction.OnOfficalBuyProduct(EnumBuyType.AccountCenter);
                    }
                    else if (type == "logon")
                    {
                        CommonUrlAction.OnOfficalBuyProduct(EnumBuyType.Logon);
                        CommonUrlAction.OnGACollect("LoginDialog", "BuynowClicks", "");
                    }
                });
            }
        }

        /// <summary>
        /// Change Account command
        /// </summary>
        public VMCommand ChangeAccountCommand
        {
            get
            {
                // Reports the click, then asks NewRegisterBuyHelper to show the logon view in
                // place of the account view.
                return new VMCommand((p) =>
                {
                    CommonUrlAction.OnGACollect("PageOfAccountInfo", "ChageAccountClicks", "");
                    NewRegisterBuyHelper.ShowLogonView();
                });
            }
        }

        public VMCommand CheckCommand
        {
            get
            {
                // Only reports which tab was clicked ("account", "permission" or "order");
                // switching tabs is left to the view.
                return new VMCommand((p) =>
                {
                    string type = (string)p;
                    if (type == "account")
                    {
                        CommonUrlAction.OnGACollect("PageOfAccountInfo", "RegInfoClicks", "");
                    }
                    else if (type == "permission")
                    {
                        CommonUrlAction.OnGACollect("PageOfProductPermission", "ProductPermissionClicks", "");
                    }
                    else if (type == "order")
                    {
                        CommonUrlAction.OnGACollect("PageOfOrders", "OdersClicks", "");
                    }
                });
            }
        }

        public VMCommand RegisterOkCommand
        {
            get
            {
                // Closes the dialog that hosts the last loaded view; CloseWindow does nothing if
                // no view has loaded.
                return new VMCommand((p) =>
                {
                    CloseWindow();
                });
            }
        }

        /// <summary>
        /// Account Info RegisterCommand
        /// </summary>
        public VMCommand RegisterCommand
        {
            get
            {
                return new VMCommand((p) =>
                {
                    // Locks the inputs first so a second click cannot start another logon;
                    // VMResult turns them on again. The two SetBoolValue calls clear the error
                    // marks that VMResult sets for EmailError or VertifyCodeError.
                    EnableUI(false);
                    CommonAttachedHelper.SetBoolValue(_emailBox, false);
                    CommonAttachedHelper.SetBoolValue(_codeBox, false);
                    CommonUrlAction.OnGACollect("LoginDialog", "LoginClicks", "");
                    string code = Code.Trim();
                    // Reports which code format was typed; a code matching neither format reports
                    // nothing here, and LogonOn later rejects it with VertifyCodeError.
                    if (CodeHelper.IsOldVertifyCode(code))
                    {
                        CommonUrlAction.OnGACollect("LoginDialog", "RegCodeType", "OldRegCode");
                    }
                    else if (CodeHelper.IsNewVertifyCode(code))
                    {
                        CommonUrlAction.OnGACollect("LoginDialog", "RegCodeType", "NewRegCode");
                    }
                    CommonUrlAction.OnGACollect("LoginCheck", "NumOfRequestServer", "NumOfLoginDialog");
                    string email = Email.Trim();
                    // Runs the logon through RunSingleStepMethod, so this command returns at once
                    // and the result arrives later through the base class.
                    LogonOnByEmail(email, code);
                });
            }
        }

        /// <summary>
        /// Logon command
        /// </summary>
        public VMCommand SearchCommand
        {
            get
            {
                return new VMCommand((p) =>
                {
                    // Opens the registration query action and then reports that it was used.
                    CommonUrlAction.OnRegisterQuery();
                    CommonUrlAction.OnGACollect("LoginDialog", "Remark", "RegCodeCheck");
                });
            }
        }


        /// <summary>
        /// Logon command
        /// </summary>
        public VMCommand ContactUsCommand
        {
            get
            {
                return new VMCommand((p) =>
                {
                    // Opens the support action and then reports that it was used.
                    CommonUrlAction.OnSupport();
                    CommonUrlAction.OnGACollect("LoginDialog", "Remark", "ContactUs");
                });
            }
        }
        /// <summary>
        /// Enable Or Disable UI
        /// </summary>
        /// <param name="value"></param>
        private void EnableUI(bool value)
        {
            // The single switch for the logon form's inputs, called with false when a logon starts
            // and with true in VMResult.
            EmailEnable = value;
            CodeEnable = value;
            SubmitBuyBtnEnable = value;
        }

        #endregion

        /// <summary>
        /// Set only when a LogonView loads, so both boxes stay null until then; VMResult uses ?.
        /// when focusing them.
        /// </summary>
        private TextBox _emailBox;
        private TextBox _codeBox;
        /// <summary>
        /// Holds the last view passed to ViewLoaded; CloseWindow finds the hosting dialog from it.
        /// </summary>
        private ViewControlBase _view;


        /// <summary>
        /// 保存设备信息KEY【经过Base64编码】
        /// </summary>
        private string NewRegisterCodeKey => ConvertHelper.ToBase64String(Model?.UserInfo?.uid);
        /// <summary>
        /// 保存设备到备份表中
        /// </summary>
        /// <param name="devices"></param>
        private void SaveDevices(string[] devices)
        {
            // Null or empty input writes nothing.
            if (devices == null || devices.Length == 0)
            {
                return;
            }
            // Each device is stored under a key built from the current user's uid, so this must
            // run after Model.UserInfo is set. LogonOn calls it only after assigning the response
            // to Model.UserInfo.
            foreach (var item in devices)
            {
                RegEditHelper.AddRegisteryDevice(RegEditHelper.ProductInfoPath, NewRegisterCodeKey, item);
            }
        }
        /// <summary>
        /// 从新版账户中心查询已有设备信息
        /// </summary>
        private string[] QueryDevicesFromService()
        {
            // Reads the bearer token from Model.UserInfo, so a user must already be logged on.
            string token = Model.UserInfo.access_token;
            // Starts empty, so callers get an empty array, not null, if the response callback
            // never runs.
            string[] devices = new string[] { };

            var headers = new Dictionary<string, string>();
            headers.Add("Content-Type", "application/json");
            headers.Add("Authorization", "Bearer " + token);

            Stopwatch wacth = new Stopwatch();
            wacth.Start();
            // devices is read right after Get returns, so only a callback invoked before that
            // return affects the array returned here.
            HttpClientHelper.Get<DeviceQueryRequestData>(AccountApi.DeviceQueryApi, null, (responseData) =>
            {
                devices = responseData.devices;
            }, headers, false);
            wacth.Stop();
            return devices;
        }

        /// <summary>
        /// Log On
        /// </summary>
        /// <param name="email"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        private async Task<EnumResultType> LogonOn(string email, string code)
        {
            if (!Regex.IsMatch(email, @"[\w!#$%&'*+/=?^_`{|}~-]+(?:\.[\w!#$%&'*+/=?^_`{|}~-]+)*@(?:[\w](?:[\w-]*[\w])?\.)+[\w](?:[\w-]*[\w])?", RegexOptions.IgnoreCase))
            {
                return EnumResultType.EmailError;
            }
            // An old-format code takes the migration path below: it is registered through
            // RegisterForNewModel, and its locally stored devices are uploaded once.
            bool oldcodeVerify = CodeHelper.IsOldVertifyCode(code);

            //验证码编码
            string encodekey = ConvertHelper.ToBase64String(code);
            //是否已经上传设备信息
            string uploadedRegKey = encodekey + "_" + UPLOADDEVICESINFO;
            // Becomes true only when the old-code path really sends a licence and a device list;
            // it decides which DeviceListUpload event is reported after the request.
            bool isUploadDevices = false;
            LogonRequestJson postjson = new LogonRequestJson();
            if (oldcodeVerify)
            {
                // The value at "<base64 of code>_IsUploadedDevices" marks a code whose devices
                // were already uploaded. If it is present, the old path skips registration and
                // upload and posts only the common fields below.
                var div = RegEditHelper.GetRegistryData(RegEditHelper.ProductInfoPath, uploadedRegKey);
                if (string.IsNullOrWhiteSpace(div))
                {
                    // A false return ends the logon with VertifyFailed before any request is sent.
                    if (!__nabaa111dbbab812e2ffa3ab7.Instance().RegisterForNewModel(email, code))
                    {
                        return EnumResultType.VertifyFailed;
                    }
                    LicenceInfo licence = __nabaa111dbbab812e2ffa3ab7.Instance().GetLicenceInfo();
                    postjson.license_id = licence.Key;
                    // This device list is read under the base64-of-code key, not the uid key that
                    // SaveDevices uses. The success callback copies it over to the uid key.
                    postjson.devices = RegEditHelper.GetRegistryDevices(RegEditHelper.ProductInfoPath, encodekey, false);
                    isUploadDevices = true;
                }
            }
            else
            {
                // Codes in neither format get VertifyCodeError, which makes VMResult focus the
                // code box. Every rejection sleeps one second first, and since no await has run
                // yet, the sleep blocks the caller's thread.
                if (!CodeHelper.IsNewVertifyCode(code))
                {
                    Thread.Sleep(1000);
                    return EnumResultType.VertifyCodeError;
                }
                // A well-formed new code that fails QuickCheckSN gets VertifyFailed rather than
                // VertifyCodeError, so VMResult does not mark the code box.
                if (!CodeHelper.QuickCheckSN(code))
                {
                    Thread.Sleep(1000);
                    return EnumResultType.VertifyFailed;
                }

            }
            // The machine UUID is sent as uuid and also stamped on the response as RegisterPCID.
            // AutoLogon later throws away cached info whose RegisterPCID does not match this
            // machine.
            string pcid = ConvertHelper.GetComputerUUID();

            postjson.username = email;
            // Only the request carries the upper-cased code; the callback stores the code as typed
            // into Password, and AutoLogon sends that value again later.
            postjson.password = code.ToUpper();
            postjson.pid = ResourceDictionaryHelper.ProductInfo.ProductID;
            // This is the only await in the method; every caller blocks on .Result until it and
            // the login request finish.
            postjson.ip = await PublicIpService.GetPublicIpFastestAsync();
            postjson.uuid = pcid;
            postjson.equipment = GetSystemInfo();

            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Content-Type", "application/json");

            //设备验证频率
            Stopwatch watch = new Stopwatch();
            watch.Start();
            // The callback sets Model.UserInfo before the registry work because SaveDevices,
            // SyncDevicesInfoRemoteAndLocal and QueryDevicesFromService read the uid and access
            // token from it. Password and RegisterPCID are set first so UpdateRegisterInfo saves
            // them.
            EnumResultType result = (EnumResultType)HttpClientHelper.Post<LogonResponseData>(AccountApi.LoginApi, postjson, (responseData) =>
            {
                if (responseData == null)
                {
                    LogHelper.WriteLog("ResponseData is null!");
                }
                responseData.Password = code;
                responseData.RegisterPCID = pcid;
                // Falls back to the typed email when the server returns none, so the NetworkError
                // branch below can compare cached info against the email the user entered.
                if (string.IsNullOrWhiteSpace(responseData.email))
                {
                    responseData.email = email;
                }
                Model.UserInfo = responseData;
                if (oldcodeVerify)
                {
                    // After an old code logs on: mark it as uploaded, copy the uploaded devices to
                    // the uid key, and delete the legacy PCs and Expires values.
                    RegEditHelper.SetRegistryData(RegEditHelper.ProductInfoPath, uploadedRegKey, "1");
                    SaveDevices(postjson.devices);
                    CleanOldRegisterInfo();
                }
                // Saves the encrypted user info first, then brings the local device list in line
                // with the server's.
                UpdateRegisterInfo();
                SyncDevicesInfoRemoteAndLocal();
            }, headers, true);
            watch.Stop();
            // The login round trip is reported in milliseconds.
            CommonUrlAction.OnGACollect("LoginCheck", "TimeOfLoginCheckOnServer", watch.Elapsed.TotalMilliseconds.ToString());
            LogHelper.WriteLog(string.Format("LogOn Result:{0},Result Type={1}", (int)result, result));

            //设备验证结果
            if (isUploadDevices)
            {
                // The DeviceListUpload event depends on the overall login result, because the
                // device list travels inside the login request.
                if (result == EnumResultType.Success)
                {
                    CommonUrlAction.OnGACollect("LoginCheck", "DeviceListUpload", "UploadSuccess");
                }
                else
                {
                    CommonUrlAction.OnGACollect("LoginCheck", "DeviceListUpload", "UploadFailed");
                }
            }
            else
            {
                CommonUrlAction.OnGACollect("LoginCheck", "DeviceListUpload", "NotUpload");
            }
            // Blacklisted results clear the user and also delete the stored registry info, so the
            // next AutoLogon finds nothing to replay.
            if (result == EnumResultType.BlackList || result == EnumResultType.AccountBlackList)
            {
                Model.UserInfo = null;
                RegEditHelper.DeleteRegistryData(RegEditHelper.ProductInfoPath, new List<string> { RegEditHelper.ReginfoKey });
            }
            else if (result == EnumResultType.NetworkError && Model.UserInfo != null && Model.UserInfo.email == email)
            {
                // On a network error, cached info for the same email still lets the user in while
                // its auth is not expired. For example, AutoLogon restores a user, the server
                // cannot be reached, and the auth is still valid, so the result becomes Success.
                if (Model.UserInfo.auth.IsExpired)
                {
                    LogHelper.WriteLog("LogOn Network Error ,and user info is expired.");
                    result = EnumResultType.Expired;
                }
                else
                {
                    LogHelper.WriteLog("LogOn Network Error ,but user info is not expired.");
                    result = EnumResultType.Success;
                }
                // Only the Expired case gets here; it drops the cached user, but the registry
                // entry stays.
                if (result != EnumResultType.Success)
                {
                    Model.UserInfo = null;
                }
            }
            else if (result != EnumResultType.Success)
            {
                // Any other failure, including a network error for a different email than the
                // cached one, clears the in-memory user but leaves the registry entry in place.
                Model.UserInfo = null;
            }

            return result;
        }

        /// <summary>
        /// Model.IsGettingAuth stops a second refresh from starting while one is running. The flag
        /// is set inside the worker delegate, not before MultiThreadRun is called.
        /// </summary>
        private void GetAuth(string token)
        {
            if (Model.IsGettingAuth)
            {
                return;
            }
            MultiThreadRun(EnumCommonRegisterOperateType.GetAuth, () =>
            {
                Model.IsGettingAuth = true;
                // A null response drops the user. An auth block that differs from the cached one
                // replaces it and reformats the display strings. The result goes back to
                // MultiThreadRun, and VMProcessEnded reports it for GetAuth.
                var result = HttpClientHelper.GetInfo<LogonResponseData>(token, AccountApi.RefreshAuthApi, null, (responsejson) =>
                {
                    if (responsejson != null)
                    {
                        //更新IT信息，直接刷新IT授权信息数据
                        if (!Model.UserInfo.auth.Equals(responsejson.auth))
                        {
                            Model.UserInfo.auth = responsejson.auth;
                            FormatInfos();
                        }
                    }
                    else
                    {
                        Model.UserInfo = null;
                    }


                });
                // Cleared after GetInfo returns, so later calls to GetAuth can refresh again.
                Model.IsGettingAuth = false;
                return result;

            });
        }

        /// <summary>
        /// Update Account Infomation
        /// </summary>
        private void UpdateRegisterInfo()
        {
            try
            {
                // Rebuilds the display strings from Model.UserInfo, then encrypts the whole
                // object, including Password and RegisterPCID, into ReginfoKey, where AutoLogon
                // reads it back. Any exception is logged and not rethrown.
                FormatInfos();
                string registerJson = ConvertHelper.EncryptObject(Model.UserInfo);
                RegEditHelper.SetRegistryData(RegEditHelper.ProductInfoPath, RegEditHelper.ReginfoKey, registerJson);
            }
            catch (Exception ewx)
            {
                LogHelper.WriteExceptionLog("UpdateRegisterInfo Failed.", ewx);
            }
        }

        /// <summary>
        /// CleaSn Old Register Info
        /// </summary>
        private void CleanOldRegisterInfo()
        {
            // Deletes the legacy "PCs" and "Expires" registry values once an old-format code has
            // moved to the account login.
            List<string> oldKeys = new List<string>();
            oldKeys.Add("PCs");
            oldKeys.Add("Expires");
            RegEditHelper.DeleteRegistryData(RegEditHelper.ProductInfoPath, oldKeys);
        }

        /// <summary>
        /// Get Operating System
        /// </summary>
        /// <returns></returns>
        private string GetSystemInfo()
        {
            // Builds "{Caption} {X64|X86} V{Version}" from two WMI queries; for example, Caption
            // "Windows X" and Version "1.2" on a 64-bit system give "Windows X X64 V1.2". Any
            // exception gives the plain string "Windows".
            string sysName = string.Empty;
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem");
                var version = new ManagementObjectSearcher("SELECT Version FROM Win32_OperatingSystem");
                object system = searcher.Get().Cast<ManagementObject>().Select(x => x.GetPropertyValue("Caption")).FirstOrDefault();
                object versioninfo = version.Get().Cast<ManagementObject>().Select(x => x.GetPropertyValue("Version")).FirstOrDefault();
                string bit = Environment.Is64BitOperatingSystem ? "X64" : "X86";
                sysName = string.Format("{0} {1} V{2}", system, bit, versioninfo);
            }
            catch
            {
                sysName = "Windows";
            }
            return sysName;
        }
        /// <summary>
        /// Makes the local device list match the server's using set differences. For example,
        /// remote {A,B} and local {B,C} save A and remove C, while B stays. It always returns true.
        /// </summary>
        private bool SyncDevicesInfoRemoteAndLocal()
        {
            //远程设备列表
            string[] remoteDevices = QueryDevicesFromService();
            //本地设备列表
            string[] localDevices = RegEditHelper.GetRegistryDevices(RegEditHelper.ProductInfoPath, NewRegisterCodeKey, true);

            //需要本地保存的设备信息
            string[] needSaveLocalDevices = remoteDevices.Except(localDevices).ToArray();
            //需要本地移除的设备信息
            string[] needRemoveLocalDevices = localDevices.Except(remoteDevices).ToArray();

            //1. 添加本地信息
            if (needSaveLocalDevices.Count() > 0)
            {
                SaveDevices(needSaveLocalDevices);
            }

            //2. 移除本地信息
            foreach (var item in needRemoveLocalDevices)
            {
                RegEditHelper.RemoveRegistryDevices(RegEditHelper.ProductInfoPath, NewRegisterCodeKey, item);
            }

            return true;
        }

        /// <summary>
        /// Format some Infomations
        /// </summary>
        private void FormatInfos()
        {
            // Does nothing when no user is cached. An exception part way through is logged, and
            // fields already set keep their new values.
            LogonResponseData data = Model.UserInfo;
            if (data != null)
            {
                try
                {
                    string email = data.email;
                    if (string.IsNullOrWhiteSpace(email))
                    {
                        email = data.phone;
                    }
                    email = email.Split('@')[0];
                    Model.Account = email.Length >= 3 ? email.Substring(0, 3) : email;

                    LogonAuthData auth = data.auth;
                    // A total of -1 means unlimited, and a fixed resource string is shown in place
                    // of the used/total counts; the same rule applies to PCs below.
                    if (auth.total_devices == -1)
                    {
                        Model.UsedDeviceInfo = ViewHelper.GetResource("ComRg_Text_Unlimited_Device_s_");
                    }
                    else
                    {
                        Model.UsedDeviceInfo = string.Format(ViewHelper.GetResource("ComRg_Text__0_Device_s_Total_1_Device_s_"), auth.used_devices, auth.total_devices);
                    }
                    if (auth.total_pcs == -1)
                    {
                        Model.UsedPCInfo = ViewHelper.GetResource("ComRg_Text_Unlimited_Computer_s_");
                    }
                    else
                    {
                        Model.UsedPCInfo = string.Format(ViewHelper.GetResource("ComRg_Text__0_Computer_s_Total_1_Computer_s_"), auth.used_pcs, auth.total_pcs);
                    }
                    //Usage Left: times used/times total
                    Model.UsedTimesInfo = string.Format(ViewHelper.GetResource("ComRg_Text__0_times_s_Total_1_times_s_"), auth.used_times, auth.total_times);
                    // The expiry shown comes from ExpiredTimeConverter, called with null target
                    // type, parameter and culture.
                    Model.ExpireTime = new ExpiredTimeConverter().Convert(auth.expire_time, null, null, null).ToString();
                }
                catch (Exception ex)
                {
                    LogHelper.WriteExceptionLog("FormatInfos", ex);
                }
            }
        }

        /// <summary>
        /// Get Accounts Info(Permssion&Orders)
        /// </summary>
        internal void GetAccountInfos()
        {
            // Formats the cached info first so the page shows data before the refresh finishes.
            // The token comes from NewRegisterBuyHelper.UserInfo, not Model.UserInfo. Auth runs
            // through GetAuth, and orders and permissions through AccountInfoViewModel.
            FormatInfos();
            string token = NewRegisterBuyHelper.UserInfo.access_token;
            CommonUrlAction.OnGACollect("PageOfAccountInfo", "RequestServerForAccountInfo", "");
            GetAuth(token);
            CommonUrlAction.OnGACollect("PageOfOrders", "RequestServerForOrders", "");
            AccountInfoViewModel acountModel = ViewModelLocator.Instance.AccountInfoViewModel;
            acountModel.GetAccountOrders(token);
            CommonUrlAction.OnGACollect("PageOfProductPermission", "RequestServerForProductPermit", "");
            acountModel.GetAccountPermissions(token);
        }

        /// <summary>
        /// Loginout And Remove InputCode info
        /// </summary>
        internal void LogoutAndClearAccountInfo()
        {
            // Drops the in-memory user and deletes the stored encrypted info, so AutoLogon will
            // not replay it.
            Model.UserInfo = null;
            RegEditHelper.DeleteRegistryData(RegEditHelper.ProductInfoPath, new List<string> { RegEditHelper.ReginfoKey });
        }

        /// <summary>
        /// Auto Logon
        /// </summary>
        internal void AutoLogon()
        {
            // This exception is raised before the try, so it reaches the caller. Anything thrown
            // inside the try only clears Model.UserInfo.
            if (string.IsNullOrEmpty(NewRegisterBuyHelper.AccountDomain))
            {
                throw new Exception("域名未设置，请先设置域名");
            }

            try
            {
                string registInfoString = RegEditHelper.GetRegistryData(RegEditHelper.ProductInfoPath, RegEditHelper.ReginfoKey);

                //修复v1.0.5中使用UTF8带来的编码问题
                if (string.IsNullOrEmpty(registInfoString))
                {
                    // 兼容非UTF8转换后的路径取值
                    var path = Encoding.Default.GetString(Encoding.UTF8.GetBytes(RegEditHelper.ProductInfoPath));
                    // If the normal path holds nothing, the method tries the path string made by
                    // reading its UTF-8 bytes as Encoding.Default text. If that is empty too,
                    // there is no stored logon and the method returns without touching
                    // Model.UserInfo.
                    registInfoString = RegEditHelper.GetRegistryData(path, RegEditHelper.ReginfoKey);
                    if (string.IsNullOrEmpty(registInfoString))
                    {
                        return;
                    }
                }

                //如果解密后的内容和原内容一致，作为明文处理，可能是老版本写入的明文注册信息
                if (ConvertHelper.Decrypt(registInfoString) == registInfoString)
                {
                    //兼容老版本： 注册过的用户
                    Model.UserInfo = new LogonResponseData();
                    // For plain-text stored info, email, code and expiry are taken from the
                    // __nabaa111dbbab812e2ffa3ab7 instance, not parsed from the string.
                    Model.UserInfo.email = __nabaa111dbbab812e2ffa3ab7.Instance().GetRegEmail();
                    Model.UserInfo.Password = __nabaa111dbbab812e2ffa3ab7.Instance().GetRegCode();
                    Model.UserInfo.auth.expire_time = __nabaa111dbbab812e2ffa3ab7.Instance().GetExpiresTime();
                }
                else
                {
                    //新版本，直接解密后赋值
                    LogonResponseData data = ConvertHelper.DecrypteObject<LogonResponseData>(registInfoString);
                    // Info saved on another machine (RegisterPCID differs from this UUID) is
                    // deleted and ignored, so it cannot be replayed here.
                    if (data != null && data.RegisterPCID != ConvertHelper.GetComputerUUID())
                    {
                        RegEditHelper.DeleteRegistryData(RegEditHelper.ProductInfoPath, new List<string> { RegEditHelper.ReginfoKey});
                        data = null;
                    }
                    Model.UserInfo = data;
                }

                // Formats the restored info so the views show it before the background logon
                // finishes.
                FormatInfos();
                //后台自动登录
                if (Model.UserInfo != null)
                {
                    CommonUrlAction.OnGACollect("LoginCheck", "NumOfRequestServer", "NumOfAutoLogin");
                    string email = Model.UserInfo.email;
                    string code = Model.UserInfo.Password;
                    // Replays the logon in the background with the cached email and stored
                    // Password. Success raises SUCCESSED; a failure that has cleared the user
                    // raises the mapped RegisterResult along with the email.
                    MultiThreadRun(EnumCommonRegisterOperateType.LogOnBackground, () =>
                    {
                        // .Result blocks this worker until LogonOn's awaited IP lookup and login
                        // request complete.
                        EnumResultType resultType = LogonOn(email, code).Result;
                        if (resultType == EnumResultType.Success)
                        {
                            CommonUrlAction.OnRegisterStateChanged(RegisterResult.SUCCESSED, null);
                        }
                        else
                        {
                            if (Model.UserInfo == null)
                            {
                                RegisterResult registerResult = ConvertHelper.ConverterEnumResultType2RegisterResult(resultType);
                                RegisterInfoModel registerInfoModel = new RegisterInfoModel();
                                registerInfoModel.RegisterEmail = email;
                                CommonUrlAction.OnRegisterStateChanged(registerResult, registerInfoModel);
                            }

                        }
                        return (int)resultType;
                    });
                }
            }
            catch (Exception)
            {
                Model.UserInfo = null;
            }
        }
        /// <summary>
        ///  Log On By Email
        /// </summary>
        internal void LogonOnByEmail(string email, string code)
        {
            // LogonOn runs inside RunSingleStepMethod, and the int returned from the delegate goes
            // back to the base class. On success, the web page action runs before the state-change
            // event.
            RunSingleStepMethod(EnumCommonRegisterOperateType.LogOn, () =>
            {
                EnumResultType resultType = LogonOn(email, code).Result;
                if (resultType == EnumResultType.Success)
                {
                    CommonUrlAction.OnRegisterSuccessNaviWebUrl();
                    CommonUrlAction.OnRegisterStateChanged(RegisterResult.SUCCESSED, null);
                }
                else
                {
                    if (Model.UserInfo == null)
                    {

                        RegisterResult registerResult = ConvertHelper.ConverterEnumResultType2RegisterResult(resultType);
                        RegisterInfoModel registerInfoModel = new RegisterInfoModel();
                        registerInfoModel.RegisterEmail = email;
                        CommonUrlAction.OnRegisterStateChanged(registerResult, registerInfoModel);
                    }
                }
                return (int)resultType;
            });
        }

        /// <summary>
        /// Log on buy CN
        /// </summary>
        /// <param name="email"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        internal int LogonOnBuyCN(string email, string code)
        {
            // LogonOn runs on the caller's thread before RunSingleStepMethod starts, so the
            // delegate only reports a result already known. The same value is returned to the
            // caller, and unlike LogonOnByEmail there is no web navigation.
            EnumResultType resultType = LogonOn(email, code).Result;
            RunSingleStepMethod(EnumCommonRegisterOperateType.LogOn, () =>
            {
                if (resultType == EnumResultType.Success)
                {
                    CommonUrlAction.OnRegisterStateChanged(RegisterResult.SUCCESSED, null);
                }
                else
                {
                    if (Model.UserInfo == null)
                    {
                        RegisterResult registerResult = ConvertHelper.ConverterEnumResultType2RegisterResult(resultType);
                        RegisterInfoModel registerInfoModel = new RegisterInfoModel();
                        registerInfoModel.RegisterEmail = email;
                        CommonUrlAction.OnRegisterStateChanged(registerResult, registerInfoModel);
                    }

                }
                return (int)resultType;
            });
            return (int)resultType;
        }

        /// <summary>
        /// Register Device Id
        /// </summary>
        /// <param name="deviceids"></param>
        /// <returns></returns>
        internal int RegisterDevices(string[] deviceids)
        {
            // An empty array returns 0 without sending a request.
            if (deviceids.Length == 0)
            {
                return 0;
            }
            string token = Model.UserInfo.access_token;

            //构建请求参数
            DeviceRegisterRequestJson jsondata = new DeviceRegisterRequestJson();
            jsondata.devices = deviceids;
            var headers = new Dictionary<string, string>();
            headers.Add("Content-Type", "application/json");
            headers.Add("Authorization", "Bearer " + token);
            //发送请求

            //设备验证次数
            CommonUrlAction.OnGACollect("NewDeviceAccess", "RequestServer", "");

            //设备验证频率
            Stopwatch watch = new Stopwatch();
            watch.Start();
            // On success, the callback replaces the cached auth with the server's updated counts
            // and saves it to the registry.
            var registerResult = HttpClientHelper.Post<DeviceRegisterResponseData>(AccountApi.DeviceRegisterApi, jsondata, (responseData) =>
            {
                Model.UserInfo.auth = responseData.auth;
                UpdateRegisterInfo();
            }, headers, false);
            watch.Stop();
            CommonUrlAction.OnGACollect("NewDeviceAccess", "ServerCheckDuration", watch.Elapsed.TotalMilliseconds.ToString());

            //设备验证请求结果
            if (registerResult == (int)EnumResultType.Success) //服务器通道验证设备
            {
                // Only devices the server accepted are added to the local list under the uid key.
                CommonUrlAction.OnGACollect("NewDeviceAccess", "ResultOfServerCheck", "ServerAccess");
                SaveDevices(deviceids);
            }
            else
            {
                CommonUrlAction.OnGACollect("NewDeviceAccess", "ResultOfServerCheck", "ServerFailed");

                //1. 无网络
                if (registerResult == (int)EnumResultType.NetworkError)
                {
                    // A network error and an exceeded device limit keep the logged-on user; every
                    // other failure below clears Model.UserInfo.
                    CommonUrlAction.OnGACollect("NewDeviceAccess", "DeviceCheckAbnormal", "NetworkError");
                }
                // 2. 超出设备限制
                else if (registerResult == (int)EnumResultType.RegisterExceedNumError)
                {
                    CommonUrlAction.OnGACollect("NewDeviceAccess", "DeviceCheckAbnormal", "LimitExceedDevices");
                }
                else
                {
                    Model.UserInfo = null;

                    //3. 拒绝请求 【证书错误-验证失败，权限不足】
                    if (registerResult == (int)EnumResultType.TokenError || registerResult == (int)EnumResultType.NoAuthError)
                    {
                        _ = ViewModelLocator.Instance.LogonViewModel;
              
                        //再处理内容
                        RegEditHelper.DeleteRegistryData(RegEditHelper.ProductInfoPath, new List<string> { RegEditHelper.ReginfoKey});

                        //设置注册验证返回值
                        RunSingleStepMethod(EnumCommonRegisterOperateType.None, () =>
                        {
                            // Pushes the token error through RunSingleStepMethod with operation
                            // type None, so the base result handling sees it as well.
                            return registerResult;
                        });

                        // Builds the expired-login dialog so it can be shown on the UI thread.
                        Action action = new Action(() =>
                        {
                            string _message = "";
                            string _okText = ViewHelper.GetResource("ComRg_Text_OK");
                            DialogHelper.ShowSingtonDialog(new MessageBoxView(
                                ViewHelper.GetResource("ComRg_Text_Your_login_has_expired_Please_log_in_again_"),
                                _okText, _message), 422);
                        });
                        // Runs synchronously on the UI dispatcher. If there is no current
                        // Application or dispatcher, no dialog is shown.
                        Application.Current?.Dispatcher?.Invoke(action);
                    }
                }



            }
            // Stored on the model for every outcome, including success.
            Model.RegisterDeviceResult = registerResult;
            return registerResult;
        }

        /// <summary>
        /// Add Used times
        /// </summary>
        /// <param name="times"> times </param>
        internal EnumResultType AddUsedTimes(int times)
        {

            // Any exception, whether from the request, the callback or the dialog, turns into
            // StatusError.
            try
            {
                string token = Model.UserInfo?.access_token;
                var accountmodel = ViewModelLocator.Instance.AccountInfoViewModel;

                int pid = ResourceDictionaryHelper.ProductInfo.ProductID;
                // With no logged-on user, the method returns VertifyFailed without contacting the
                // server.
                if (Model.UserInfo == null)
                {
                    return EnumResultType.VertifyFailed;
                }

                //校验是否有可用的时间权益
                if (times > Model.UserInfo.auth.total_times - Model.UserInfo.auth.used_times)
                {
                    // Checks the remaining allowance locally; for example, total_times 10 with
                    // used_times 8 leaves 2, so a request for 3 returns FrequencyLimited.
                    return EnumResultType.FrequencyLimited;
                }

                //由于产品包括时间权益和批量权益两种支持消耗次数的模式，区分类型
                var req = new EquityConsumptionRequest(pid, ConsumeType.Times, times);

                var headers = new Dictionary<string, string>();
                headers.Add("Content-Type", "application/json");
                //IT 权益BEARER授权头
                headers.Add("Authorization", "Bearer " + token);

                Stopwatch watch = new Stopwatch();
                watch.Start();
                // On success, the callback refreshes the auth through
                // NewRegisterBuyHelper.RefreshAuth and then saves the user info again.
                var result = HttpClientHelper.Post<EquityConsumptionResponse>(AccountApi.UserConsumeApi, req, (responseData) =>
                    {
                        //调用刷新IT授权接口，更新本地授权缓存及UI平台数据
                        NewRegisterBuyHelper.RefreshAuth(token);
                        //刷新注册码，重校验
                        UpdateRegisterInfo();
                    }, headers, false);
                watch.Stop();

                // Only TokenError and NoAuthError have side effects: the stored info is deleted,
                // the result is pushed through RunSingleStepMethod, and the expired-login dialog
                // is shown. Model.UserInfo is left as it is in this method.
                switch (result)
                {
                    case (int)EnumResultType.Success:
                        //1. 结算成功
                        break;

                    //授权服务器无法连接
                    case (int)EnumResultType.NetworkError:
                        break;

                    case (int)EnumResultType.TokenError:  //【证书错误，验证失败，权限不足导致的注册失败】
                    case (int)EnumResultType.NoAuthError: //【证书错误，验证失败，权限不足导致的注册失败】                              
                        _ = ViewModelLocator.Instance.LogonViewModel;  
                        //再处理内容
                        RegEditHelper.DeleteRegistryData(RegEditHelper.ProductInfoPath, new List<string> { RegEditHelper.ReginfoKey });

                        //设置注册验证返回值
                        RunSingleStepMethod(EnumCommonRegisterOperateType.None, () =>
                        {
                            return result;
                        });
                        Action action = new Action(() =>
                        {
                            string _message = "";
                            string _okText = ViewHelper.GetResource("ComRg_Text_OK");
                            DialogHelper.ShowSingtonDialog(new MessageBoxView(
                                ViewHelper.GetResource("ComRg_Text_Your_login_has_expired_Please_log_in_again_"),
                                _okText, _message), 422);
                        });
                        Application.Current?.Dispatcher?.Invoke(action);
                        break;
                    default:
                        break;

                }
                // The server's code is returned unchanged, cast back to EnumResultType.
                return (EnumResultType)result;
            }
            catch (Exception)
            {
                //如果消耗请求失败
                return EnumResultType.StatusError;
            }

        }

        /// <summary>
        /// Query Devices
        /// </summary>
        /// <returns> device ids </returns>
        internal string[] QueryDevices()
        {
            // Returns the local device list kept under the current user's uid key, the same list
            // SaveDevices and the sync update.
            return RegEditHelper.GetRegistryDevices(RegEditHelper.ProductInfoPath, NewRegisterCodeKey, true);
        }

        /// <summary>
        /// Begin Request 
        /// </summary>
        /// <param name="operatetype"></param>
        /// <param name="arg"></param>
        protected override void VMOperateStarted(EnumCommonRegisterOperateType operatetype, VMArg<object, bool> arg, ViewDataBase viewdata)
        {
            // Adds nothing to the base behaviour.
            base.VMOperateStarted(operatetype, arg, viewdata);
        }


        /// <summary>
        /// End Request
        /// </summary>
        /// <param name="operatetype"></param>
        protected override void VMProcessEnded(EnumCommonRegisterOperateType operatetype, ViewDataBase viewData)
        {
            base.VMProcessEnded(operatetype, viewData);

            // Only GetAuth is handled here: it hides the loading indicator and reports whether the
            // account info refresh succeeded.
            switch (operatetype)
            {
                //更新授权服务器结束
                case EnumCommonRegisterOperateType.GetAuth:
                    LoadingVisible = Visibility.Collapsed;
                    if (viewData.ResultType == EnumResultType.Success)
                    {
                        CommonUrlAction.OnGACollect("PageOfAccountInfo", "ResultOfInfoLoadForAccountInfo", "InfoLoadSuc");
                    }
                    else
                    {
                        CommonUrlAction.OnGACollect("PageOfAccountInfo", "ResultOfInfoLoadForAccountInfo", "InfoLoadFailed");
                    }
                    break;
            }
        }

        private void CloseWindow()
        {
            // Does nothing if no view has loaded or if the hosting window is not a DialogBase.
            if (_view != null)
            {
                var dialog = Window.GetWindow(_view) as DialogBase;
                dialog?.Close();
            }
        }

        /// <summary>
        /// Login Result
        /// </summary>
        /// <param name="resultType"></param>
        /// <param name="viewData"></param>
        protected override void VMResult(EnumResultType resultType, ViewDataBase viewData)
        {
            // Re-enables the inputs for every result, so the form is usable again even after a
            // failure. The UI changes run synchronously on the dispatcher, and any exception there
            // is logged with its source.
            base.VMResult(resultType, viewData);
            EnableUI(true);
            LogHelper.WriteLog(string.Format("Register ResultType {0}", resultType));
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Success either hands off to ResourceDictionaryHelper.LogonSuccessAction or
                    // shows the built-in success panel, depending on
                    // IsShowDefaultViewAtLogonSuccess.
                    if (resultType == EnumResultType.Success)
                    {
                        if (!ResourceDictionaryHelper.IsShowDefaultViewAtLogonSuccess)
                        {
                            ResourceDictionaryHelper.LogonSuccessAction?.Invoke();
                        }
                        else
                        {
                            RegisterSuccessVisible = Visibility.Visible;
                            CommonUrlAction.OnGACollect("LoginDialog", "OpenLoginSucPage", "");
                        }
                    }
                    else if (resultType == EnumResultType.EmailError)
                    {
                        // EmailError and VertifyCodeError focus the matching box and set its error
                        // mark; other failures only re-enable the form.
                        _emailBox?.Focus();
                        CommonAttachedHelper.SetBoolValue(_emailBox, true);
                    }
                    else if (resultType == EnumResultType.VertifyCodeError)
                    {
                        _codeBox?.Focus();
                        CommonAttachedHelper.SetBoolValue(_codeBox, true);
                    }
                });
            }
            catch (Exception exx)
            {
                LogHelper.WriteErrorLog("Register Failed,exception Source {0}", exx.Source);
            }

        }

        /// <summary>
        /// Refresh Control
        /// </summary>
        /// <param name="para"></param>
        protected override void Refresh(object para)
        {
            base.Refresh(para);
        }

        /// <summary>
        /// ViewLoaded
        /// </summary>
        /// <param name="para"></param>
        protected override void ViewLoaded(object para)
        {
            base.ViewLoaded(para);
            // para must be a ViewControlBase; it is kept as _view for CloseWindow.
            ViewControlBase viewControl = (ViewControlBase)para;
            _view = viewControl;
            if (viewControl is AccountView)
            {
                // In the account view the dialog's close button is hidden and the account data is
                // refreshed at once.
                IsAccountCheck = true;
                if (Window.GetWindow(viewControl) is DialogBase win)
                {
                    win.ShowCloseWindow = false;
                }
                GetAccountInfos();

                if (NewRegisterBuyHelper.IsTestEnv || NewRegisterBuyHelper.IsStageEnv)
                {
                    IsTestVisible = Visibility.Visible;
                }
                CommonUrlAction.OnGACollect("AccountCenterDialog", "OpenAccountCenter", "");
            }
            else if (viewControl is LogonView logonView)
            {
                // Keeps the text boxes for VMResult and registers this dialog as
                // NewRegisterBuyHelper's current register window.
                _emailBox = logonView.txtEmail;
                _codeBox = logonView.txtCode;
                var win = Window.GetWindow(logonView) as DialogBase;
                NewRegisterBuyHelper.CurrentRegisterWin = win;
                win.ShowCloseWindow = true;

                // Opening the logon view resets the model's result value to Success.
                Model.ResultValue = (int)EnumResultType.Success;
                LogHelper.WriteLog("Set Banner Success");
                //Display Banner
                BannerVisibility = ResourceDictionaryHelper.LogonBanner == null ? Visibility.Collapsed : Visibility.Visible;

                // The banner content is assigned even when it is null, which clears any earlier
                // banner.
                logonView.contentPrensent.Content = ResourceDictionaryHelper.LogonBanner;

                // If an operation is still running when the view loads again, the inputs stay
                // disabled until VMResult re-enables them.
                if (Model.IsRunning)
                {
                    IsAutoFill = true;
                    EnableUI(false);
                }
                if (IsAutoFill)
                {
                    IsAutoFill = false;
                }
                CommonUrlAction.OnGACollect("LoginDialog", "OpenLoginDialog", "");

                if (NewRegisterBuyHelper.IsTestEnv || NewRegisterBuyHelper.IsStageEnv)
                {
                    IsTestVisible = Visibility.Visible;
                }
            }


        }

        protected override void ViewUnLoaded(object para)
        {
            base.ViewUnLoaded(para);
            // Here para is the root element's name: "accountRoot" or "logviewRoot" decides which
            // close event is reported.
            string name = (string)para;
            if (name == "accountRoot")
            {
                CommonUrlAction.OnGACollect("AccountCenterDialog", "CloseAccountCenter", "");
            }
            else if (name == "logviewRoot")
            {
                CommonUrlAction.OnGACollect("LoginDialog", "CloseLoginDialog", "");
            }

        }
    }
}
