/*
 * Contract for the countdown: remaining time and its text form, start, stop and reset controls, an
 * event for each change, and disposal that releases the timer.
 */
using System;
using Microsoft.Win32;
using TS.Common.Helper;

namespace iCareFone.DiscountPopup.Services
{
    /// <summary>
    /// 倒计时服务接口
    /// </summary>
    public interface IDiscountTimerService : IDisposable
    {
        TimeSpan RemainingTime { get; }
        string FormattedTime { get; }
        bool IsRunning { get; }

        event EventHandler<TimeSpan> TimeUpdated;
        void Start();
        void Stop();
        void Reset();
    }
}
