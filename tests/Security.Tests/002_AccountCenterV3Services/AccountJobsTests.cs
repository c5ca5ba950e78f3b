/*
 * Drives AccountService and PasswordResetService against the local account server that
 * StandInTestBase sets up; the tests use its Email, Password, Pid, BrandId and Server members.
 * Every call builds its service fresh, so the only state shared between steps is the server's,
 * such as the emailed codes that Server.LastCode reads back and the issued verify tokens. Refusals
 * are checked by the server code in the result and by
 * AccountCenterManager.MapApiErrorCodeToRegisterResultCode, which turns such a code into a
 * RegisterResultCode. The ConfigManager collection keeps these tests from running in parallel with
 * the other classes in that collection.
 */
using System;
using System.Threading.Tasks;
using AccountCenterV3.Services;
using AccountCenterV3.Services.Clients;
using AccountCenterV3.Services.Interfaces;
using AccountCenterV3.Services.Services;
using Xunit;

namespace Security.Tests.AccountCenterV3Services
{
    /// <summary>
    /// Sign-in, registration, password reset and the licence refusals, through AccountService and
    /// PasswordResetService as the SDK's windows call them, against the account server stand-in.
    /// </summary>
    [Collection("ConfigManager")]
    public class AccountJobsTests : StandInTestBase
    {
        /// <summary>
        /// Differs from the base Password. The reset tests check that afterwards the old password
        /// gets 401510 and this one signs in.
        /// </summary>
        private const string NewPassword = "Another456";

        /// <summary>
        /// Each call builds a service on its own ApiClient.
        /// </summary>
        private static PasswordResetService NewPasswordResetService() => new PasswordResetService(new ApiClient());

