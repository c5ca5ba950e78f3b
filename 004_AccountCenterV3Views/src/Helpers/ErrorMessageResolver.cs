using System;
using System.Net.Http;
using AccountCenterV3.Views.Languages;

namespace AccountCenterV3.Views.Helpers
{
    /// <summary>
    /// Unified error message resolution class
    /// </summary>
    public static class ErrorMessageResolver
    {
        public static string ResolveTimeoutError()
        {
            return LanguageManager.GetString("Lang_Global_RequestTimedOutContactSupport")
                   ?? "Request timed out. Please try again or contact customer service";
        }

        public static string ResolveNetworkError()
        {
            return LanguageManager.GetString("Lang_Global_Networkexceptionpleasetryagainlater")
                   ?? "Network exception, please try again later";
        }

        /// <summary>
        /// Cancellation and timeout exceptions map to the timeout text; anything else gets the
        /// network text.
        /// </summary>
        public static string ResolveCommonError(Exception ex)
        {
            return IsTimeoutException(ex) ? ResolveTimeoutError() : ResolveNetworkError();
        }

        // ===== API response error code resolution =====

        /// <summary>
        /// Resolve error message by error code.
        /// 408 is forced to use the unified timeout message to avoid falling back
        /// to the generic network error label.
        /// </summary>
        public static string ResolveByCode(int code, string serverMessage, string defaultMessage = null)
        {
            // Order matters. 408 and -1 are handled before the per-code key lookup. Positive codes
            // try the "Error_{code}" resource, then the server message, then the default.
            if (code == 408)
            {
                return ResolveTimeoutError();
            }

            if (code == -1)
            {
                return ResolveNetworkError();
            }

            if (code > 0)
            {
                var resKey = $"Error_{code}";
                // GetString returns the key itself when the resource is missing; the server
                // message is used then.
                var localized = LanguageManager.GetString(resKey);
                if (!string.IsNullOrEmpty(localized) && localized != resKey) return localized;
            }
            if (!string.IsNullOrEmpty(serverMessage)) return serverMessage;
            return defaultMessage ?? ResolveNetworkError();
        }

        // ===== Scenario-specific resolution =====

        /// <summary>
        /// Login error resolution
        /// </summary>
        public static string ResolveLoginError(int code, string serverMessage)
        {
            // The "??" chains stop at the first non-null value. GetString gives back the key
            // itself when the resource is missing, so the later fallbacks are reached only if a
            // resource exists but is not a string.
            if (code == 401401 || code == 401405)
                return LanguageManager.GetString("Lang_Global_Emaildoesnotexist")
                       ?? LanguageManager.GetString($"Error_{code}")
                       ?? serverMessage
                       ?? "Email does not exist";
            if (code == 401511)
                return LanguageManager.GetString("Lang_Global_Incorrectpassword")
                       ?? LanguageManager.GetString("Error_401511")
                       ?? serverMessage
                       ?? "Incorrect password";
            if (code == 401510)
                return LanguageManager.GetString("Lang_Global_Incorrectpassword")
                       ?? serverMessage
                       ?? "Email or password incorrect";
            if (code == 401534)
                return LanguageManager.GetString("Lang_Global_AccountLocked10Minutes")
                       ?? serverMessage
                       ?? "Your account has been locked for 10 minutes. Please try again later.";
            // Unlisted codes go through the generic resolution, with the abnormal-account text as
            // the final default.
            return ResolveByCode(code, serverMessage, LanguageManager.GetString("Lang_Global_Theaccountisabnormalpleasecontactcustomerservice") ?? "Account is abnormal, please contact customer service.");
        }

        /// <summary>
        /// Send verification code error resolution
        /// </summary>
        public static string ResolveSendCodeError(int code, string serverMessage)
        {
            if (code == 401401 || code == 401405)
                return LanguageManager.GetString("Lang_Global_Emaildoesnotexist")
                       ?? LanguageManager.GetString($"Error_{code}")
                       ?? serverMessage
                       ?? "Email does not exist";
            return ResolveByCode(code, serverMessage, ResolveNetworkError());
        }

        /// <summary>
        /// Upgrade account error resolution
        /// </summary>
        public static string ResolveUpgradeError(int code, string serverMessage)
        {
            return ResolveByCode(code, serverMessage, LanguageManager.GetString("Lang_Global_UpgradeFailed") ?? "Upgrade failed, please try again.");
        }

        /// <summary>
        /// Resolve server business error message (for scenarios like agree terms).
        /// 408 is forced to use the unified timeout message to keep the
        /// behavior consistent with other business flows.
        /// </summary>
        public static string ResolveServerError(int code, string serverMessage)
        {
            return ResolveByCode(code, serverMessage, ResolveNetworkError());
        }

        /// <summary>
        /// Labels sent to analytics use fixed keys, not translated text. Zero and negative codes
        /// become "Error_Net".
        /// </summary>
        public static string ResolveGaErrorLabel(int code)
        {
            if (code == 408)
            {
                return "Error_408";
            }

            return code > 0 ? $"Error_{code}" : "Error_Net";
        }

        public static string ResolveGaErrorLabel(string message)
        {
            var normalized = message ?? string.Empty;
            // Also matches the Chinese word for timeout, so localized messages map to the same
            // label.
            if (normalized.IndexOf("timeout", StringComparison.OrdinalIgnoreCase) >= 0 ||
                normalized.IndexOf("timed out", StringComparison.OrdinalIgnoreCase) >= 0 ||
                normalized.Contains("超时"))
            {
                return "Error_408";
            }

            return "Error_Net";
        }

        public static string ResolveGaErrorLabel(Exception ex)
        {
            return IsTimeoutException(ex) ? ResolveGaErrorLabel(408) : ResolveGaErrorLabel(-1);
        }

        // ===== Error code mapping helpers =====

        /// <summary>
        /// Whether the email is not registered (401401/401405)
        /// </summary>
        public static bool IsEmailNotFound(int code) => code == 401401 || code == 401405;

        /// <summary>
        /// Whether email has already been registered.
        /// Codes 401400 and 401412 count as registered; business messages like "Already registered"
        /// are used as a fallback judgment.
        /// </summary>
        public static bool IsEmailAlreadyRegistered(int code, string message)
        {
            if (code == 401400 || code == 401412) return true;
            if (!string.IsNullOrEmpty(message))
            {
                var normalized = message.ToLowerInvariant();
                if (normalized.Contains("already registered") ||
                    normalized.Contains("already exists") ||
                    normalized.Contains("已注册") ||
                    normalized.Contains("已存在"))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsTimeoutException(Exception ex)
        {
            return ex is OperationCanceledException || ex is TimeoutException;
        }
    }
}
