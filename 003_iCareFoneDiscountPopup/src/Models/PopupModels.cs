/*
 * Carries the popup's bindable animation and carousel state, a null-tolerant pairing of plan list
 * and channel, and the JSON shape of product prices by term. PopupAnimationState sends every
 * setter except AnimationDurationMs through SetProperty, which raises PropertyChanged only when a
 * value really changes. Its constructor seeds popup index 1, a three-card carousel and a 3000 ms
 * autoplay. PlansWithChannelResult swaps null inputs for an empty list or the default channel
 * constant, so consumers can skip null checks. ProductInfo maps three price entries, each holding
 * price and list price as strings.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Newtonsoft.Json;

namespace iCareFone.DiscountPopup.Models
{
    /// <summary>
    /// 弹窗动画状态模型
    /// </summary>
    public class PopupAnimationState : INotifyPropertyChanged
    {
        private bool _isAnimating;
        private bool _showAnimation;
        private bool _isPositionChanging;
        private double _currentX;
        private double _currentY;
        private double _targetX;
        private double _targetY;
        /// <summary>
        /// The popup index starts at 1 while the card index starts at 0, so the two count from
        /// different bases.
        /// </summary>
        private int _currentPopupIndex;
        private int _currentCardIndex;
        private int _totalCards;
        private bool _isCarouselAnimating;
        private bool _autoPlayEnabled;
        private int _autoPlayIntervalMs;

        public bool IsAnimating
        {
            get => _isAnimating;
            set => SetProperty(ref _isAnimating, value);
        }

        public bool ShowAnimation
        {
            get => _showAnimation;
            set => SetProperty(ref _showAnimation, value);
        }

        public bool IsPositionChanging
        {
            get => _isPositionChanging;
            set => SetProperty(ref _isPositionChanging, value);
        }

        public double CurrentX
        {
            get => _currentX;
            set => SetProperty(ref _currentX, value);
        }

        public double CurrentY
        {
            get => _currentY;
            set => SetProperty(ref _currentY, value);
        }

        public double TargetX
        {
            get => _targetX;
            set => SetProperty(ref _targetX, value);
        }

        public double TargetY
        {
            get => _targetY;
            set => SetProperty(ref _targetY, value);
        }

        public int CurrentPopupIndex
        {
            get => _currentPopupIndex;
            set => SetProperty(ref _currentPopupIndex, value);
        }

        public int CurrentCardIndex
        {
            get => _currentCardIndex;
            set => SetProperty(ref _currentCardIndex, value);
        }

        public int TotalCards
        {
            get => _totalCards;
            set => SetProperty(ref _totalCards, value);
        }

        public bool IsCarouselAnimating
        {
            get => _isCarouselAnimating;
            set => SetProperty(ref _isCarouselAnimating, value);
        }

        public bool AutoPlayEnabled
        {
            get => _autoPlayEnabled;
            set => SetProperty(ref _autoPlayEnabled, value);
        }

        public int AutoPlayIntervalMs
        {
            get => _autoPlayIntervalMs;
            set => SetProperty(ref _autoPlayIntervalMs, value);
        }

        /// <summary>
        /// A plain auto-property: changing it raises no PropertyChanged, unlike every other setting
        /// in this class.
        /// </summary>
        public int AnimationDurationMs { get; set; } = 2000;

        /// <summary>
        /// No handler can be attached while the constructor runs, so these assignments notify
        /// nobody; they only set the starting values.
        /// </summary>
        public PopupAnimationState()
        {
            IsAnimating = false;
            ShowAnimation = false;
            IsPositionChanging = false;
            CurrentPopupIndex = 1;
            CurrentX = 0;
            CurrentY = 0;
            TargetX = 0;
            TargetY = 0;
            CurrentCardIndex = 0;
            TotalCards = 3; // Card1, Card2, Card3
            IsCarouselAnimating = false;
            AutoPlayEnabled = true;
            AutoPlayIntervalMs = 3000; // 3 seconds interval
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual, so a subclass can hook every notification raised through SetProperty.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false and skips the event when the value is equal. For example, assigning
        /// AutoPlayIntervalMs = 3000 again fires nothing.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(storage, value))
                return false;
            
            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }

    /// <summary>
    /// 套餐列表与渠道的包装类
    /// </summary>
    public class PlansWithChannelResult
    {
        public List<SubscriptionPlan> Plans { get; set; }
        public string Channel { get; set; }

        public PlansWithChannelResult(List<SubscriptionPlan> plans, string channel)
        {
            // A null list becomes empty, so a null passed in still gives Plans.Count == 0 for
            // callers to iterate.
            Plans = plans ?? new List<SubscriptionPlan>();
            // Only null falls back to Constants.DefaultChannel; an empty string is kept as given.
            Channel = channel ?? Constants.DefaultChannel;
        }
    }

    /// <summary>
    /// ProductInfo API 响应模型
    /// </summary>
    public class ProductInfo
    {
        /// <summary>
        /// Lan, Channel and Site have no JsonProperty, so Json.NET matches them by member name,
        /// case-insensitively by default.
        /// </summary>
        public string Lan { get; set; }

        public string Channel { get; set; }

        public string Site { get; set; }

        /// <summary>
        /// Each key names a one-PC license for one term; a key missing from the JSON leaves its
        /// property null.
        /// </summary>
        [JsonProperty("one_month_one_pc")]
        public PriceDetail OneMonth { get; set; }

        [JsonProperty("one_year_one_pc")]
        public PriceDetail OneYear { get; set; }

        [JsonProperty("lifetime_one_pc")]
        public PriceDetail Lifetime { get; set; }
    }

    public class PriceDetail
    {
        /// <summary>
        /// Both values are kept verbatim as strings, so any numeric use needs parsing by the
        /// caller.
        /// </summary>
        [JsonProperty("price")]
        public string Price { get; set; }

        [JsonProperty("list_price")]
        public string ListPrice { get; set; }
    }
}
