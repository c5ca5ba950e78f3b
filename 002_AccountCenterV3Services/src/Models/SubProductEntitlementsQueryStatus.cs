namespace AccountCenterV3.Services.Models
{
    /// <summary>
    /// 表示嵌入式子产品权益接口的完整读取状态。
    /// </summary>
    public enum SubProductEntitlementsQueryStatus
    {
        /// <summary>全部子产品权益已成功读取。</summary>
        Succeeded = 0,
        /// <summary>当前实例尚未调用 Init。</summary>
        NotInitialized = 1,
        /// <summary>当前本地缓存没有 access token。</summary>
        NotLoggedIn = 2,
        /// <summary>当前语言包没有配置任何子产品。</summary>
        NoSubProductsConfigured = 3,
        /// <summary>至少一个子产品成功，但至少一个失败。</summary>
        PartialFailure = 4,
        /// <summary>查询前后 access token 或实例已经变化，本次结果不得写入新状态。</summary>
        SessionChanged = 5,
        /// <summary>本次响应语言上下文或品牌与当前配置或会话品牌不一致。</summary>
        ConfigurationMismatch = 6,
        /// <summary>本次响应语言上下文不满足接口要求，可能是跨语言复用访问令牌。</summary>
        UnauthorizedContext = 7,
        /// <summary>服务端明确限流或暂时不可用，当前结果未知。</summary>
        RateLimited = 8,
        /// <summary>网络、超时或服务端暂时不可用，当前结果未知。</summary>
        RequestFailed = 9,
        /// <summary>HTTP 或 JSON 信封无法作为可信权益响应解释。</summary>
        ResponseInvalid = 10,
        /// <summary>请求可信，但业务响应明确拒绝本次查询。</summary>
        BusinessRejected = 11
    }
}
