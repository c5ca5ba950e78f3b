namespace IxdeNia.Models
{
    /// <summary>
    /// 联想收银台支付结果
    /// </summary>
    public enum LYPayError
    {
        ERROR_SUCCEED,
        ERROR_NETWORK,
        ERROR_SMSCODE,
        ERROR_CANCEL,
        ERROR_PAY,
        ERROR_DEVICEID,
        ERROR_ORDER_EXPIRATION,
        UNKNOWN
    }
}
