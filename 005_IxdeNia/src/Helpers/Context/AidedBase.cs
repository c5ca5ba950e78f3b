/*
 * Static state shared by the purchase module: the host logger, the product id, default choices,
 * and the discount code, phone number and parameters from the last submission, used to refill the
 * form. It also has helpers for machine details, query strings and reading one JSON key. All of it
 * is static, so it lasts for the process and every purchase window sees the same values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxdeNia.Helpers.Context
{
    /// <summary>
    /// 购买模块的全局状态与公共方法
    /// </summary>
    public static class AidedBase
    {
        /// <summary>
        /// 宿主日志，可为空
        /// </summary>
        public static IPurchaseLogger LogProt { get; internal set; }

        /// <summary>
        /// 产品 pid（商品列表与联想应用配置按它请求）
        /// </summary>
        public static int ProductMinPid { get; internal set; }

        /// <summary>
        /// 是否测试环境，ApiUrlServer 首次使用时写入
        /// </summary>
        public static bool ApiIsTest { get; set; }

        /// <summary>
        /// 购买界面默认勾选同意政策
        /// </summary>
        public static bool AcceptTerms { get; internal set; }

        /// <summary>
        /// 套餐默认选中方式
        /// </summary>
        public static bool ComboIsCheckedType { get; internal set; }

        /// <summary>
        /// 上次提交的优惠码与手机号，重新打开界面时回填
        /// </summary>
        public static string OldDiscount { get; set; }

        /// <summary>
        /// Refilled into the form together with OldDiscount.
        /// </summary>
        public static string OldPhone { get; set; }

        /// <summary>
        /// Starts as an empty dictionary, so it can be enumerated before any submission.
        /// </summary>
        public static Dictionary<string, object> OldParamenter { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// 是否点击过获取验证码
        /// </summary>
        public static bool IsClickVerifyCode { get; set; }

        /// <summary>
        /// 当前套餐的统计标签
        /// </summary>
        public static string HttpComboGA { get; set; } = "";

        /// <summary>
        /// 本机校验信息：机器 GUID（Windows 注册表）与计算机名
        /// </summary>
        public static string ComputerInformation()
        {
            // Stays empty when the key or value is missing or the read fails; the result then
            // starts with a space.
            string machineGuid = "";
            try
            {
                // The 64-bit view makes a 32-bit process read the same key as a 64-bit one.
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                {
                    machineGuid = key?.GetValue("MachineGuid") as string ?? "";
                }
            }
            catch (Exception ex)
            {
                LogProt?.Error("ComputerInformation:", ex);
            }
            // Example: GUID G on host HOST gives "G HOST".
            return $"{machineGuid} {Environment.MachineName}";
        }

        /// <summary>
        /// 请求参数拼成 key=value&amp;key=value
        /// </summary>
        public static string GetHttpPatamenter(Dictionary<string, object> paramenter)
        {
            // Keys and values are percent-escaped. Example: {a:"x y", b:1} gives "a=x%20y&b=1". A
            // null value becomes an empty string, and pairs keep the dictionary's order.
            return string.Join("&", paramenter.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(Convert.ToString(p.Value))));
        }

        /// <summary>
        /// 读取 JSON 对象的一个键：字符串取其值，对象与数组取紧凑 JSON；没有该键或无法解析时为 ""
        /// </summary>
        public static string ReadJsonObjectKey(string json, string key)
        {
            try
            {
                // Text that is not a JSON object throws here and falls to the catch, giving "".
                JToken token = JObject.Parse(json)[key];
                if (token == null || token.Type == JTokenType.Null)
                {
                    return "";
                }
                if (token is JValue value)
                {
                    // Invariant culture keeps the format fixed: 1.5 gives "1.5" whatever the
                    // machine's locale, and true gives "True".
                    return Convert.ToString(value.Value, System.Globalization.CultureInfo.InvariantCulture);
                }
                // Example: {"a":[1,2]} with key a gives "[1,2]".
                return token.ToString(Formatting.None);
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
