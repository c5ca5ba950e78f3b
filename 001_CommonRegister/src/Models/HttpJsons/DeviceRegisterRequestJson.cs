/*
 * Models device registration: the request sends a devices string array, and the reply carries a
 * LogonAuthData in auth.
 */
using Newtonsoft.Json.Linq;

namespace CommonRegister.Models.HttpJsons
{
    public class DeviceRegisterRequestJson
    {
        public string[] devices { get; set; }
    }

    public class DeviceRegisterResponseData
    {
        public LogonAuthData auth { set; get; }
    }
}
