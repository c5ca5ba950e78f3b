/*
 * Supplies the discount plans from a JSON map embedded in the assembly, keyed by product id. Each
 * product's month, year and lifetime tiers become SubscriptionPlan entries, returned with a
 * channel tag. Any failure on the way, from a missing resource to malformed JSON or an unknown id,
 * yields three fixed default plans with the "seo" channel. The subscription flag is a static field
 * set from outside the service. Helper methods turn purchase links, auth fields and localised
 * price strings from goods details into plan values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using iCareFone.DiscountPopup.Models;

namespace iCareFone.DiscountPopup.Services
{
    /// <summary>
    /// 订阅服务实现
    /// </summary>
    public class SubscriptionService : ISubscriptionService
    {
        /// <summary>
        /// Static, so SetSubscriptionStatus affects every instance in the process; it starts as
        /// false.
        /// </summary>
        private static bool _isSubscribed = false;
        
        private readonly HttpClient _httpClient;
        private const string ApiBaseUrl = "https://api.peldabex.example";
        
        public SubscriptionService()
        {
            _httpClient = new HttpClient();
            _httpClient.Timeout = TimeSpan.FromSeconds(10);
        }
        
        // 检查用户是否已经订阅
        public bool IsUserSubscribed()
        {
            return _isSubscribed;
        }
        
        // 设置订阅状态（用于测试）
        public static void SetSubscriptionStatus(bool isSubscribed)
        {
            _isSubscribed = isSubscribed;
        }
        
        
        // 从资源文件获取JSON
        public string GetJsonFromResource()
        {
            // The name must match the embedded resource's manifest name, which is built from the
            // default namespace and the resource's folder path.
            var resourceName = "iCareFone.DiscountPopup.Resources.datas.json";
            
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    return null; // 如果找不到资源，返回null而不是抛出异常
                }
                
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
        
        // 获取订阅计划 - 委托给带渠道的方法，仅返回计划列表以保持兼容
        public async Task<List<SubscriptionPlan>> GetPlansAsync(int pid)
        {
            try
            {
                // The plans are returned as GetPlansWithChannelAsync built them, and the channel
                // is dropped.
                var result = await GetPlansWithChannelAsync(pid);
                return result.Plans;
            }
            catch (Exception)
            {
                return GetDefaultPlans();
            }
        }

        /// <summary>
        /// 从JSON资源获取方案列表及渠道标识
        /// - pid: 产品ID，用于过滤
        /// - channel: 渠道，供上层使用
        /// </summary>
        /// <param name="pid">产品ID，按 pid 匹配</param>
        /// <returns>包含方案列表和渠道的结果</returns>
        public async Task<PlansWithChannelResult> GetPlansWithChannelAsync(int pid)
        {
            // Declared async with no await, so the body runs synchronously on the calling thread
            // and the returned task is already complete.
            try
            {
                var jsonData = GetJsonFromResource();
                // A null string from a missing resource makes this call throw, and the catch below
                // turns that into the defaults.
                var productMap = JsonConvert.DeserializeObject<Dictionary<string, ProductInfo>>(jsonData);
                
                // Keys are the decimal text of the id, so pid 1234 looks up "1234"; an id not in
                // the map gives the defaults, not an empty list.
                if (productMap == null || !productMap.ContainsKey(pid.ToString()))
                {
                    return new PlansWithChannelResult(GetDefaultPlans(), Constants.DefaultChannel);
                }

                var productInfo = productMap[pid.ToString()];
                
                // 映射到订阅计划：OneMonth -> month, OneYear -> year, Lifetime -> lifetime
                var plans = new List<SubscriptionPlan>();

                // Tiers are added in the order month, year, lifetime, each only if present, so a
                // product with no tiers returns an empty list and not the defaults.
                if (productInfo.OneMonth != null)
                {
                    // ListPrice becomes the original price and Price the discounted one; each tier
                    // has a fixed DccParam, c21, c22 or c23, the same as in the defaults.
                    plans.Add(new SubscriptionPlan
                    {
                        Id = "month",
                        Name = "Month License",
                        OriginalPrice = productInfo.OneMonth.ListPrice,
                        DiscountedPrice = productInfo.OneMonth.Price,
                        DccParam = "a=c21",
                        IsHighlighted = false
                    });
                }

                if (productInfo.OneYear != null)
                {
                    plans.Add(new SubscriptionPlan
                    {
                        Id = "year",
                        Name = "Year License",
                        OriginalPrice = productInfo.OneYear.ListPrice,
                        DiscountedPrice = productInfo.OneYear.Price,
                        DccParam = "a=c22",
                        IsHighlighted = false
                    });
                }

                if (productInfo.Lifetime != null)
                {
                    // Only the lifetime tier is marked as highlighted.
                    plans.Add(new SubscriptionPlan
                    {
                        Id = "lifetime",
                        Name = "Lifetime License",
                        OriginalPrice = productInfo.Lifetime.ListPrice,
                        DiscountedPrice = productInfo.Lifetime.Price,
                        DccParam = "a=c23",
                        IsHighlighted = true
                    });
                }

                // An empty or missing channel becomes "seo"; any other value, such as "ppc", is
                // passed through unchanged.
                var channel = string.IsNullOrEmpty(productInfo.Channel) ? Constants.DefaultChannel : productInfo.Channel;
                return new PlansWithChannelResult(plans, channel);
            }
            catch
            {
                // 发生任何错误，直接返回默认价格
                return new PlansWithChannelResult(GetDefaultPlans(), Constants.DefaultChannel);
            }
        }
        
        
        // 将商品详情映射为订阅计划
        private SubscriptionPlan MapToPlan(GoodsDetail detail)
        {
            // 从buyLink中提取a参数作为dccParam
            string dccParam = ExtractDccParam(detail.BuyLink);
            
            // 根据authField确定方案名称
            string planName = GetPlanName(detail.AuthField);
            
            // The goods id becomes the plan id and the prices become strings through ToString(); a
            // plan is highlighted only when IsRecommended is exactly 1.
            return new SubscriptionPlan
            {
                Id = detail.GoodsId.ToString(),
                Name = planName,
                OriginalPrice = detail.InitUnitPrice.ToString(),
                DiscountedPrice = detail.UnitPrice.ToString(),
                DccParam = dccParam,
                IsHighlighted = detail.IsRecommended == 1
            };
        }
        
        // 从购买链接中提取a参数
        private string ExtractDccParam(string buyLink)
        {
            // Empty links, like every parse failure below, give "a=c21".
            if (string.IsNullOrEmpty(buyLink))
            {
                return "a=c21"; // 默认值
            }
            
            try
            {
                // new Uri rejects a relative link with an exception, which is caught and gives the
                // default.
                var uri = new Uri(buyLink);
                var query = uri.Query;
                
                if (!string.IsNullOrEmpty(query) && query.StartsWith("?"))
                {
                    // Example: the query "?a=c22&x=1" gives "a=c22", with the value kept as it
                    // appears in the escaped query; a repeated key makes ToDictionary throw, which
                    // is caught, so the default is returned.
                    var queryParams = query.Substring(1).Split('&')
                        .Select(p => p.Split('='))
                        .ToDictionary(s => s[0], s => s.Length > 1 ? s[1] : "");
                    
                    if (queryParams.TryGetValue("a", out string aValue))
                    {
                        return "a=" + aValue;
                    }
                }
            }
            catch
            {
                // 忽略解析错误
            }
            
            return "a=c21"; // 默认值
        }
        
        // 获取方案名称
        private string GetPlanName(string authField)
        {
            // The match ignores case; a null or unknown field gives "Subscription".
            switch (authField?.ToLower())
            {
                case "lifetime":
                    return "Lifetime License";
                case "year":
                    return "Year License";
                case "quarter":
                    return "Quarter License";
                case "month":
                    return "Month License";
                case "week":
                    return "Week License";
                case "day":
                    return "Day License";
                default:
                    return "Subscription";
            }
        }
        
        // 根据语言获取产品ID
        private long GetProductId(string language)
        {
            // Codes starting with "en" give 101 and all others give 100; a null code throws.
            return language.StartsWith("en") ? 101 : 100; // 示例逻辑
        }
        
        // 解析价格字符串
        private decimal ParsePrice(string priceString)
        {
            // Null, empty or whitespace-only input gives 0.
            if (string.IsNullOrWhiteSpace(priceString))
            {
                return 0m;
            }
            
            try
            {
                // 清除货币符号和多余的空格
                string cleanedPrice = priceString.Trim();
                // 移除常见的货币符号
                cleanedPrice = cleanedPrice.Replace("$", "")
                                           .Replace("€", "")
                                           .Replace("£", "")
                                           .Replace("¥", "")
                                           .Replace("₩", "")
                                           .Replace("฿", "")
                                           .Replace("NT$", "")
                                           .Replace(" ", "");  // 移除空格
                
                // 检查是否是欧洲格式（逗号作为小数点），如 "1.234,56" 或 "1,234.56"
                // 如果有逗号且不是用作千位分隔符，则转换为点
                if (cleanedPrice.Contains(",") && cleanedPrice.Contains("."))
                {
                    // 判断哪个是小数点
                    int lastCommaIndex = cleanedPrice.LastIndexOf(",");
                    int lastDotIndex = cleanedPrice.LastIndexOf(".");
                    
                    // When both separators are present, whichever comes last is the decimal point:
                    // "1.234,56" loses its dots and turns its comma into a point, giving
                    // "1234.56", while "1,234.56" loses its commas, also giving "1234.56".
                    if (lastCommaIndex > lastDotIndex) // 逗号在点之后，逗号是小数点
                    {
                        cleanedPrice = cleanedPrice.Replace(".", "").Replace(",", ".");
                    }
                    else // 点在逗号之后，点是小数点
                    {
                        cleanedPrice = cleanedPrice.Replace(",", "");
                    }
                }
                else if (cleanedPrice.Contains(",") && cleanedPrice.Contains(" ")) // 可能是格式 "12,34 €"    
                {
                    cleanedPrice = cleanedPrice.Replace(",", ".").Split(' ')[0];
                }
                else if (cleanedPrice.Contains(",") && !cleanedPrice.Contains(".")) // 可能是欧洲格式
                {
                    // Example: "12,5" becomes "12.5".
                    cleanedPrice = cleanedPrice.Replace(",", ".");
                }
                
                // 使用不变文化进行解析
                if (decimal.TryParse(cleanedPrice, System.Globalization.NumberStyles.Any,
                                     System.Globalization.CultureInfo.InvariantCulture, out decimal result))
                {
                    // NumberStyles.Any under the invariant culture also accepts a leading sign,
                    // parentheses for negatives and exponent notation.
                    return result;
                }
                else
                {
                    // A failed parse gives 0 and not an exception, so 0 also marks an unreadable
                    // price.
                    return 0m; // 解析失败返回默认值
                }
            }
            catch (Exception)
            {
                return 0m; // 返回默认值
            }
        }
        
        // 获取默认的三个方案
        private List<SubscriptionPlan> GetDefaultPlans()
        {
            // Fixed fallback prices kept as strings: month and year are sold at list price, and
            // lifetime at 41.96 against 59.95, about 70% of list.
            return new List<SubscriptionPlan>
            {
                new SubscriptionPlan
                {
                    Id = "month",
                    Name = "Month License",
                    OriginalPrice = "29.95",
                    DiscountedPrice = "29.95",
                    DccParam = "a=c21",
                    IsHighlighted = false
                },
                new SubscriptionPlan
                {
                    Id = "year",
                    Name = "Year License",
                    OriginalPrice = "49.95",
                    DiscountedPrice = "49.95",
                    DccParam = "a=c22",
                    IsHighlighted = false
                },
                new SubscriptionPlan
                {
                    Id = "lifetime",
                    Name = "Lifetime License",
                    OriginalPrice = "59.95",
                    DiscountedPrice = "41.96",
                    DccParam = "a=c23",
                    IsHighlighted = true
                }
            };
        }
    }
}
