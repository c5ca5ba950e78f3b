/*
 * Checks an e-mail address's shape with ordered text checks, no regular expression, returning the
 * first failing reason; IsValidEmail is true only when no reason comes back.
 */
using System.Linq;

namespace AccountCenterV3.Utils
{
    /// <summary>
    /// 字符串工具
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// 邮箱格式校验
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            return GetEmailValidationFailureReason(email) == null;
        }

        /// <summary>
        /// 返回邮箱格式不合法的原因；合法时返回 null
        /// </summary>
        public static string GetEmailValidationFailureReason(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return "Email is empty";
            if (email.Any(char.IsWhiteSpace))
                return "Email contains whitespace";

            var parts = email.Split('@');
            if (parts.Length != 2)
                return "Email must contain exactly one '@'";
            if (parts[0].Length == 0)
                return "Email has no name before '@'";

            var domain = parts[1];
            if (domain.Length == 0)
                return "Email has no domain after '@'";
            // The domain needs a dot that is neither first nor last and no two dots together:
            // "b.c" passes, while "com", ".com", "b." and "b..c" fail.
            if (domain.IndexOf('.') <= 0 || domain.EndsWith(".") || domain.Contains(".."))
                return "Email domain is invalid";

            return null;
        }
    }
}
