using System;
using System.Runtime.InteropServices;

namespace CommonRegister.Web.JSObj
{
    /// <summary>
    /// window.external of the purchase page: the page hands over the paid order and the agreement link.
    /// </summary>
    [ComVisible(true)]
    public class BuyObjForScript
    {
        public Action<string> ActionGetOrderInfo { get; set; }
        public Action<string> ActionGetAgreementUrl { get; set; }

        /// <summary>Called by the page with the order JSON {"Email","Code"} once payment is done.</summary>
        public void GetOrderInfo(string orderJson)
        {
            ActionGetOrderInfo?.Invoke(orderJson);
        }

        public void GetAgreementUrl(string url)
        {
            ActionGetAgreementUrl?.Invoke(url);
        }
    }
}
