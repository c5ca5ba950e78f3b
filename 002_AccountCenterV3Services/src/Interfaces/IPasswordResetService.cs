/*
 * Password reset contract that sends a verification code and resets a password, either from a
 * request object or, in the V2 form, from a verify token and new password with an optional email;
 * every method takes an optional cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using AccountCenterV3.Models;

namespace AccountCenterV3.Services.Interfaces
{
    /// <summary>
    /// 密码重置服务接口
    /// </summary>
    public interface IPasswordResetService
    {
        Task<VerificationCodeResult> SendVerificationCodeAsync(CaptchaRequest request, CancellationToken cancellationToken = default(CancellationToken));

        Task<PasswordResetResult> ResetPasswordAsync(PasswordResetRequest request, CancellationToken cancellationToken = default(CancellationToken));

        Task<PasswordResetResult> ResetPasswordV2Async(string verifyToken, string newPassword, string email = null, CancellationToken cancellationToken = default(CancellationToken));
    }
}
