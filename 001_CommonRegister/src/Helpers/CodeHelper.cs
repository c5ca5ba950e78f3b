using System.Linq;

namespace CommonRegister.Helpers
{
    /// <summary>
    /// Format checks of a licence code before it is sent: old codes have 25 characters and are moved
    /// over by the licence engine, new codes have 32. Only the licence server decides whether a code
    /// is valid.
    /// </summary>
    public static class CodeHelper
    {
        public static bool IsOldVertifyCode(string code)
        {
            return Normalize(code).Length == 25 && QuickCheckSN(code);
        }

        public static bool IsNewVertifyCode(string code)
        {
            return Normalize(code).Length == 32;
        }

        /// <summary>Only letters and digits, apart from group dashes.</summary>
        public static bool QuickCheckSN(string code)
        {
            string sn = Normalize(code);
            return sn.Length > 0 && sn.All(c => (c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z'));
        }

        private static string Normalize(string code)
        {
            return (code ?? string.Empty).Trim().Replace("-", string.Empty);
        }
    }
}
