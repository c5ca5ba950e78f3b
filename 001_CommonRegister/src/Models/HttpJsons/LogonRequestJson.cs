/*
 * Login request body: account credentials (username, password, sms_code), product pid, devices and
 * license, a ThirdVertifyInfo block, and client platform, ip and equipment fields. Names use the
 * wire spelling, so default serialization needs no renaming.
 */
namespace CommonRegister.Models.HttpJsons
{
    public class LogonRequestJson
    {
        public int pid { get; set; }
        public string username { get; set; }
        public string sms_code { get; set; }
        public string password { get; set; }
        public string uuid { get; set; }
        public string[] devices { get; set; }
        public string license_id { get; set; }
        public ThirdVertifyInfo third_verify_info { get; set; }
        public int platform { get; set; }
        public string ip { get; set; }
        public string equipment { get; set; }
    }

    public class ThirdVertifyInfo
    {
        public string code { get; set; }
        public string userId { get; set; }
        public string fullName { get; set; }
        public string identityToken { get; set; }
    }
}
