/*
 * Thin wrappers over Newtonsoft.Json's JsonConvert with its default settings, turning an object
 * into JSON text and JSON text back into a typed value.
 */
using Newtonsoft.Json;

namespace AccountCenterV3.Utils
{
    /// <summary>
    /// JSON 序列化工具
    /// </summary>
    public static class JsonUtils
    {
        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
