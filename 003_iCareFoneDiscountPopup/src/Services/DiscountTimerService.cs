/*
 * Runs a countdown on a one-second DispatcherTimer and raises TimeUpdated with the new remaining
 * time after each tick. The starting value is the time elapsed since a start timestamp kept in the
 * local-machine registry. On first run that timestamp is written one day in the past, so the first
 * countdown starts at about 24 hours. Reset goes back to the value computed at construction and
 * does not read the registry again. After passing zero the countdown wraps to 24 hours, so it
 * never ends by itself.
 */
using System;
using System.Globalization;
using System.Windows.Threading;
using Microsoft.Win32;
using TS.Common.Helper;

namespace iCareFone.DiscountPopup.Services
{
    /// <summary>
    /// 倒计时服务实现
    /// </summary>
    public class DiscountTimerService : IDiscountTimerService
    {
        private readonly DispatcherTimer _timer;
        private TimeSpan _remainingTime;
        /// <summary>
        /// Guards _remainingTime, so RemainingTime can be read from threads other than the one that
        /// runs the timer.
        /// </summary>
        private readonly object _lock = new object();

        // 使用独立的 Registry key 存储首次计数时间，避免 clean/repair 时被团队干掉
        private const string DiscountRegistryPath = @"SOFTWARE\Peldabex\iCarefone";
        private const string DiscountStartTimeValueName = "DiscountStartTime";
        private const string DiscountStartTimeFormat = "yyyy-MM-dd HH:mm:ss";
        
        private readonly TimeSpan _initialTime;
        
        public TimeSpan RemainingTime 
        { 
            get 
            { 
                lock (_lock)
                {
                    return _remainingTime;
                }
            }
            private set
            {
                lock (_lock)
                {
                    _remainingTime = value;
                }
            }
        }
        
        public string FormattedTime
        {
            get
            {
                // 格式化为 HH:mm:ss
                return RemainingTime.ToString(@"hh\:mm\:ss");
            }
        }
        
        public bool IsRunning => _timer.IsEnabled;

        public event EventHandler<TimeSpan> TimeUpdated;

        public DiscountTimerService(TimeSpan? initialTime = null)
        {
            // 使用计数时长优惠 对应的Registry Key
            DateTime startTime;
            try
            {
                // The view follows the OS bitness, so a 32-bit process reads the 64-bit hive and
                // not a redirected copy.
                var localKey = Environment.Is64BitOperatingSystem
                    ? RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                    : RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

                var existingValue = RegistryHelper.GetRegistryData(localKey, DiscountRegistryPath, DiscountStartTimeValueName);

                // A missing value fails both parses and lands here, as on first run; the new start
                // time is written so that later runs keep counting from it.
                if (!TryParseStartTime(existingValue, out startTime))
                {
                    // 如果无法从Registry读取，使用默认值（前一天，确保显示24:00:00）
                    startTime = DateTime.Now.AddDays(-1);
                    // 保存到Registry
                    SaveStartTime(localKey, startTime);
                }
                else if (!string.Equals(existingValue, FormatStartTime(startTime), StringComparison.Ordinal))
                {
                    // 兼容旧格式（如 yyyy/MM/dd HH:mm:ss），统一覆盖为当前格式
                    SaveStartTime(localKey, startTime);
                }
            }
            catch
            {
                // 发生任何异常时使用默认值（前一天，确保显示24:00:00）
                startTime = DateTime.Now.AddDays(-1);
            }
            
            // An explicit initialTime takes precedence; otherwise the remaining time equals the
            // elapsed time, so a start stored 26 hours ago gives a TimeSpan of 26 hours.
            _initialTime = initialTime ?? (DateTime.Now - startTime);
            RemainingTime = _initialTime;

            // DispatcherTimer raises Tick on the dispatcher of the thread that created it, so
            // build the service on the UI thread when handlers touch UI.
            _timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            _timer.Tick += OnTimerTick;
        }

        private static bool TryParseStartTime(string value, out DateTime startTime)
        {
            // The canonical invariant format is tried first, then a current-culture parse, which
            // accepts older stored forms; null or empty input fails both.
            if (DateTime.TryParseExact(value, DiscountStartTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out startTime))
            {
                return true;
            }

            return DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out startTime);
        }

        private static string FormatStartTime(DateTime startTime)
        {
            return startTime.ToString(DiscountStartTimeFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Write failures, such as missing rights on the local-machine hive, are swallowed, so the
        /// next run again starts one day back.
        /// </summary>
        private static void SaveStartTime(RegistryKey localKey, DateTime startTime)
        {
            try
            {
                RegistryHelper.SetRegistryData(localKey, DiscountRegistryPath, DiscountStartTimeValueName, FormatStartTime(startTime));
            }
            catch (Exception)
            {
            }
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            // Worked example: at 00:00:00 the value becomes 24 hours, and the same tick then
            // subtracts a second and reports 23:59:59.
            if (RemainingTime <= TimeSpan.Zero)
            {
                // 当倒计时到达或小于00:00:00时，重置为24小时
                RemainingTime = TimeSpan.FromHours(24);
            }
            
            // After the reset above this test always passes, so every tick takes off one second
            // and raises TimeUpdated.
            if (RemainingTime > TimeSpan.Zero)
            {
                RemainingTime = RemainingTime.Subtract(TimeSpan.FromSeconds(1));
                TimeUpdated?.Invoke(this, RemainingTime);
            }
        }

        public void Start()
        {
            if (!_timer.IsEnabled)
            {
                _timer.Start();
            }
        }

        public void Stop()
        {
            _timer.Stop();
        }

        /// <summary>
        /// The timer stays stopped after Reset; call Start to count again.
        /// </summary>
        public void Reset()
        {
            Stop();
            RemainingTime = _initialTime;
            TimeUpdated?.Invoke(this, RemainingTime);
        }

        public void Dispose()
        {
            _timer.Stop();
            _timer.Tick -= OnTimerTick;
            TimeUpdated = null;
        }
    }
}
