namespace AccountCenterV3.Services.Models
{
    /// <summary>
    /// 表示单个子产品权益查询在 SDK 层确定的最终状态。
    /// </summary>
    public enum SubProductEntitlementStatus
    {
        /// <summary>成功读取到可信 HTTP 200 业务信封。</summary>
        Succeeded = 0,
        /// <summary>查询被取消、超时、限流或遇到服务端暂时性失败，本次结果未知。</summary>
        Unavailable = 1,
        /// <summary>请求可信，但接口明确返回 success=0。</summary>
        BusinessRejected = 2,
        /// <summary>当前语言包未配置该子产品的主产品或当前项目 PID。</summary>
        NotConfigured = 3
    }
}
