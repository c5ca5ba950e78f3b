/*
 * Shapes the orders reply as an array of ProductOrderInfo records, each with order ids, amount,
 * currency, status, creation time and goods name.
 */
namespace CommonRegister.Models.HttpJsons
{
    public class AccountOrdersResponseData
    {
        public ProductOrderInfo[] orders { get; set; }
    }

    public class ProductOrderInfo
    {
        public string platform_oid { get; set; }
        public string custom_oid { get; set; }
        public float amount { get; set; }
        public string currency { get; set; }
        public int status { get; set; }
        public int create_time { get; set; }
        public string goods_name { get; set; }


        public string FormatAmount
        {
            get
            {
                // An amount of 9.9 with currency USD gives "9.9 (USD)".
                return string.Format("{0} ({1})", amount, currency);
            }
        }
    }
}