        [Fact]
        public async Task Signs_in_with_email_and_password()
        {
            var result = await NewAccountService().LoginAsync(Email, Password, Pid);

            Assert.Equal(200, result.Code);
            Assert.False(string.IsNullOrEmpty(result.Data.AccessToken));
            Assert.Equal(Email, result.Data.UserInfo.Email);
            // ExpiresIn is compared with the current Unix time in seconds, so it must lie in the
            // future.
            Assert.True(result.Data.ExpiresIn > DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            // The token works for a user-info request, which returns the same email.
            Assert.Equal(Email, (await NewAccountService().GetUserInfoAsync(result.Data.AccessToken)).Email);
        }

        [Fact]
        public async Task Wrong_password_and_unknown_email_are_refused_with_the_codes_the_windows_branch_on()
        {
            var wrongPassword = await NewAccountService().LoginAsync(Email, "Wrong1234", Pid);
            var unknownEmail = await NewAccountService().LoginAsync("nobody@example.com", Password, Pid);

            Assert.Equal(401510, wrongPassword.Code);
            Assert.Null(wrongPassword.Data?.AccessToken);
            Assert.Equal(401401, unknownEmail.Code);
            // The unknown-email code maps to REGISTER_RESULT_EMAI_LINVALID.
            Assert.Equal(RegisterResultCode.REGISTER_RESULT_EMAI_LINVALID, AccountCenterManager.MapApiErrorCodeToRegisterResultCode(unknownEmail.Code));
        }

        [Fact]
        public async Task Registers_with_the_emailed_code_then_signs_in()
        {
            const string newEmail = "new@example.com";
            // The returned Token goes with the emailed code into the registration; Server.LastCode
            // gives the code the server sent to that address.
            var sent = await NewPasswordResetService().SendVerificationCodeAsync(new CaptchaRequest { Email = newEmail, Type = 2, Scene = 1 });

            var registered = await NewAccountService().RegisterAsync(newEmail, NewPassword, Server.LastCode(newEmail), sent.Token, Pid, BrandId);

            Assert.True(sent.Success);
            Assert.True(registered.Success);
            // The new account signs in with the password it was registered with.
            Assert.Equal(200, (await NewAccountService().LoginAsync(newEmail, NewPassword, Pid)).Code);
        }

        [Fact]
        public async Task Resets_the_password_with_the_emailed_code()
        {
            var sent = await NewPasswordResetService().SendVerificationCodeAsync(new CaptchaRequest { Email = Email, Type = 2, Scene = 3 });

            var reset = await NewPasswordResetService().ResetPasswordAsync(new PasswordResetRequest
            {
                Email = Email, VerificationCode = Server.LastCode(Email), NewPassword = NewPassword, Token = sent.Token
            });

            Assert.True(reset.Success);
            // After the reset the old password gets the wrong-password code and the new one signs
            // in.
            Assert.Equal(401510, (await NewAccountService().LoginAsync(Email, Password, Pid)).Code);
            Assert.Equal(200, (await NewAccountService().LoginAsync(Email, NewPassword, Pid)).Code);
        }

        [Fact]
        public async Task Resets_the_password_with_a_verify_token()
        {
            // A verify token issued by the server replaces the emailed code and the request token;
            // the email is passed as well.
            var reset = await NewPasswordResetService().ResetPasswordV2Async(Server.IssueVerifyToken(Email), NewPassword, Email);

            Assert.True(reset.Success);
            Assert.Equal(200, (await NewAccountService().LoginAsync(Email, NewPassword, Pid)).Code);
        }

        [Fact]
        public async Task A_reset_to_the_same_password_hands_the_server_code_to_the_window()
        {
            // Resets to the current password, without the email argument.
            var reset = await NewPasswordResetService().ResetPasswordV2Async(Server.IssueVerifyToken(Email), Password);

            Assert.False(reset.Success);
            // The result carries the server code 401512 and a non-empty message for the window.
            Assert.Equal(401512, reset.Code);
            Assert.False(string.IsNullOrEmpty(reset.ErrorMessage));
        }

        [Fact]
        public async Task Email_code_and_password_strength_are_checked_before_anything_is_sent()
        {
            var service = NewPasswordResetService();
            // Each of these three requests is refused: an address at localhost, a three-digit
            // code, and a password of eight equal letters.
            var badEmail = await service.SendVerificationCodeAsync(new CaptchaRequest { Email = "user@localhost", Type = 2, Scene = 1 });
            var shortCode = await service.ResetPasswordAsync(new PasswordResetRequest { Email = Email, VerificationCode = "123", NewPassword = NewPassword, Token = "t" });
            var weakPassword = await service.ResetPasswordV2Async(Server.IssueVerifyToken(Email), "aaaaaaaa");

            Assert.False(badEmail.Success || shortCode.Success || weakPassword.Success);
            // No code was stored for the refused address and the short code's result has Code 0.
            // The base password still signs in, so the weak reset changed nothing.
            Assert.Null(Server.LastCode("user@localhost"));
            Assert.Equal(0, shortCode.Code);
            Assert.Equal(200, (await NewAccountService().LoginAsync(Email, Password, Pid)).Code);
        }

        [Fact]
        public async Task A_registration_code_login_and_the_upgrade_of_a_code_are_refused()
        {
            var service = NewAccountService();
            // A string shaped like a registration code, used as the password, is refused with no
            // data and maps to REGISTER_RESULT_CODE_INVALID.
            var codeLogin = await service.LoginAsync(Email, "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY", Pid);
            var token = (await service.LoginAsync(Email, Password, Pid)).Data.AccessToken;

            // Even with a valid session the upgrade is refused and returns no verify token.
            var upgrade = await service.UpgradeUserAsync(token, Pid);

            Assert.Equal(RegisterResultCode.REGISTER_RESULT_CODE_INVALID, AccountCenterManager.MapApiErrorCodeToRegisterResultCode(codeLogin.Code));
            Assert.Null(codeLogin.Data);
            Assert.False(upgrade.Success);
            Assert.Null(upgrade.Data?.VerifyToken);
        }
    }
}
