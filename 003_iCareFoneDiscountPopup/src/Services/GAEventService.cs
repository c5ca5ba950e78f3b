/*
 * Describes analytics events as a category, an action and optional string labels. GAEventService
 * only raises GAEventSent, so whatever subscribes does the real sending, and with no subscriber
 * the event is dropped.
 */
using System;
using System.Collections.Generic;

namespace iCareFone.DiscountPopup.Services
{
    /// <summary>
    /// GA事件动作枚举
    /// </summary>
    public enum GAEventAction
    {
        Show,           // 弹窗显示
        Close,          // 弹窗关闭
        ClickBuy,       // 点击购买按钮
        ClickMonth,     // 点击月度许可证
        ClickYear,      // 点击年度许可证
        ClickLifetime,  // 点击终身许可证
        TimerExpired,   // 倒计时结束
        Interaction     // 用户与页面的交互点击操作
    }

    /// <summary>
    /// GA事件分类
    /// </summary>
    public enum GAEventCategory
    {
        DiscountPopup   // 折扣弹窗相关事件
    }

    /// <summary>
    /// GA事件服务接口
    /// </summary>
    public interface IGAEventService
    {
        void SendGAEvent(GAEventArgs args);
        event EventHandler<GAEventArgs> GAEventSent;
    }

    /// <summary>
    /// GA事件参数类
    /// </summary>
    public class GAEventArgs : EventArgs
    {
        public GAEventCategory Category { get; set; }
        public GAEventAction Action { get; set; }
        /// <summary>
        /// Null when the constructor gets no labels, so handlers must check it before reading.
        /// </summary>
        public Dictionary<string, string> Labels { get; set; }
        
        public GAEventArgs(GAEventCategory category, GAEventAction action, Dictionary<string, string> labels = null)
        {
            Category = category;
            Action = action;
            Labels = labels;
        }
    }
    
    /// <summary>
    /// GA事件服务实现
    /// </summary>
    public class GAEventService : IGAEventService
    {
        public event EventHandler<GAEventArgs> GAEventSent;
        
        /// <summary>
        /// Handlers run synchronously on the caller's thread, and an exception from one reaches the
        /// caller.
        /// </summary>
        public void SendGAEvent(GAEventArgs args)
        {
            // 触发事件通知外部处理
            GAEventSent?.Invoke(this, args);
        }
    }
}
