using System;
using System.Collections.Generic;
using System.Net.Http;
using AccountCenterV3.Models;
using AccountCenterV3.Services.Clients;
using AccountCenterV3.Services.Exceptions;
using AccountCenterV3.Services.Models;
using AccountCenterV3.Utils.Config;
using Newtonsoft.Json;

namespace AccountCenterV3.Services.Interfaces
{
    /// <summary>
    /// 账号中心初始化选项
    /// </summary>
    public class AccountCenterInitializationOptions
    {
        public string ConfigPath { get; set; }

        public ILogger Logger { get; set; }
        public ProductConfigSection ProductConfigSection { get; set; }
        public IRequestExternalAccountInfo RequestExternalAccountInfo { get; set; }

        /// <summary>
        /// Optional main-product mapping injected by the host application.
        /// </summary>
        public ProductInfoMappingConfiguration ProductInfoMapping { get; set; }
    }

    /// <summary>
    /// 登录状态变化事件参数
    /// </summary>
    public class LoginStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// 登录结果码
        /// </summary>
        public RegisterResultCode ResultCode { get; set; }

        /// <summary>
        /// 用户信息
        /// </summary>
        public UserInfo UserInfo { get; set; }

        /// <summary>
        /// 权益信息，加载有失败概率
        /// </summary>
        public UserPermissions[] UserPermissions { get; set; }
    }

    /// <summary>
    /// GA 埋点通知事件参数
    /// Core 层发出通知，App 层订阅并实现真实上报
    /// </summary>
    public class GaNotifyEventArgs : EventArgs
    {
        public string Category { get; set; }
        public string Action { get; set; }
        public Dictionary<string, string> Labels { get; set; }
    }

    /// <summary>
    /// 外链请求事件参数（服务端 trigger-external-link 返回后触发）
    /// Core 层发出通知，App 层订阅处理弹窗/追踪/打开浏览器
    /// </summary>
    public class ExternalLinkRequestEventArgs : EventArgs
    {
        /// <summary>
        /// 外链 key（如 Account_Upgrade2MaxPlan）
        /// </summary>
        public string DccKey { get; set; }

        /// <summary>
        /// 默认 URL
        /// </summary>
        public string DefaultUrl { get; set; }

        /// <summary>
        /// 追踪码（钱包查看弹窗时使用）
        /// </summary>
        public string TrackingCode { get; set; }

        /// <summary>
        /// 来源标识（如 Wallet）
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// 元数据字典（token/data_type/scene/as_id 等）
        /// App 层根据 Source 和 Metadata 判断是否弹窗、弹窗时传哪些参数
        /// </summary>
        public IDictionary<string, string> Metadata { get; set; }
    }

    /// <summary>
    /// 语言文化信息变化事件参数
    /// </summary>
    public class CultureInfoChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The culture is stored as given; null is not rejected here.
        /// </summary>
        public CultureInfoChangedEventArgs(System.Globalization.CultureInfo cultureInfo)
        {
            CultureInfo = cultureInfo;
        }

        /// <summary>
        /// The private setter fixes the culture at construction, so handlers cannot replace it for
        /// later handlers.
        /// </summary>
        public System.Globalization.CultureInfo CultureInfo { get; private set; }
    }

    /// <summary>
    /// 用户权益信息刷新事件参数
    /// 触发场景：
    /// 1. 定时器刷新成功（刷新间隔30分钟）
    /// 2. 登录成功后刷新
    /// 3. 充值成功后刷新
    /// </summary>
    public class UserEntitlementsChangedEventArgs : EventArgs
    {
        /// <summary>
        /// 用户信息
        /// </summary>
        public UserInfo UserInfo { get; set; }

        /// <summary>
        /// 权益数组（多个独立权益结构，每种独立计算）
        /// </summary>
        public UserPermissions[] UserPermissions { get; set; }

        /// <summary>
        /// 触发原因：Login / Recharge / AutoRefresh / Other
        /// </summary>
        public string ChangeSource { get; set; }
    }

    /// <summary>
    /// Bundles the access token with user data, so serializing a snapshot with default
    /// Newtonsoft.Json settings writes the token out too.
    /// </summary>
    public class UserEntitlementsSnapshot
    {
        public UserInfo UserInfo { get; set; }

        public UserPermissions[] Permissions { get; set; }

        public string AccessToken { get; set; }
    }
}
