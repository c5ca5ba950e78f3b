/*
 * Account-center failures are modelled as one abstract base exception that carries a numeric
 * ErrorCode and a message, plus one subclass per failure. Each subclass hands a fixed code and
 * fixed English text to the base constructor. Callers can catch the base type and branch on
 * ErrorCode, or catch a specific subclass.
 */
using System;

namespace AccountCenterV3.Services.Exceptions
{
    /// <summary>
    /// 账号中心异常基类
    /// </summary>
    public abstract class AccountCenterException : Exception
    {
        /// <summary>
        /// 错误代码
        /// </summary>
        public int ErrorCode { get; }

        /// <summary>
        /// 错误消息
        /// </summary>
        public string ErrorMessage { get; }

        /// <summary>
        /// Protected, so only subclasses create instances. The same text also goes to Exception's
        /// message, so for these subclasses Message and ErrorMessage carry identical text.
        /// </summary>
        protected AccountCenterException(int errorCode, string errorMessage)
            : base(errorMessage)
        {
            // Both values are get-only and are set once here, so an instance's code and message
            // cannot change after construction.
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }
    }

    /// <summary>
    /// 网络超时异常
    /// </summary>
    public class NetworkTimeoutException : AccountCenterException
    {
        public NetworkTimeoutException()
            : base(401801, "Network request timeout, please try again later")
        {
        }
    }

    /// <summary>
    /// 账号密码错误异常
    /// </summary>
    public class InvalidCredentialsException : AccountCenterException
    {
        public InvalidCredentialsException()
            : base(401510, "Email or password incorrect")
        {
        }
    }

    /// <summary>
    /// PC 限制异常
    /// </summary>
    public class PcLimitExceededException : AccountCenterException
    {
        public PcLimitExceededException()
            : base(401524, "Login failed, your available PC limit has been exceeded, please repurchase on the official website.")
        {
        }
    }

    /// <summary>
    /// 注册码已过期异常
    /// </summary>
    public class RegistrationCodeExpiredException : AccountCenterException
    {
        public RegistrationCodeExpiredException()
            : base(401523, "Registration code expired")
        {
        }
    }

    /// <summary>
    /// 账户已存在异常
    /// </summary>
    public class AccountExistsException : AccountCenterException
    {
        /// <summary>
        /// The email is interpolated into the message as given. A null email leaves an empty gap in
        /// the text rather than throwing.
        /// </summary>
        public AccountExistsException(string email)
            : base(401562, $"The system detected that your account {email} already exists and has an independent password set. Please log in with your account password.")
        {
        }
    }

    /// <summary>
    /// 账户被禁用异常
    /// </summary>
    public class AccountDisabledException : AccountCenterException
    {
        public AccountDisabledException()
            : base(401522, "Account has been disabled or blacklisted")
        {
        }
    }
}
