using System;
using System.Collections.Generic;

namespace iCareFone.DiscountPopup.Services
{
    /// <summary>
    /// GA事件参数类
    /// </summary>
    public class GAEventArgs : EventArgs
    {
        public GAEventCategory Category { get; set; }
        public GAEventAction Action { get; set; }
        /// <summary>
        /// Labels may be null when the caller passes no extra data.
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
        /// <summary>
        /// This event is the only output. With no subscriber, SendGAEvent does nothing.
        /// </summary>
        public event EventHandler<GAEventArgs> GAEventSent;
        
        /// <summary>
        /// Subscribers run synchronously on the caller's thread, and any exception they throw
        /// reaches the caller.
        /// </summary>
        public void SendGAEvent(GAEventArgs args)
        {
            // 触发事件通知外部处理
            GAEventSent?.Invoke(this, args);
        }
    }
}
