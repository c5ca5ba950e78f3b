/*
 * View model for the logged-in account. It keeps the server's LogonResponseData, the account name
 * and preformatted text for expiry, used devices and used times, and it derives colours, a
 * visibility and a registered flag from UserInfo. Each text setter also raises its matching brush,
 * and for times the visibility as well, so those values are recomputed from UserInfo.auth only
 * when the text changes. Assigning UserInfo before the text keeps them in step.
 */
using System;
using System.Windows;
using System.Windows.Media;
using CommonRegister.Helpers;
using CommonRegister.Models.HttpJsons;

namespace CommonRegister.Models
{
    internal class LogonModel : ViewDataBase
    {
        /// <summary>
        /// 登录用户信息
        /// </summary>
        private LogonResponseData _userInfo;
        public LogonResponseData UserInfo
        {
            get { return _userInfo; }
            set
            {
                _userInfo = value;
                RaisePropertyChanged("UserInfo");
                // IsRegisted depends only on UserInfo, so it is announced again here; the brushes
                // and ShowUsedTimesInfo are not.
                RaisePropertyChanged("IsRegisted");
            }
        }

        /// <summary>
        /// 登录的账号
        /// </summary>
        private string _account;
        public string Account
        {
            get { return _account; }
            set
            {
                _account = value;
                RaisePropertyChanged("Account");
            }
        }

        /// <summary>
        /// 授权到期时间
        /// </summary>
        private string _ExpireTime;
        public string ExpireTime
        {
            get
            {
                return _ExpireTime;
            }
            set
            {
                _ExpireTime = value;
                RaisePropertyChanged("ExpireTime");
            }
        }

        /// <summary>
        /// 授权已使用设备数量
        /// </summary>
        private string _UsedPCInfo;
        public string UsedPCInfo
        {
            get
            {
                return _UsedPCInfo;
            }
            set
            {
                _UsedPCInfo = value;
                RaisePropertyChanged("UsedPCInfo");
                // This string must match the UsedpcInfoBrush property spelling exactly, or the
                // colour never refreshes.
                RaisePropertyChanged("UsedpcInfoBrush");
            }
        }

        /// <summary>
        /// 授权已注册设备数量
        /// </summary>
        private string _UsedDeviceInfo;
        public string UsedDeviceInfo
        {
            get
            {
                return _UsedDeviceInfo;
            }
            set
            {
                _UsedDeviceInfo = value;
                RaisePropertyChanged("UsedDeviceInfo");
                RaisePropertyChanged("UsedDeviceInfoBrush");
            }
        }

        private string _usedTimesInfo;
        public string UsedTimesInfo
        {
            get
            {
                return _usedTimesInfo;
            }
            set
            {
                _usedTimesInfo = value;
                RaisePropertyChanged("UsedTimesInfo");
                RaisePropertyChanged("UsedTimesInfoBrush");
                // ShowUsedTimesInfo is refreshed here too, because the times text is shown only
                // when a limit exists.
                RaisePropertyChanged("ShowUsedTimesInfo");
            }
        }

        public Visibility ShowUsedTimesInfo
        {
            get
            {
                try
                {
                    // Visible only when total_times is above 0. A null UserInfo or auth throws
                    // inside the try and yields Collapsed.
                    return (UserInfo.auth.total_times > 0) ? Visibility.Visible : Visibility.Collapsed;
                }
                catch (Exception)
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Brush UsedpcInfoBrush
        {
            get
            {
                try
                {
                    // A total of -1 counts as unlimited and stays black, as does any usage below
                    // the total. For example, 3 used of 3 turns red, while 2 of 3 stays black.
                    if (UserInfo.auth.total_pcs == -1 || UserInfo.auth.used_pcs < UserInfo.auth.total_pcs)
                    {
                        return new SolidColorBrush(Colors.Black);
                    }
                    return new SolidColorBrush(Color.FromRgb(0xFF, 0x2F, 0x2F));
                }
                catch
                {
                    // A null UserInfo or auth lands here and falls back to black.
                    return new SolidColorBrush(Colors.Black);
                }
            }
        }

        public Brush UsedDeviceInfoBrush
        {
            get
            {
                try
                {
                    // Registered devices follow the same rule: a total of -1, or used_devices
                    // below total_devices, gives black; otherwise the colour is red.
                    if (UserInfo.auth.total_devices == -1 || UserInfo.auth.used_devices < UserInfo.auth.total_devices)
                    {
                        return new SolidColorBrush(Colors.Black);
                    }
                    return new SolidColorBrush(Color.FromRgb(0xFF, 0x2F, 0x2F));
                }
                catch
                {
                    return new SolidColorBrush(Colors.Black);
                }
            }
        }

        public Brush UsedTimesInfoBrush
        {
            get
            {
                try
                {
                    // Times follow the same rule: a total of -1, or used_times below total_times,
                    // gives black. For example, 5 of 5 gives red.
                    if (UserInfo.auth.total_times == -1 || UserInfo.auth.used_times < UserInfo.auth.total_times)
                    {
                        return new SolidColorBrush(Colors.Black);
                    }
                    return new SolidColorBrush(Color.FromRgb(0xFF, 0x2F, 0x2F));
                }
                catch
                {
                    return new SolidColorBrush(Colors.Black);
                }
            }
        }

        /// <summary>
        /// 是否正在获取授权信息
        /// </summary>
        private bool _isGettingAuth;
        public bool IsGettingAuth
        {
            get { return _isGettingAuth; }
            set
            {
                _isGettingAuth = value;
                RaisePropertyChanged("IsGettingAuth");
            }
        }

        /// <summary>
        /// 注册设备结果
        /// </summary>
        private int _registerDeviceResult;
        public int RegisterDeviceResult
        {
            get { return _registerDeviceResult; }
            set
            {
                _registerDeviceResult = value;
                RaisePropertyChanged("RegisterDeviceResult");
            }
        }

        /// <summary>
        /// 是否注册
        /// </summary>
        public bool IsRegisted
        {
            get
            {
                var userinfo = UserInfo;
                // Registration needs a UserInfo with a non-empty Password, email and access_token;
                // if any one is missing, the result is false.
                if (userinfo == null || string.IsNullOrEmpty(userinfo.Password) || string.IsNullOrEmpty(userinfo.email) || string.IsNullOrEmpty(userinfo.access_token))
                {
                    return false;
                }
                // The token is already non-empty at this point. This check therefore rejects only
                // a whitespace-only token, and only when CodeHelper.IsOldVertifyCode returns false
                // for the Password.
                if (!CodeHelper.IsOldVertifyCode(userinfo.Password) && string.IsNullOrWhiteSpace(userinfo.access_token))
                {
                    return false;
                }
                return true;
            }
        }
    }
}
