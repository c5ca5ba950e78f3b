namespace IxdeNia.Models
{
    /// <summary>
    /// 页面提示状态
    /// </summary>
    public enum ToastType
    {
        None,
        Loading,
        Refresh,
        Networkerror,
        InternetError,
        OrderFailedFeedBack,
        PayDelayFeedBack
    }
}
