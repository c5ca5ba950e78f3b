/*
 * Maps culture names to PIDs for one key and provides lookup, update and copy helpers around the
 * LanguagePidMapping dictionary.
 */
using AccountCenterV3.Utils.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.AccessControl;
using System.Xml.Serialization;

namespace AccountCenterV3.Utils.Config
{
    /// <summary>
    /// Key与PID映射配置类 - 根据用户偏好语言返回不同的PID
    /// </summary>
    public class KeyPidMappingConfig
    {
        /// <summary>
        /// Key名称(如: 24H2专业版、24H2娱乐版)
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// 根据当前语言获取对应的PID
        /// </summary>
        public int GetPidForLanguage(CultureInfo cultureInfo)
        {
            if (LanguagePidMapping != null)
            {
                int pid;
                string matchedCultureName;
                // The helper's filter accepts only positive PIDs, so a mapping to 0 or below
                // counts as not found.
                if (LanguageMappingHelper.TryGetByCultureOrPrefix(LanguagePidMapping, cultureInfo, out matchedCultureName, out pid, value => value > 0))
                {
                    return pid;
                }
            }

            // 如果没有找到对应语言的PID，尝试返回中文(zh-CN)的PID
            int chinesePid;
            // The zh-CN fallback is a plain dictionary lookup without the positive filter, so any
            // stored value is returned.
            if (LanguagePidMapping != null && LanguagePidMapping.TryGetValue("zh-CN", out chinesePid))
            {
                return chinesePid;
            }

            return 0; // 没有找到则返回0
        }

        /// <summary>
        /// 设置指定语言的PID
        /// </summary>
        public void SetPidForLanguage(CultureInfo cultureInfo, int pid)
        {
            // The dictionary is created even when cultureInfo is null and nothing is stored.
            if (LanguagePidMapping == null)
            {
                LanguagePidMapping = new Dictionary<string, int>();
            }

            if (cultureInfo == null)
            {
                return;
            }

            // The key is the Name of the culture returned by NormalizeProjectCulture, not
            // necessarily the name of the culture passed in.
            LanguagePidMapping[LanguageMappingHelper.NormalizeProjectCulture(cultureInfo).Name] = pid;
        }

        /// <summary>
        /// 创建深拷贝
        /// </summary>
        public KeyPidMappingConfig Clone()
        {
            // The copy compares keys ignoring case, and a null mapping becomes an empty
            // dictionary.
            return new KeyPidMappingConfig
            {
                Key = Key,
                LanguagePidMapping = LanguagePidMapping == null
                    ? new Dictionary<string, int>()
                    : new Dictionary<string, int>(LanguagePidMapping, StringComparer.OrdinalIgnoreCase)
            };
        }

        /// <summary>
        /// 语言与PID映射字典
        /// </summary>
        public Dictionary<string, int> LanguagePidMapping { get; set; } = new Dictionary<string, int>();
    }
}
