using System.Collections.Generic;
using IxdeNia.Helpers.Context;
using Newtonsoft.Json;

namespace IxdeNia.Models
{
    /// <summary>
    /// 产品套餐（商品列表接口 /api/v1/goods 的一项）
    /// </summary>
    public class Combo : ContextBase
    {
        private bool _isChecked;

        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("site_id")]
        public int SiteId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("support_renewal")]
        public bool IsSupportRenewal { get; set; }

        [JsonProperty("recommend")]
        public int Recommend { get; set; }

        [JsonProperty("cart")]
        public int Cart { get; set; }

        [JsonProperty("price")]
        public double Price { get; set; }

        [JsonProperty("former_price")]
        public double FormerPrice { get; set; }

        [JsonProperty("payment_methods")]
        public List<PaymentMethod> PaymentMethods { get; set; }

        /// <summary>
        /// 界面选中状态
        /// </summary>
        [JsonIgnore]
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }
    }

    /// <summary>
    /// 套餐支持的支付方式
    /// </summary>
    public class PaymentMethod
    {
        [JsonProperty("type")]
        public int Type { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
