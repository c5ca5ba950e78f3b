/*
 * Holds the bindable data for a subscription-change screen. SubscriptionPlanItem describes one
 * purchasable plan, and PrivilegeInfoItem describes the account's current entitlements as display
 * text. Each string or flag property that has a backing field raises a change notification through
 * BaseViewModel when set, so a bound view refreshes as values are replaced. A plan's selection is
 * reported outward through a callback supplied at construction, and whoever receives that callback
 * decides how IsSelected changes across plans.
 */
using AccountCenterV3.Utils.Helpers;
using System;
using System.Windows;
using System.Windows.Input;

namespace AccountCenterV3.Views.ViewModels
{
    /// <summary>
    /// 订阅方案项 - 用于 UI 绑定
    /// </summary>
    public class SubscriptionPlanItem : BaseViewModel
    {
        /// <summary>
        /// Backing fields for the notifying properties. Prices and the period unit are kept as
        /// ready-to-show strings, so this class does no arithmetic or currency formatting.
        /// </summary>
        private bool _isSelected;
        private bool _isRecommended;
        private string _packageInfo;
        private string _currentPrice;
        private string _originalPrice;
        private string _periodUnit;

        /// <summary>
        /// 是否被选中
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // The notification is raised on every assignment, even when the new value equals
                // the old one. This class never clears IsSelected on other plans, so keeping a
                // single selection is left to the onSelect handler.
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// 是否为推荐方案
        /// </summary>
        public bool IsRecommended
        {
            get { return _isRecommended; }
            set
            {
                _isRecommended = value;
                OnPropertyChanged("IsRecommended");
            }
        }

        /// <summary>
        /// 套餐信息
        /// </summary>
        public string PackageInfo
        {
            get { return _packageInfo; }
            set
            {
                _packageInfo = value;
                OnPropertyChanged("PackageInfo");
            }
        }

        /// <summary>
        /// 当前价格
        /// </summary>
        public string CurrentPrice
        {
            get { return _currentPrice; }
            set
            {
                _currentPrice = value;
                OnPropertyChanged("CurrentPrice");
            }
        }

        /// <summary>
        /// 原价
        /// </summary>
        public string OriginalPrice
        {
            get { return _originalPrice; }
            set
            {
                _originalPrice = value;
                OnPropertyChanged("OriginalPrice");
            }
        }

        /// <summary>
        /// 计费周期单位
        /// </summary>
        public string PeriodUnit
        {
            get { return _periodUnit; }
            set
            {
                _periodUnit = value;
                OnPropertyChanged("PeriodUnit");
            }
        }

        /// <summary>
        /// 商品 ID
        /// </summary>
        public int GoodsId { get; set; }

        /// <summary>
        /// 产品 ID
        /// </summary>
        public int Pid { get; set; }

        /// <summary>
        /// 授权字段
        /// </summary>
        public string AuthField { get; set; }

        /// <summary>
        /// 购买链接
        /// </summary>
        public string BuyLink { get; set; }

        /// <summary>
        /// 货币
        /// </summary>
        public string Currency { get; set; }

        /// <summary>
        /// 选中命令
        /// </summary>
        public ICommand SelectCommand { get; }

        /// <summary>
        /// onSelect may be null, in which case running SelectCommand does nothing. GoodsId, Pid,
        /// AuthField, BuyLink and Currency are plain auto-properties that raise no notification, so
        /// bindings are not told if they change after the item is shown.
        /// </summary>
        public SubscriptionPlanItem(Action<SubscriptionPlanItem> onSelect)
        {
            // Passing this lets one handler shared by all plan items know which item was clicked.
            // The lambda captures this item, so the command stays tied to it.
            SelectCommand = new RelayCommand(() => onSelect?.Invoke(this), null);
        }
    }

    /// <summary>
    /// 权益信息项 - 用于 UI 绑定
    /// </summary>
    public class PrivilegeInfoItem : BaseViewModel
    {
        /// <summary>
        /// Every field holds preformatted display text. The class derives nothing from dates or
        /// counts, so callers must build ExpiryDate, ExpiryNotice and the limit strings themselves.
        /// </summary>
        private string _expiryDate;
        private string _expiryNotice;
        private string _pcLimit;
        private string _deviceLimit;
        private string _timesLimit;
        private string _scoreLimit;

        /// <summary>
        /// 到期时间显示
        /// </summary>
        public string ExpiryDate
        {
            get { return _expiryDate; }
            set
            {
                // As with the plan item, the change event fires on each set, so the view is
                // updated by replacing the whole text.
                _expiryDate = value;
                OnPropertyChanged("ExpiryDate");
            }
        }

        /// <summary>
        /// 到期提示文本
        /// </summary>
        public string ExpiryNotice
        {
            get { return _expiryNotice; }
            set
            {
                _expiryNotice = value;
                OnPropertyChanged("ExpiryNotice");
            }
        }

        /// <summary>
        /// 电脑数量限制显示
        /// </summary>
        public string PcLimit
        {
            get { return _pcLimit; }
            set
            {
                _pcLimit = value;
                OnPropertyChanged("PcLimit");
            }
        }

        /// <summary>
        /// 设备数量限制显示
        /// </summary>
        public string DeviceLimit
        {
            get { return _deviceLimit; }
            set
            {
                _deviceLimit = value;
                OnPropertyChanged("DeviceLimit");
            }
        }

        /// <summary>
        /// 使用次数限制显示
        /// </summary>
        public string TimesLimit
        {
            get { return _timesLimit; }
            set
            {
                _timesLimit = value;
                OnPropertyChanged("TimesLimit");
            }
        }

        /// <summary>
        /// 积分限制显示
        /// </summary>
        public string ScoreLimit
        {
            get { return _scoreLimit; }
            set
            {
                _scoreLimit = value;
                OnPropertyChanged("ScoreLimit");
            }
        }
    }
}
