/*
 * Holds the visibility switches for the account center's privilege display. Each switch sits in a
 * nullable field. A value missing from the config leaves the field null and the property reads
 * true, while the matching Has property tells whether a value was actually given. Clone copies
 * only given values, so the copy keeps the same distinction.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace AccountCenterV3.Utils.Config
{
    /// <summary>
    /// 账号中心权益展示显隐配置。
    /// 缺失字段使用默认值 true。
    /// </summary>
    public class PrivilegeDisplayConfig
    {
        /// <summary>
        /// Null means the key was absent; only an explicit value assigns these fields.
        /// </summary>
        private bool? _showExpiryDate;
        private bool? _showPcLimit;
        private bool? _showDeviceLimit;
        private bool? _showTimesLimit;
        private bool? _showSubscriptionTab;

        /// <summary>
        /// 是否展示到期时间。缺失时默认 true；显式 false 隐藏。
        /// </summary>
        [DefaultValue(true)]
        public bool ShowExpiryDate
        {
            // A config without this key reads true, and an explicit false hides it. Serialization
            // writes the getter's value, so an unset flag is saved as true and becomes explicit
            // after reloading.
            get { return _showExpiryDate ?? true; }
            set { _showExpiryDate = value; }
        }

        /// <summary>
        /// Kept out of JSON so it can report the set-or-unset state without becoming a config key
        /// itself.
        /// </summary>
        [JsonIgnore]
        internal bool HasShowExpiryDate => _showExpiryDate.HasValue;

        /// <summary>
        /// 是否展示电脑数授权卡。缺失时默认 true；显式 false 隐藏。
        /// </summary>
        [DefaultValue(true)]
        public bool ShowPcLimit
        {
            get { return _showPcLimit ?? true; }
            set { _showPcLimit = value; }
        }

        [JsonIgnore]
        internal bool HasShowPcLimit => _showPcLimit.HasValue;

        /// <summary>
        /// 是否展示设备数授权卡。缺失时默认 true；显式 false 隐藏。
        /// </summary>
        [DefaultValue(true)]
        public bool ShowDeviceLimit
        {
            get { return _showDeviceLimit ?? true; }
            set { _showDeviceLimit = value; }
        }

        [JsonIgnore]
        internal bool HasShowDeviceLimit => _showDeviceLimit.HasValue;

        /// <summary>
        /// 是否展示次数授权卡。缺失时默认 true；显式 false 隐藏。
        /// </summary>
        [DefaultValue(true)]
        public bool ShowTimesLimit
        {
            get { return _showTimesLimit ?? true; }
            set { _showTimesLimit = value; }
        }

        [JsonIgnore]
        internal bool HasShowTimesLimit => _showTimesLimit.HasValue;

        /// <summary>
        /// 是否展示订阅管理标签。缺失时默认 true；显式 false 隐藏。
        /// </summary>
        [DefaultValue(true)]
        public bool ShowSubscriptionTab
        {
            get { return _showSubscriptionTab ?? true; }
            set { _showSubscriptionTab = value; }
        }

        [JsonIgnore]
        internal bool HasShowSubscriptionTab => _showSubscriptionTab.HasValue;

        /// <summary>
        /// 创建当前显示配置的独立副本。
        /// </summary>
        public PrivilegeDisplayConfig Clone()
        {
            // Going through the Has checks keeps unset flags unset; copying the getters directly
            // would turn each of them into an explicit true.
            var clone = new PrivilegeDisplayConfig();

            if (HasShowExpiryDate)
                clone.ShowExpiryDate = ShowExpiryDate;
            if (HasShowPcLimit)
                clone.ShowPcLimit = ShowPcLimit;
            if (HasShowDeviceLimit)
                clone.ShowDeviceLimit = ShowDeviceLimit;
            if (HasShowTimesLimit)
                clone.ShowTimesLimit = ShowTimesLimit;
            if (HasShowSubscriptionTab)
                clone.ShowSubscriptionTab = ShowSubscriptionTab;

            return clone;
        }
    }
}
