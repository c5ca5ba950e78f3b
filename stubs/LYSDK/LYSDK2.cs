// STAND-IN for the native LYSDK cashier SDK (a billing SDK; its DLL is not available here).
// Called members only. The device id is derived from this machine; the cashier reports no payment
// made (PAYCANCEL) unless a test's own call to SetPayResult says otherwise.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace IxdeNia.Services
{
    public static class LYSDK2
    {
        public delegate void LYSDK_LOGIN_CALLBACK(string loginfo);
        public delegate void LYSDK_LOGOUT_CALLBACK(int errorcode);
        public delegate void LYSDK_PAYSTATUS_CALLBACK(int nRetCode, string orderNum);

        private static LYSDKError _payResult = LYSDKError.PAYCANCEL;

        /// <summary>Test hook: the result the cashier returns for the next payments.</summary>
        public static void SetPayResult(LYSDKError result)
        {
            _payResult = result;
        }

        /// <summary>Device id of this machine for the given app: hex SHA-256 of machine id and app id.</summary>
        public static string GetDeviceID(string appInfoJson)
        {
            string appId = (string)Newtonsoft.Json.Linq.JObject.Parse(appInfoJson)["app_id"];
            string machine = MachineId();
            if (string.IsNullOrEmpty(appId) || string.IsNullOrEmpty(machine))
            {
                return string.Empty;
            }
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(machine + "|" + appId));
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>Shows no cashier: checks the order parameter and answers the configured result.</summary>
        public static int LYSDK_PayByDeviceID(IntPtr parentHwnd, string key, IntPtr utf8JsonParam, StringBuilder outBuf, int outBufLen, LYSDK_PAYSTATUS_CALLBACK cb)
        {
            if (string.IsNullOrEmpty(key) || utf8JsonParam == IntPtr.Zero)
            {
                return (int)LYSDKError.ERRCODE_PARAM;
            }
            string json = ReadUtf8(utf8JsonParam);
            DeviceIDPayParam param = JsonConvert.DeserializeObject<DeviceIDPayParam>(json);
            if (param == null || string.IsNullOrEmpty(param.MchNo) || param.Amount <= 0)
            {
                return (int)LYSDKError.ERRCODE_PARAM;
            }
            LYSDKError result = _payResult;
            string answer = JsonConvert.SerializeObject(new { code = (int)result, order_no = param.MchNo });
            outBuf?.Append(answer.Length < outBufLen ? answer : answer.Substring(0, outBufLen - 1));
            cb?.Invoke((int)result, param.MchNo);
            return (int)result;
        }

        private static string ReadUtf8(IntPtr ptr)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                for (int offset = 0; ; offset++)
                {
                    byte b = System.Runtime.InteropServices.Marshal.ReadByte(ptr, offset);
                    if (b == 0) break;
                    stream.WriteByte(b);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private static string MachineId()
        {
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                    {
                        string guid = key?.GetValue("MachineGuid") as string;
                        if (!string.IsNullOrEmpty(guid)) return guid;
                    }
                }
                else if (File.Exists("/etc/machine-id"))
                {
                    return File.ReadAllText("/etc/machine-id").Trim();
                }
            }
            catch (Exception)
            {
            }
            return Environment.MachineName;
        }
    }
}
