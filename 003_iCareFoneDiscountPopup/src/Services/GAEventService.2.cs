using System;

namespace iCareFone.DiscountPopup.Services
{
    /// <summary>
    /// GA事件动作枚举
    /// </summary>
    public enum GAEventAction
    {
        /// <summary>
        /// These values are passed through GAEventArgs as is. How they become analytics fields is
        /// up to subscribers of GAEventSent.
        /// </summary>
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
        /// <summary>
        /// This is the only category, so every event comes from the discount popup.
        /// </summary>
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
}
