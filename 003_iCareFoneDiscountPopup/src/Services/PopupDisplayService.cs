/*
 * Separates popup requests from the code that shows the popup. Each method only raises its
 * matching event and keeps no state, so a call does nothing unless a handler is subscribed.
 */
using System;

namespace iCareFone.DiscountPopup.Services
{
    /// <summary>
    /// 弹窗显示服务接口
    /// </summary>
    public interface IPopupDisplayService
    {
        void ShowDiscountPopup();
        void ClosePopup();
        /// <summary>
        /// 开始弹窗过渡动画（倒计时到达后，提升鼠标拦截高度）
        /// </summary>
        void StartPopupTransition();
        
        event EventHandler PopupShowRequested;
        event EventHandler PopupCloseRequested;
        /// <summary>
        /// 弹窗过渡动画开始事件
        /// </summary>
        event EventHandler PopupTransitionRequested;
    }

    /// <summary>
    /// 弹窗显示服务实现
    /// </summary>
    public class PopupDisplayService : IPopupDisplayService
    {
        public event EventHandler PopupShowRequested;
        public event EventHandler PopupCloseRequested;
        public event EventHandler PopupTransitionRequested;

        public void ShowDiscountPopup()
        {
            PopupShowRequested?.Invoke(this, EventArgs.Empty);
        }

        public void ClosePopup()
        {
            PopupCloseRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// As with the other two methods, handlers run synchronously before the call returns, and
        /// with no subscriber nothing happens.
        /// </summary>
        public void StartPopupTransition()
        {
            PopupTransitionRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
