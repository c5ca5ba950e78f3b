using System.Net.Http.Headers;

namespace AccountCenterV3.Services
{
    /// <summary>
    /// Numeric values are fixed, and 11 to 18 and 29 to 98 are unused, so code that stores or
    /// compares the numbers keeps working only if existing values are never renumbered.
    /// </summary>
    public enum RegisterResultCode
    {
        /// <summary>
        /// 成功
        /// </summary>
        REGISTER_RESULT_SUCCESS = 0,
        /// <summary>
        /// 序列化账号无效
        /// </summary>
        REGISTER_RESULT_CODE_INVALID = 1,
        /// <summary>
        /// 邮箱账号无效
        /// </summary>
        REGISTER_RESULT_EMAI_LINVALID = 2,
        /// <summary>
        /// 过期
        /// </summary>
        REGISTER_RESULT_EXPIRE = 3,
        /// <summary>
        /// Pc限制
        /// </summary>
        REGISTER_RESULT_PC_LIMITED = 4,
        /// <summary>
        /// 黑名单限制
        /// </summary>
        REGISTER_RESULT_BLACKLIST = 5,
        /// <summary>
        /// 没有购买产品
        /// </summary>
        REGISTER_RESULT_NO_BUY_ITEM = 6,
        /// <summary>
        /// 设备限制
        /// </summary>
        REGISTER_RESULT_DEVICE_LIMITED = 7,
        /// <summary>
        /// 网络错误
        /// </summary>
        REGISTER_RESULT_NO_NETWORK = 8,
        /// <summary>
        /// 超时
        /// </summary>
        REGISTER_RESULT_TIMEOUT = 9,
        /// <summary>
        /// 邮箱账号已经存在
        /// </summary>
        REGISTER_RESULT_ACCOUNT_EXISTS = 10,
        /// <summary>
        /// 用户取消操作
        /// </summary>
        REGISTER_RESULT_USER_CANCELLED = 19,
        /// <summary>
        /// 用户登出操作
        /// </summary>
        REGISTER_RESULT_USER_LOGOUT = 20,
        /// <summary>
        /// 操作频繁
        /// </summary>
        REGISTER_RESULT_TOO_FREQUENT = 21,
        /// <summary>
        /// 参数无效
        /// </summary>
        REGISTER_RESULT_PARAM_INVALID = 22,
        /// <summary>
        /// 参数格式错误
        /// </summary>
        REGISTER_RESULT_PARAM_FORMAT_ERROR = 23,
        /// <summary>
        /// 系统错误
        /// </summary>
        REGISTER_RESULT_SYSTEM_ERROR = 24,
        /// <summary>
        /// 没有可用账号
        /// </summary>
        REGISTER_RESULT_NO_VALID_ACCOUNT = 25,
        /// <summary>
        /// 服务端错误
        /// </summary>
        REGISTER_RESULT_SERVER_ERROR = 26,
        /// <summary>
        /// 外部服务错误
        /// </summary>
        REGISTER_RESULT_EXTERNAL_SERVICE_ERROR = 27,
        /// <summary>
        /// 外部网络错误
        /// </summary>
        REGISTER_RESULT_EXTERNAL_NETWORK_ERROR = 28,
        /// <summary>
        /// 未知错误
        /// </summary>
        REGISTER_RESULT_UNKNOWN = 99,
    }

    /// <summary>
    /// Failed is pinned to 0, so a default value reads as failure; the later members take 1, 2 and
    /// onward in declaration order.
    /// </summary>
    public enum DeviceRegisterStatus
    {
        /// <summary>
        /// 失败
        /// </summary>
        Failed = 0,
        /// <summary>
        /// 成功
        /// </summary>
        Success,
        /// <summary>
        /// PC激活数超限
        /// </summary>
        PcLimitExceeded,
        /// <summary>
        /// 设备激活数超限
        /// </summary>
        DeviceLimitExceeded,
        /// <summary>
        /// 网络错误
        /// </summary>
        NetworkError,
        /// <summary>
        /// This member shares the enum's name and takes the next value after NetworkError.
        /// </summary>
        DeviceRegisterStatus,
    }

    /// <summary>
    /// No explicit values, so each member's number follows its position; inserting one shifts the
    /// later ones.
    /// </summary>
    public enum ConsumeType
    {
        Coins,
        Score,
        /// <summary>
        /// 流量文件数
        /// </summary>
        Files,
        Flow,
        /// <summary>
        /// 设备激活次数/转码次数
        /// </summary>
        Times
    }
}
