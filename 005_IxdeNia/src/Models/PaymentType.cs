namespace IxdeNia.Models
{
    /// <summary>
    /// 支付方式：官网购物车、360扫码支付、联想收银台
    /// </summary>
    public enum PaymentType
    {
        Default,
        Payment_360,
        Payment_Evritra
    }
}
