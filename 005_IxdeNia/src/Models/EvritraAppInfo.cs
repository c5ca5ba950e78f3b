using Newtonsoft.Json;

namespace IxdeNia.Models
{
    /// <summary>
    /// 联想收银台应用配置（/api/v1/external/app/config），交给 LYSDK2.GetDeviceID
    /// </summary>
    public class EvritraAppInfo
    {
        public EvritraAppInfo(string appId, string mchId, string priKey)
        {
            AppID = appId;
            MchID = mchId;
            Key = priKey;
        }

        [JsonProperty("app_id")]
        public string AppID { get; set; }

        [JsonProperty("mch_id")]
        public string MchID { get; set; }

        /// <summary>
        /// 私钥只交给支付调用，不写进设备号请求
        /// </summary>
        [JsonIgnore]
        public string Key { get; set; }
    }
}
