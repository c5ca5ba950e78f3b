// Stand-in for the maker's native licence engine DllWrapper.Register (old licence codes and their
// move to the account system). As a licence server it refuses every code, and this machine holds
// no old registration.
using System.Windows;

namespace DllWrapper.Register
{
    public enum RegisterResult
    {
        RESULT_SUCCESS = 0,
        SUCCESSED = RESULT_SUCCESS,
        success = RESULT_SUCCESS,
        RESULT_FAILED,
        RESULT_FAILED_NETWORK_ERROR,
        RESULT_FAILED_VERTIFYCODE_ERROR,
        RESULT_FAILED_EMAIL_ERROR,
        RESULT_FAILED_BLACK_LIST,
        RESULT_FAILED_PC_LIMITED,
        RESULT_FAILED_DEVICE_LIMITED,
        RESULT_FAILED_EXPIRED,
        RESULT_FAILED_CRACKED,
    }

    public class LicenceInfo
    {
        public string Key { get; set; }
    }

    public class __nabaa111dbbab812e2ffa3ab7
    {
        private static readonly __nabaa111dbbab812e2ffa3ab7 _instance = new __nabaa111dbbab812e2ffa3ab7();

        public static __nabaa111dbbab812e2ffa3ab7 Instance()
        {
            return _instance;
        }

        /// <summary>Moving an old code over is a licence check: refused.</summary>
        public bool RegisterForNewModel(string email, string code)
        {
            return false;
        }

        public LicenceInfo GetLicenceInfo()
        {
            return new LicenceInfo();
        }

        public string GetRegEmail()
        {
            return string.Empty;
        }

        public string GetRegCode()
        {
            return string.Empty;
        }

        public ulong GetExpiresTime()
        {
            return 0;
        }
    }

    public static class RegisterHelper
    {
        /// <summary>Re-reads the old engine's register state after a purchase: nothing is registered here.</summary>
        public static void AutoCheckRegisterState(string culture, string productName, Window owner)
        {
        }
    }
}
