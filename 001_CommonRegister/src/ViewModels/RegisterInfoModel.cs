/*
 * Holds registration details for binding: the registered email, version and expiry date as display
 * strings, device and PC limit and usage text, and flags for which of those rows are visible. Each
 * settable property stores its value and raises a change notification for itself, even when the
 * new value equals the old one.
 */
using CommonRegister.Helpers;
using TS.MvvmLight;

namespace CommonRegister.ViewModels
{
    public class RegisterInfoModel:BindBase
    {
        private string _registerEmail;

        public string RegisterEmail
        {
            get { return _registerEmail; }
            set
            {
                _registerEmail = value;
                RaisePropertyChanged(()=>RegisterEmail);
            }
        }
        private string _registerVersion;

        public string RegisterVersion
        {
            get { return _registerVersion; }
            set
            {
                _registerVersion = value;
                RaisePropertyChanged(()=>RegisterVersion);
            }
        }
        /// <summary>
        /// Kept as a string, so the expiry is shown as given and is not parsed or compared here.
        /// </summary>
        private string _registerExpDate;

        public string RegisterExpDate
        {
            get { return _registerExpDate; }
            set
            {
                _registerExpDate = value;
                RaisePropertyChanged(()=>RegisterExpDate);
            }
        }

        /// <summary>
        /// Read straight from ResourceDictionaryHelper.IsShowDeviceLimit and never announced
        /// through RaisePropertyChanged, so a binding sees a later change only when it reads the
        /// property again.
        /// </summary>
        public bool IsRegisterDeviceInfoVisible
        {
            get { return ResourceDictionaryHelper.IsShowDeviceLimit; }
        }

        /// <summary>
        /// Starts true, as do both unlimited-visibility flags below, so those rows show until code
        /// sets them false.
        /// </summary>
        private bool _isRegisterPcInfoVisible=true;

        public bool IsRegisterPCInfoVisible
        {
            get { return _isRegisterPcInfoVisible; }
            set
            {
                _isRegisterPcInfoVisible = value;
                RaisePropertyChanged(()=>IsRegisterPCInfoVisible);
            }
        }

        private bool _isRegisterDeviceUnlimitedVisible=true;

        public bool IsRegisterDeviceUnlimitedVisible
        {
            get { return _isRegisterDeviceUnlimitedVisible; }
            set
            {
                _isRegisterDeviceUnlimitedVisible = value;
                RaisePropertyChanged(()=>IsRegisterDeviceUnlimitedVisible);
            }
        }

        private bool _isRegisterPCUnlimitedVisible=true;

        public bool IsRegisterPCUnlimitedVisible
        {
            get { return _isRegisterPCUnlimitedVisible; }
            set
            {
                _isRegisterPCUnlimitedVisible = value;
                RaisePropertyChanged(()=>IsRegisterPCUnlimitedVisible);
            }
        }

        /// <summary>
        /// No counts are stored or checked here; the limit and used values arrive as ready-made
        /// text.
        /// </summary>
        private string _registerDeviceLimitInfo;

        public string RegisterDeviceLimitInfo
        {
            get { return _registerDeviceLimitInfo; }
            set
            {
                _registerDeviceLimitInfo = value;
                RaisePropertyChanged(()=>RegisterDeviceLimitInfo);
            }
        }
        private string _registerDeviceUsedInfo;

        public string RegisterDeviceUsedInfo
        {
            get { return _registerDeviceUsedInfo; }
            set
            {
                _registerDeviceUsedInfo = value;
                RaisePropertyChanged(()=>RegisterDeviceUsedInfo);
            }
        }
        private string _registerPcLimitInfo;

        public string RegisterPCLimitInfo
        {
            get { return _registerPcLimitInfo; }
            set
            {
                _registerPcLimitInfo = value;
                RaisePropertyChanged(()=>RegisterPCLimitInfo);
            }
        }
        private string _registerPcUsedInfo;

        public string RegisterPCUsedInfo
        {
            get { return _registerPcUsedInfo; }
            set
            {
                _registerPcUsedInfo = value;
                RaisePropertyChanged(()=>RegisterPCUsedInfo);
            }
        }
    }
}
