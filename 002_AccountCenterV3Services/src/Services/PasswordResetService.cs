/*
 * Runs a password reset against the account HTTP API. SendVerificationCodeAsync asks the server to
 * send a verification code for an email and returns the server's request id and token.
 * ResetPasswordAsync posts a token, code and new password to the v1 endpoint, while
 * ResetPasswordV2Async posts only a verify token and password to a v2 endpoint. The base URL,
 * client id and secret are read once at construction and reused on every call. Each method
 * validates input locally and returns a failed result without any network call when a check fails.
 * Exceptions become failed results instead of propagating: 408 for timeouts and -1 for anything
 * else.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AccountCenterV3.Services.Clients;
using AccountCenterV3.Services.Interfaces;
using AccountCenterV3.Utils;
using AccountCenterV3.Utils.Config;
using Newtonsoft.Json;

namespace AccountCenterV3.Services.Services
{
    /// <summary>
    /// Password reset service implementation.
    /// </summary>
    public class PasswordResetService : IPasswordResetService
    {
        private readonly IApiClient _apiClient;
        private readonly string _apiBaseUrl;
        private readonly string _clientId;
        private readonly string _clientSecret;

        /// <summary>
        /// Creates a new password reset service instance.
        /// </summary>
        /// <param name="apiClient">API client instance.</param>
        /// <param name="apiBaseUrl">API base URL, read from configuration when empty.</param>
        /// <exception cref="ArgumentNullException">Thrown when apiClient is null.</exception>
        public PasswordResetService(IApiClient apiClient, string apiBaseUrl = null)
        {
            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
            // Only null falls back to the configured base URL; an empty string passed in is kept
            // as it is.
            _apiBaseUrl = apiBaseUrl ?? ConfigManager.Instance.ApiBaseUrl;
            // The client credentials are captured at construction, so later configuration changes
            // are not seen by this instance. Of the calls here, only the captcha request body
            // carries them.
            _clientId = ConfigManager.Instance.ClientId;
            _clientSecret = ConfigManager.Instance.ClientSecret;
        }

        /// <summary>
        /// Sends a verification code.
        /// </summary>
        /// <param name="request">CAPTCHA request, including email and type.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>VerificationCodeResult representing the verification code send status.</returns>
        public async Task<VerificationCodeResult> SendVerificationCodeAsync(CaptchaRequest request, CancellationToken cancellationToken = default)
        {
            // A null request throws on first access inside this try. Like a cancellation, it ends
            // in the generic catch with Code -1.
            try
            {
                // Validate request parameters
                if (string.IsNullOrEmpty(request.Email) || !StringUtils.IsValidEmail(request.Email))
                {
                    // Log detailed email validation failure reason
                    try
                    {
                        // Logging is wrapped on its own so that a failure in the reason lookup or
                        // in the logger cannot replace the validation result returned below.
                        var failureReason = StringUtils.GetEmailValidationFailureReason(request.Email);
                        AccountCenterManager.Instance.Logger.Warn($"PasswordReset send code validation failed: {failureReason} (input: {request.Email})");
                    }
                    catch { /* Ignore logging errors */ }

                    // No Code is assigned on local validation failures, unlike server rejections
                    // below, which copy the response code.
                    return new VerificationCodeResult
                    {
                        Success = false,
                        ErrorMessage = "Please enter a valid email address"
                    };
                }

                // Prepare API request body
                var requestBody = new
                {
                    email = request.Email,
                    type = request.Type,
                    scene = request.Scene,
                    pid = AccountCenterManager.Instance.GetMainProductPid(),
                    brand_id = ConfigManager.Instance.Product?.BrandId ?? 0,
                    clientId = _clientId,
                    clientSecret = _clientSecret
                };

                // Send POST request
                var response = await _apiClient.PostAsync<ApiCaptchaResponse>(
                    $"{_apiBaseUrl}/api/v1/captcha/send", requestBody, null, cancellationToken).ConfigureAwait(false);

                // Handle response
                if (response.Code == 200)
                {
                    // Only a code of 200 in the response body counts as success. RequestId and
                    // Token are read through Data with null-propagation, so a success without data
                    // still returns Success true with both values null.
                    return new VerificationCodeResult
                    {
                        Code = response.Code,
                        Success = true,
                        RequestId = response.Data?.RequestId,
                        Token = response.Data?.Token,
                        Message = response.Msg
                    };
                }
                else
                {
                    // Server rejections carry the response's own code and msg. A null response
                    // instead throws on the Code check and is reported as Code -1.
                    return new VerificationCodeResult
                    {
                        Code = response.Code,
                        Success = false,
                        ErrorMessage = response.Msg
                    };
                }
            }
            catch (TimeoutException)
            {
                // Return a consistent timeout error
                return new VerificationCodeResult
                {
                    Code = 408,
                    Success = false,
                    ErrorMessage = null
                };
            }
            catch (Exception)
            {
                // Return a generic network error
                return new VerificationCodeResult
                {
                    Code = -1,
                    Success = false,
                    ErrorMessage = null
                };
            }
        }

        /// <summary>
        /// Resets user password.
        /// </summary>
        /// <param name="request">Reset request, including email, verification code, and new password.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>PasswordResetResult representing the reset result.</returns>
        public async Task<PasswordResetResult> ResetPasswordAsync(PasswordResetRequest request, CancellationToken cancellationToken = default)
        {
            // Checks run in a fixed order and stop at the first failure: token, email, code
            // length, non-empty password, then strength. Only the first problem is reported.
            try
            {
                // Validate request parameters
                if (string.IsNullOrEmpty(request.Token))
                {
                    return new PasswordResetResult
                    {
                        Success = false,
                        ErrorMessage = "Missing verification token, please get the verification code first"
                    };
                }

                if (string.IsNullOrEmpty(request.Email) || !StringUtils.IsValidEmail(request.Email))
                {
                    // Log detailed email validation failure reason
                    try
                    {
                        var failureReason = StringUtils.GetEmailValidationFailureReason(request.Email);
                        AccountCenterManager.Instance.Logger.Warn($"PasswordReset v1 email validation failed: {failureReason} (input: {request.Email})");
                    }
                    catch { /* Ignore logging errors */ }

                    return new PasswordResetResult
                    {
                        Success = false,
                        ErrorMessage = "Please enter a valid email address"
                    };
                }

                // Only the length is checked here: '123456' and 'abc123' both pass, while '12345'
                // fails.
                if (string.IsNullOrEmpty(request.VerificationCode) || request.VerificationCode.Length != 6)
                {
                    return new PasswordResetResult
                    {
                        Success = false,
                        ErrorMessage = "Please enter a 6-digit verification code"
                    };
                }

                if (string.IsNullOrEmpty(request.NewPassword))
                {
                    return new PasswordResetResult
                    {
                        Success = false,
                        ErrorMessage = "Please enter a new password"
                    };
                }

                // The message returned below is fixed text; the detailed reason from SecurityUtils
                // is only logged.
                if (!SecurityUtils.ValidatePasswordStrength(request.NewPassword))
                {
                    // Get detailed validation failure reason
                    try
                    {
                        var failureReason = SecurityUtils.GetPasswordValidationFailureReason(request.NewPassword);
                        // Only the password length goes into the log, not the password itself.
                        AccountCenterManager.Instance.Logger.Warn($"PasswordReset v1 validation failed: {failureReason} (length: {request.NewPassword?.Length ?? 0})");
                    }
                    catch { /* Ignore logging errors */ }

                    return new PasswordResetResult
                    {
                        Success = false,
                        ErrorMessage = "Password strength does not meet requirements (8-100 characters, combining at least 2 of numbers, letters, symbols)"
                    };
                }

                // Prepare API request body
                var requestBody = new
                {
                    token = request.Token,
                    code = request.VerificationCode,
                    password = request.NewPassword,
                    confirm_password = request.NewPassword // API requires a confirmation password
                };

                // Send POST request
                var response = await _apiClient.PostAsync<ApiResponse>(
                    $"{_apiBaseUrl}/api/v1/account/find-password", requestBody, null, cancellationToken).ConfigureAwait(false);

                // Handle response
                if (response.Code == 200)
                {
                    // Success carries no Code or message; only the failure branch copies the
                    // server's code.
                    return new PasswordResetResult
                    {
                        Success = true
                    };
                }
                else
                {
                    return new PasswordResetResult
                    {
                        Code = response.Code,
                        Success = false,
                        ErrorMessage = response.Msg
                    };
                }
            }
            catch (TimeoutException)
            {
                // Return a consistent timeout error
                return new PasswordResetResult
                {
                    Code = 408,
                    Success = false,
                    ErrorMessage = null
                };
            }
            catch (Exception)
            {
                // Return a generic network error
                return new PasswordResetResult
                {
                    Code = -1,
                    Success = false,
                    ErrorMessage = null
                };
            }
        }

        /// <summary>
        /// Resets user password (v2).
        /// </summary>
        public async Task<PasswordResetResult> ResetPasswordV2Async(string verifyToken, string newPassword, string email = null, CancellationToken cancellationToken = default)
        {
            // Validates only the verify token and the new password before posting. As in the v1
            // path, failures come back as a result instead of being thrown.
            try
            {
                // Validate request parameters
                if (string.IsNullOrEmpty(verifyToken))
                {
                    return new PasswordResetResult
                    {
                        Success = false,
                        ErrorMessage = "Missing verification token"
                    };
                }

                if (string.IsNullOrEmpty(newPassword))
                {
                    return new PasswordResetResult
                    {
                        Success = false,
                        ErrorMessage = "Please enter a new password"
                    };
                }

                // Uses the same strength check as the v1 path, so both endpoints reject the same
                // passwords locally.
                if (!SecurityUtils.ValidatePasswordStrength(newPassword))
                {
                    try
                    {
                        var failureReason = SecurityUtils.GetPasswordValidationFailureReason(newPassword);
                        AccountCenterManager.Instance.Logger.Warn($"PasswordReset v2 validation failed: {failureReason} (length: {newPassword?.Length ?? 0})");
                    }
                    catch { /* Ignore logging errors */ }

                    return new PasswordResetResult
                    {
                        Success = false,
                        ErrorMessage = "Password strength does not meet requirements (8-100 characters, combining at least 2 of numbers, letters, symbols)"
                    };
                }

                // v2: reset using verify_token and new password directly.
                // Send POST request
                var response = await _apiClient.PostAsync<ApiResponse>(
                    $"{_apiBaseUrl}/api/v2/account/find-password",
                    new
                    {
                        verify_token = verifyToken,
                        password = newPassword,
                        confirm_password = newPassword
                    }, null, cancellationToken).ConfigureAwait(false);

                // Handle response
                if (response.Code == 200)
                {
                    return new PasswordResetResult
                    {
                        Success = true
                    };
                }
                else
                {
                    return new PasswordResetResult
                    {
                        Code = response.Code,
                        Success = false,
                        ErrorMessage = response.Msg
                    };
                }
            }
            catch (TimeoutException)
            {
                // Return a consistent timeout error
                return new PasswordResetResult
                {
                    Code = 408,
                    Success = false,
                    ErrorMessage = null
                };
            }
            catch (Exception)
            {
                // Return a generic network error
                return new PasswordResetResult
                {
                    Code = -1,
                    Success = false,
                    ErrorMessage = null
                };
            }
        }

        /// <summary>
        /// Verification code API response
        /// </summary>
        private class ApiCaptchaResponse
        {
            /// <summary>
            /// Maps the server's lowercase JSON keys onto the captcha response properties.
            /// </summary>
            [JsonProperty("code")]
            public int Code { get; set; }
            
            [JsonProperty("msg")]
            public string Msg { get; set; }
            
            [JsonProperty("data")]
            public CaptchaData Data { get; set; }
        }

        /// <summary>
        /// Verification code data
        /// </summary>
        private class CaptchaData
        {
            /// <summary>
            /// The snake_case request_id and token fields surface as
            /// VerificationCodeResult.RequestId and Token.
            /// </summary>
            [JsonProperty("request_id")]
            public string RequestId { get; set; }

            [JsonProperty("token")]
            public string Token { get; set; }
        }

        /// <summary>
        /// Common API response
        /// </summary>
        private class ApiResponse
        {
            /// <summary>
            /// Shared response shape for both find-password endpoints. Only code and msg are read;
            /// other JSON fields are ignored when deserializing.
            /// </summary>
            [JsonProperty("code")]
            public int Code { get; set; }

            [JsonProperty("msg")]
            public string Msg { get; set; }
        }
    }
}
