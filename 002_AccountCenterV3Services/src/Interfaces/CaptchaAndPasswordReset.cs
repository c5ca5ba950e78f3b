namespace AccountCenterV3.Services.Interfaces
{
    /// <summary>
    /// 验证码请求参数
    /// </summary>
    public class CaptchaRequest
    {
        /// <summary>
        /// 邮箱地址
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// 类型: 1为登录初始化请求 2为重置密码初始化请求（验证码发送者为关注者类型时为 3 和 4）
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// 场景（验证码使用者为关注者类型时需要）
        /// </summary>
        public int Scene { get; set; }
    }

    /// <summary>
    /// 验证码获取结果
    /// </summary>
    public class VerificationCodeResult
    {
        /// <summary>
        /// 返回编码
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// 是否成功
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// 请求ID
        /// </summary>
        public string RequestId { get; set; }

        /// <summary>
        /// 响应消息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 响应token
        /// </summary>
        public string Token { get; set; }
    }

    /// <summary>
    /// 密码重置请求参数
    /// </summary>
    public class PasswordResetRequest
    {
        /// <summary>
        /// 用户邮箱地址（或手机号、或咔咔账号、或关注者用户ID）
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// 验证码
        /// </summary>
        public string VerificationCode { get; set; }

        /// <summary>
        /// 新密码
        /// </summary>
        public string NewPassword { get; set; }

        /// <summary>
        /// 验证码获取时返回的参数
        /// </summary>
        public string Token { get; set; }
    }

    /// <summary>
    /// 密码重置结果
    /// </summary>
    public class PasswordResetResult
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// 返回编码
        /// </summary>
        public int Code { get; set; }
    }
}
