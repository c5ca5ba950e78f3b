/*
 * Holds the popup's pricing and promotion defaults, plus a bindable subscription plan record.
 * DiscountSettings is a plain settings bag; its constructor fills a 24-hour countdown, three
 * prices and two display strings. SubscriptionPlan carries plan fields mapped to JSON names. It
 * raises change notifications only for IsVisible and IsCurrent, and gives placeholder text for
 * Description and CountdownText when they are unset.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Newtonsoft.Json;
using iCareFone.DiscountPopup.ViewModels;

namespace iCareFone.DiscountPopup.Models
{
    /// <summary>
    /// 折扣设置模型
    /// </summary>
    public class DiscountSettings
    {
        /// <summary>
        /// 倒计时时长（默认24小时）
        /// </summary>
        public TimeSpan CountdownDuration { get; set; }

        /// <summary>
        /// 终身折扣价
        /// </summary>
        public decimal LifetimeDiscountedPrice { get; set; }

        /// <summary>
        /// 终身原价
        /// </summary>
        public decimal LifetimeOriginalPrice { get; set; }

        /// <summary>
        /// 月度购买价格
        /// </summary>
        public decimal MonthPrice { get; set; }

        /// <summary>
        /// 年度购买价格
        /// </summary>
        public decimal YearPrice { get; set; }

        /// <summary>
        /// 推广活动文本
        /// </summary>
        public string PromotionText { get; set; }

        /// <summary>
        /// 折扣标签文本
        /// </summary>
        public string DiscountText { get; set; }

        /// <summary>
        /// Prices use decimal literals (M suffix), so amounts such as 41.96 are stored exactly
        /// rather than as binary doubles.
        /// </summary>
        public DiscountSettings()
        {
            CountdownDuration = TimeSpan.FromHours(24);
            LifetimeDiscountedPrice = 41.96M;
            LifetimeOriginalPrice = 59.95M;
            MonthPrice = 29.95M;
            YearPrice = 49.95M;
            PromotionText = "Peldabex iCareFone 用户超过100万 限时补贴";
            DiscountText = "70% OFF";
        }
    }

    /// <summary>
    /// Prices are held as strings, so any currency formatting comes from whoever fills them;
    /// BuyCommand is only stored here and is assigned by the caller.
    /// </summary>
    public class SubscriptionPlan : INotifyPropertyChanged
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        
        [JsonProperty("name")]
        public string Name { get; set; }
        
        [JsonProperty("originalPrice")]
        public string OriginalPrice { get; set; }
        
        [JsonProperty("discountedPrice")]
        public string DiscountedPrice { get; set; }
        
        [JsonProperty("dccParam")]
        public string DccParam { get; set; }
        
        [JsonProperty("isHighlighted")]
        public bool IsHighlighted { get; set; }
        
        private bool _isVisible;
        /// <summary>
        /// Only IsVisible and IsCurrent go through SetProperty; later changes to any other property
        /// are not pushed to bound UI.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }
        
        private bool _isCurrent;
        public bool IsCurrent
        {
            get => _isCurrent;
            set => SetProperty(ref _isCurrent, value);
        }
        
        private string _price;
        
        private string _description;
        public string Description
        {
            // A null value reads as the single-license default text, so bindings never get null,
            // and assigning null restores the default.
            get => _description ?? "1 PC License";
            set => _description = value;
        }
        
        private string _countdownText;
        public string CountdownText
        {
            // Falls back to a full-day placeholder until a string is assigned; assignment raises
            // no PropertyChanged.
            get => _countdownText ?? "23:59:59";
            set => _countdownText = value;
        }

        private ICommand _buyCommand;
        public ICommand BuyCommand
        {
            get => _buyCommand;
            set => _buyCommand = value;
        }
        
        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Uses object.Equals, so nulls and boxed values compare without throwing. An unchanged
        /// value returns false and skips notification: setting IsVisible to true twice fires one
        /// event.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(storage, value))
                return false;

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers the null-conditional invoke does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
