/*
 * Checks small helpers: the cache and config ciphers in SecurityUtils, the password and email
 * rules with their failure reasons, a registry value round trip under HKEY_CURRENT_USER, culture
 * lookup in LanguageMappingHelper, and product key PIDs stored per language.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using AccountCenterV3.Utils;
using AccountCenterV3.Utils.Config;
using AccountCenterV3.Utils.Helpers;
using Xunit;

namespace Security.Tests.AccountCenterV3UtilsConfig
{
    public class UtilsTests
    {
        [Fact]
        public void CacheCipherRoundTripsAndReturnsUnreadableInputUnchanged()
        {
            // Encrypt and Decrypt form the cache cipher, and the ciphertext must not contain the
            // plaintext email.
            var secret = SecurityUtils.Encrypt("{\"Email\":\"a@b.c\"}");

            Assert.DoesNotContain("a@b.c", secret);
            Assert.Equal("{\"Email\":\"a@b.c\"}", SecurityUtils.Decrypt(secret));
            // Text that is not ciphertext comes back from Decrypt unchanged instead of throwing.
            Assert.Equal("garbage!", SecurityUtils.Decrypt("garbage!"));
            // The config cipher uses its own key.
            Assert.ThrowsAny<Exception>(() => SecurityUtils.DecryptConfig(secret));
        }

        [Fact]
        public void PasswordNeedsEightToHundredCharactersOfTwoKinds()
        {
            // Each rejected password breaks one rule: "abc12!" has 6 characters, the run of a's
            // plus "1" has 101, and "abcdefgh" has 8 characters of only one kind. Each must also
            // give a non-null reason.
            foreach (var password in new[] { "abc12!", new string('a', 100) + "1", "abcdefgh" })
            {
                Assert.False(SecurityUtils.ValidatePasswordStrength(password));
                Assert.NotNull(SecurityUtils.GetPasswordValidationFailureReason(password));
            }

            // Accepted passwords: 8 characters of letters plus a digit, and 9 of digits plus a
            // symbol, so any two kinds are enough.
            Assert.True(SecurityUtils.ValidatePasswordStrength("abcdefg1"));
            Assert.True(SecurityUtils.ValidatePasswordStrength("12345678!"));
            Assert.Null(SecurityUtils.GetPasswordValidationFailureReason("12345678!"));
        }

        [Theory]
        [InlineData("user@example.com", true)]
        [InlineData("user.example.com", false)]
        [InlineData("user@example", false)]
        [InlineData("us er@example.com", false)]
        public void EmailValidationGivesAReasonForEachFailure(string email, bool valid)
        {
            // For each case, IsValidEmail must agree with a null reason. A missing @, a domain
            // without a dot, and a space each fail.
            Assert.Equal(valid, StringUtils.IsValidEmail(email));
            Assert.Equal(valid, StringUtils.GetEmailValidationFailureReason(email) == null);
        }

        [Fact]
        public void RegistryValueIsWrittenReadAndDeleted()
        {
            // A fresh GUID subkey keeps runs apart, and the full path with its hive prefix is
            // passed to each helper.
            var path = @"HKEY_CURRENT_USER\SOFTWARE\SecurityTests\" + Guid.NewGuid().ToString("N");

            Assert.True(RegistryHelper.WriteRegistryValue("CacheData", "value", path));
            Assert.Equal("value", RegistryHelper.ReadRegistryValue("CacheData", null, path));
            Assert.True(RegistryHelper.DeleteRegistryValue("CacheData", path));
            // Once the value is deleted, ReadRegistryValue returns the default it was given.
            Assert.Equal("none", RegistryHelper.ReadRegistryValue("CacheData", "none", path));
        }

        [Fact]
        public void LanguageMappingMatchesCultureThenPrefixThenNothing()
        {
            // zh-TW maps to 0, so the filter v > 0 rejects it. "en-us" is lower-case, so the en-US
            // match shows that the lookup ignores case.
            var map = new Dictionary<string, int> { ["zh-TW"] = 0, ["zh"] = 2, ["en-us"] = 1 };

            Assert.True(LanguageMappingHelper.TryGetByCultureOrPrefix(map, new CultureInfo("en-US"), out var tag, out var value));
            Assert.Equal(("en-us", 1), (tag, value));
            // zh-TW matches exactly but is filtered out, so the prefix entry is used.
            Assert.True(LanguageMappingHelper.TryGetByCultureOrPrefix(map, new CultureInfo("zh-TW"), out tag, out value, v => v > 0));
            Assert.Equal(("zh", 2), (tag, value));
            // fr-FR has neither an exact nor a "fr" prefix entry. TryGetByCulture does no prefix
            // fallback, so zh-CN fails even though "zh" exists.
            Assert.False(LanguageMappingHelper.TryGetByCultureOrPrefix(map, new CultureInfo("fr-FR"), out tag, out value));
            Assert.False(LanguageMappingHelper.TryGetByCulture(map, new CultureInfo("zh-CN"), out tag, out value));
            Assert.False(LanguageMappingHelper.TryCreateCulture("not a culture", out _));

            // Resource file names fall back: zh-TW uses zh-CN, and a culture with no resources
            // uses en-US.
            Assert.Equal("zh-CN", LanguageMappingHelper.GetResourceFileName(new CultureInfo("zh-TW")));
            Assert.Equal("en-US", LanguageMappingHelper.GetResourceFileName(new CultureInfo("fr-FR")));
            Assert.True(LanguageMappingHelper.IsRtlLanguage(new CultureInfo("ar-SA")));
        }

        [Fact]
        public void ProductKeyMapsToAPidPerLanguage()
        {
            var product = new ProductConfigSection();
            product.SetPidForKey("Pro", new CultureInfo("zh-TW"), 5);

            // zh-TW is stored under the project culture zh-CN, which also serves other zh cultures.
            Assert.Equal(5, product.GetPidForKey("Pro", new CultureInfo("zh-HK")));
            // The clone keeps the mapping, and en-US, which has no entry of its own, still gets 5.
            Assert.Equal(5, product.Clone().GetPidForKey("Pro", new CultureInfo("en-US")));
            // A numeric key with no mapping is parsed as the PID itself, and the culture argument
            // may be omitted.
            Assert.Equal(123, product.GetPidForKey("123"));
        }
    }
}
