// STAND-IN for the 360 QR payment SDK (a billing SDK; its library is not available here).
// Called members only. An order gets a ticket and a QR text; its status stays WaitPay (no payment
// made) until it is cancelled, or until a test's own call to SetPayStatus changes it.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace TS.Base
{
    public enum PayStatus
    {
        None,
        WaitPay,
        Paid,
        Cancelled,
        Failed,
        Expired
    }

    /// <summary>Order created by the SDK: the text the payer's phone scans.</summary>
    public struct PayOrderInfo
    {
        public string wszQrCode;
    }

    public static class SDK360Pay
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<uint, PayStatus> _orders = new Dictionary<uint, PayStatus>();
        private static uint _lastTicket;

        public static bool Initialize()
        {
            return true;
        }

        /// <summary>Creates an order from the server's order body; 0 when the body has no order number or amount.</summary>
        public static uint CreateOrder(string orderBodyJson, out PayOrderInfo orderInfo)
        {
            orderInfo = new PayOrderInfo();
            JObject body = JObject.Parse(orderBodyJson);
            string orderNo = (string)body["order_no"];
            long amount = body["amount"] == null ? 0 : (long)body["amount"];
            if (string.IsNullOrEmpty(orderNo) || amount <= 0)
            {
                return 0;
            }
            lock (_lock)
            {
                uint ticket = ++_lastTicket;
                _orders[ticket] = PayStatus.WaitPay;
                orderInfo.wszQrCode = "sdk360pay://order?order_no=" + System.Uri.EscapeDataString(orderNo) + "&amount=" + amount;
                return ticket;
            }
        }

        public static PayStatus QueryStatus(uint ticket)
        {
            lock (_lock)
            {
                PayStatus status;
                return _orders.TryGetValue(ticket, out status) ? status : PayStatus.None;
            }
        }

        public static void CancelOrder(uint ticket)
        {
            lock (_lock)
            {
                if (_orders.ContainsKey(ticket) && _orders[ticket] == PayStatus.WaitPay)
                {
                    _orders[ticket] = PayStatus.Cancelled;
                }
            }
        }

        /// <summary>Test hook: the last ticket handed out.</summary>
        public static uint LastTicket
        {
            get { lock (_lock) { return _lastTicket; } }
        }

        /// <summary>Test hook: sets an order's status, as a payer's action would.</summary>
        public static void SetPayStatus(uint ticket, PayStatus status)
        {
            lock (_lock)
            {
                if (_orders.ContainsKey(ticket))
                {
                    _orders[ticket] = status;
                }
            }
        }
    }
}
