/*
 * Converts server status codes into the program's result enums, works out a machine identifier,
 * and wraps JSON serialization and AES string encryption for the HTTP layer.
 * ConvertHttpCodeToResultType folds plain HTTP codes and longer server-specific codes into
 * EnumResultType, and ConverterEnumResultType2RegisterResult narrows that into RegisterResult.
 * GetComputerUUID tries several sources in turn: WMI, the wmic tool, a registry value, the
 * processor ID, and finally a new GUID written to the registry. Each step that throws is logged
 * and the next one is tried. The JSON and AES helpers do not throw to callers; they return an
 * empty string, default(T) or the original input instead.
 */
using CommonRegister.Enums;
using CommonRegister.Helpers;
using DllWrapper.Register;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace CommonRegister.HelpersInternal
{
    public class ConvertHelper
    {
        /// <summary>
        /// Several input codes share each result; for example, 102 and 401524 both give PCLimited.
        /// Any code not listed, including 0 and negative values, is logged and mapped to
        /// UnkownException, while 500 maps to Default without being logged.
        /// </summary>
        internal static EnumResultType ConvertHttpCodeToResultType(int status)
        {
            switch (status)
            {
                case 200:
                    return EnumResultType.Success;
                case 101:
                case 401403:
                    return EnumResultType.Cracked;
                case 102:
                case 401106:
                case 401201:
                case 401304:
                case 401524:
                    // PCLimited is the only listed result that also logs the incoming code.
                    LogHelper.WriteErrorLog("================{0}", status);
                    return EnumResultType.PCLimited;
                case 103:
                case 403:
                case 401523:
                    return EnumResultType.Expired;
                case 104:
                case 120:
                case 401101:
                case 401200:
                case 401301:
                case 401405:
                    return EnumResultType.EmailError;
                case 105:
                case 110:
                case 401100:
                case 401102:
                case 401300:
                case 401302:
                case 401402:
                case 401510:
                    return EnumResultType.VertifyCodeError;
                case 106:
                case 401525:
                    return EnumResultType.DeviceLimited;
                case 112:
                case 121:
                case 130:
                case 401108:
                case 401404:
                case 401406:
                    return EnumResultType.VertifyFailed;
                case 401:
                case 401107:
                case 401109:
                    return EnumResultType.NetworkError;
                case 401522:
                    return EnumResultType.BlackList;
                case 401521:
                    return EnumResultType.AccountBlackList;
                case 500:
                    return EnumResultType.Default;
                default:
                    LogHelper.WriteErrorLog("Http Unknow Exception, Status={0}", status);
                    return EnumResultType.UnkownException;
            }
        }

        /// <summary>
        /// Starts from RESULT_FAILED, so enum values with no case here, such as Default and
        /// UnkownException, come back as the generic failure. Both verification results share one
        /// RegisterResult, and so do both blacklist kinds.
        /// </summary>
        internal static RegisterResult ConverterEnumResultType2RegisterResult(EnumResultType enum_result)
        {
            RegisterResult result = RegisterResult.RESULT_FAILED;
            switch (enum_result)
            {
                case EnumResultType.Success:
                    result = RegisterResult.RESULT_SUCCESS;
                    break;
                case EnumResultType.NetworkError:
                    result = RegisterResult.RESULT_FAILED_NETWORK_ERROR;
                    break;
                case EnumResultType.VertifyCodeError:
                case EnumResultType.VertifyFailed:
                    result = RegisterResult.RESULT_FAILED_VERTIFYCODE_ERROR;
                    break;
                case EnumResultType.EmailError:
                    result = RegisterResult.RESULT_FAILED_EMAIL_ERROR;
                    break;
                case EnumResultType.BlackList:
                case EnumResultType.AccountBlackList:
                    result = RegisterResult.RESULT_FAILED_BLACK_LIST;
                    break;
                case EnumResultType.PCLimited:
                    result = RegisterResult.RESULT_FAILED_PC_LIMITED;
                    break;
                case EnumResultType.DeviceLimited:
                    result = RegisterResult.RESULT_FAILED_DEVICE_LIMITED;
                    break;
                case EnumResultType.Expired:
                    result = RegisterResult.RESULT_FAILED_EXPIRED;
                    break;
                case EnumResultType.Cracked:
                    result = RegisterResult.RESULT_FAILED_CRACKED;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Integer form of ConvertHttpCodeToResultType. HttpClientHelper.Request compares this
        /// value with 0 to decide whether to pass the parsed data to its callback.
        /// </summary>
        public static int ConvertHttpCode(int status)
        {
            return (int)ConvertHelper.ConvertHttpCodeToResultType(status);
        }

        /// <summary>
        /// Starts the program with no shell and no window. It reads all of standard output before
        /// WaitForExit, so the call blocks until the process ends, and reading first keeps a full
        /// output pipe from stalling the child.
        /// </summary>
        private static void RunExe(string exePath, string arguments, out string output)
        {
            using (Process p = new Process())
            {
                p.StartInfo.FileName = exePath;
                p.StartInfo.Arguments = arguments;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.Start();
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                p.Close();
            }
        }

        /// <summary>
        /// Parses wmic's table output. The header line has no hyphen, so the first line that
        /// contains one is taken as the UUID and trimmed. If no line has a hyphen, the empty string
        /// is returned.
        /// </summary>
        private static string GetUUIDWithCMD()
        {
            string uuid = String.Empty;
            string uuidWmicOutput;
            RunExe("wmic", "csproduct get UUID", out uuidWmicOutput);//查找UUID
            StringReader sr = new StringReader(uuidWmicOutput);
            while (true)
            {
                var line = sr.ReadLine();
                if (line != null)
                {
                    if (!line.Contains("-"))//判断是否有"-"
                    {
                        continue;
                    }
                    uuid = line.Trim();
                    break;
                }
                break;
            }
            return uuid;
        }

        /// <summary>
        /// Reads the LastConfig value under HKLM\SYSTEM\HardwareConfig and strips its braces by
        /// replacing each with a space and trimming, so "{AB-CD}" becomes "AB-CD". Without
        /// forceCreate, whatever was read is returned, even if it is empty.
        /// </summary>
        private static string GetUUIDWithRegistry(bool forceCreate = false)
        {
            string uuid = String.Empty;
            string regKey = @"SYSTEM\HardwareConfig";
            using (RegistryKey rootKey = Registry.LocalMachine)
            {
                using (RegistryKey subKey = rootKey.OpenSubKey(regKey, false))
                {
                    uuid = subKey?.GetValue("LastConfig").ToString().Replace('{', ' ').Replace('}', ' ').Trim();
                    // Returns early when only reading or when a value was found. Only a forced
                    // call that finds nothing stored goes on to create a value.
                    if (!forceCreate || !string.IsNullOrEmpty(uuid))
                    {
                        return uuid;
                    }
                    // The new GUID is stored wrapped in braces but returned upper-case without
                    // them, the same shape a later read produces after stripping.
                    uuid = Guid.NewGuid().ToString().ToUpper();
                    string uuidWithBrace = "{" + uuid + "}";
                    // Uses the subkey if it exists, or creates it with write access if it is
                    // missing.
                    var sub = subKey ?? rootKey.CreateSubKey(regKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
                    sub?.SetValue("LastConfig", uuidWithBrace);
                    sub?.Dispose();
                }
            }
            return uuid;
        }

        /// <summary>
        /// Some computers don't have "UUID" parameter.
        /// Hope to find way to get uuid.
        /// </summary>

        internal static string GetComputerUUID()
        {
            // Each source below runs only while uuid is still empty. Every source has its own try
            // block, so a failure is logged and the next source is tried.
            String uuid = String.Empty;

            // flag records which source last ran without throwing (1 for the WMI query, 2 for
            // wmic, 3 for the registry read). That number is sent with the success event further
            // down.
            int flag = 0;
            try
            {
                using (
                    var searcher = new ManagementObjectSearcher(
                        new SelectQuery("select * from Win32_ComputerSystemProduct")))
                {
                    // If there are several instances, the last one's UUID wins. flag becomes 1 as
                    // soon as any instance is enumerated, even if its UUID is empty.
                    foreach (ManagementObject mo in searcher.Get())
                    {
                        using (mo)
                        {
                            uuid = mo["UUID"].ToString();
                        }
                        flag = 1;
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteExceptionLog("GetComputerUUID", e);
            }
            if (String.IsNullOrEmpty(uuid))
            {
                try
                {
                    uuid = GetUUIDWithCMD();
                    flag = 2;
                }
                catch (Exception e)
                {
                    LogHelper.WriteExceptionLog("GetUUIDWithCMD", e);
                }
            }

            if (String.IsNullOrEmpty(uuid))
            {
                try
                {
                    uuid = GetUUIDWithRegistry();
                    flag = 3;
                }
                catch (Exception e)
                {
                    LogHelper.WriteExceptionLog("GetUUIDWithRegistry", e);
                }
            }

            // The analytics result is sent after only the first three sources. The processor ID
            // and forced registry steps below run afterwards and do not change what was reported.
            if (String.IsNullOrEmpty(uuid))
            {
                CommonUrlAction.OnGACollect(GAConst.CATE_LoginCheck, "ResultOfGetUUID", "GetUUIDFailed");
            }
            else
            {
                CommonUrlAction.OnGACollect(GAConst.CATE_LoginCheck, "ResultOfGetUUID", "GetUUIDSuccess");
                CommonUrlAction.OnGACollect(GAConst.CATE_Development, "UUID_Flag", String.Format("{0}", flag));
            }


            // Falls back to the processorID property of the first processor instance.
            if (string.IsNullOrEmpty(uuid))
            {
                try
                {
                    var managementClass = new ManagementClass("win32_processor");
                    foreach (ManagementObject mo in managementClass.GetInstances())
                    {
                        uuid = mo.Properties["processorID"].Value.ToString();
                        break;
                    }
                }
                catch (Exception e)
                {
                    LogHelper.WriteExceptionLog("Get CPU uuid", e);
                }
                
            }

            // This check uses IsNullOrWhiteSpace, so a blank processor ID also leads to a stored
            // GUID. Since GetUUIDWithRegistry(true) returns either the existing value or a new
            // GUID, the final result is blank only if that call throws.
            if (string.IsNullOrWhiteSpace(uuid))
            {
                try
                {
                    uuid = GetUUIDWithRegistry(true);
                    flag = 5;
                }
                catch (Exception e)
                {
                    LogHelper.WriteExceptionLog("GetUUIDWithRegistry", e);
                }
            }

            return uuid;
        }

        /// <summary>
        /// Default key and IV, used by Decrypt, EncryptObject and DecrypteObject and as the AES
        /// methods' optional parameters. The key must be 16, 24 or 32 characters long and the IV at
        /// least 16. Lengths are counted in characters but converted to bytes with UTF-8, so the
        /// two counts match only for single-byte characters.
        /// </summary>
        private const string KEY = "YOUR_AES_KEY_16B"; //16，24，32
        private const string IV = "YOUR_AES_IV_16B!";

        /// <summary>
        /// 转JSON字符串
        /// </summary>
        /// <param name="obj">对象</param>
        public static string SerializeObject(object obj)
        {
            // A null object and any serializer exception both give the empty string, so callers
            // cannot tell a failure from a null input.
            try
            {
                if (obj == null)
                {
                    return string.Empty;
                }
                return JsonConvert.SerializeObject(obj);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// JSON字符串转Model
        /// </summary>
        /// <param name="jsonStr">JSON格式的字符串</param>
        public static T DeserializeObject<T>(string jsonStr)
        {
            // Blank text and malformed JSON both return default(T), which is null for reference
            // types.
            try
            {
                if (string.IsNullOrWhiteSpace(jsonStr))
                {
                    return default(T);
                }
                return  JsonConvert.DeserializeObject<T>(jsonStr);
            }
            catch (Exception )
            {

                return default(T);
            }
        }

        /// <summary>
        /// Returns the input unchanged, so Request sends the same body whether or not isNeedEncrypt
        /// is set.
        /// </summary>
        internal static string Encrypt(string sourcestr)
        {
            return sourcestr;
        }

        /// <summary>
        /// AES-decrypts with the class key and IV. Because AesDecrypt returns its input on any
        /// failure, text that is not Base64 ciphertext comes back unchanged.
        /// </summary>
        internal static string Decrypt(string sourcestr)
        {
            return ConvertHelper.AesDecrypt(sourcestr, KEY, IV);
        }

        /// <summary>
        ///  加密对象
        /// </summary>
        public static string EncryptObject(object obj)
        {
            // Serializes, then encrypts. A null object becomes the empty string, and AesEncrypt
            // returns that empty string as is.
            return ConvertHelper.AesEncrypt(ConvertHelper.SerializeObject(obj), KEY, IV);
        }

        /// <summary>
        /// 解密对象
        /// </summary>
        public static T DecrypteObject<T>(string jsonStr)
        {
            // Decrypts, then parses. If decryption fails, the raw string itself is parsed, and a
            // parse failure gives default(T).
            return ConvertHelper.DeserializeObject<T>(ConvertHelper.AesDecrypt(jsonStr, KEY, IV));
        }

        /// <summary>
        /// 以AES加密字符串
        /// </summary>
        /// <param name="value">需要加密的字符串</param>
        /// <param name="key">加密密钥</param>
        /// <param name="iv">密钥向量</param>
        public static string AesEncrypt(string value, string key = KEY, string iv = IV)
        {
            // The argument checks throw inside the try block. So a bad key or IV, like any other
            // error, makes the method return the plaintext unchanged rather than throw.
            try
            {
                if (string.IsNullOrEmpty(value))
                {
                    return string.Empty;
                }
                if (key == null)
                {
                    throw (new Exception("key can not be null!"));
                }
                if ((key.Length != 16) && (key.Length != 24) && (key.Length != 32))
                {
                    throw (new Exception("key length must be 16 or 24 or 32"));
                }
                if (!string.IsNullOrEmpty(iv))
                {
                    if (iv.Length < 16)
                    {
                        throw (new Exception("iv length can not less than 16."));
                    }
                }
                Byte[] keyArray = UTF8Encoding.UTF8.GetBytes(key);
                Byte[] valueArray = UTF8Encoding.UTF8.GetBytes(value);
                using (RijndaelManaged rm = new RijndaelManaged())
                {
                    // When no IV is given, the first 16 characters of the key are used as the IV.
                    rm.IV = string.IsNullOrEmpty(iv) ? UTF8Encoding.UTF8.GetBytes(key.Substring(0, 16)) : UTF8Encoding.UTF8.GetBytes(iv);
                    rm.Key = keyArray;
                    rm.Mode = CipherMode.CBC;
                    // CBC with PKCS7 padding rounds up to the next 16-byte block. A 5-byte input
                    // becomes 16 bytes, or 24 Base64 characters. A 16-byte input gets a full extra
                    // padding block: 32 bytes, or 44 characters.
                    rm.Padding = PaddingMode.PKCS7;
                    ICryptoTransform cTransform = rm.CreateEncryptor();
                    var resultArray = cTransform.TransformFinalBlock(valueArray, 0, valueArray.Length);
                    return Convert.ToBase64String(resultArray, 0, resultArray.Length);
                }
            }
            catch
            {
                return value;
            }
        }

        /// <summary>
        /// 以AES解密字符串
        /// </summary>
        /// <param name="value">需要解密的字符串</param>
        /// <param name="key">加密密钥</param>
        /// <param name="iv">密钥向量</param>
        public static string AesDecrypt(string value, string key = KEY, string iv = IV)
        {
            try
            {
                if (string.IsNullOrEmpty(value))
                {
                    return string.Empty;
                }
                if (key == null)
                {
                    throw (new Exception("key can not be null!"));
                }
                if ((key.Length != 16) && (key.Length != 24) && (key.Length != 32))
                {
                    throw (new Exception("key length must be 16 or 24 or 32"));
                }
                if (!string.IsNullOrEmpty(iv))
                {
                    if (iv.Length < 16)
                    {
                        throw (new Exception("iv length can not less than 16."));
                    }
                }
                Byte[] keyArray = UTF8Encoding.UTF8.GetBytes(key);
                // Expects Base64 text of ciphertext made with the same key, IV, mode and padding.
                // A string that is not Base64 throws here and is returned unchanged by the catch.
                Byte[] valueArray = Convert.FromBase64String(value);
                using (RijndaelManaged rm = new RijndaelManaged())
                {
                    rm.IV = string.IsNullOrEmpty(iv) ? UTF8Encoding.UTF8.GetBytes(key.Substring(0, 16)) : UTF8Encoding.UTF8.GetBytes(iv);
                    rm.Key = keyArray;
                    rm.Mode = CipherMode.CBC;
                    rm.Padding = PaddingMode.PKCS7;
                    ICryptoTransform cTransform = rm.CreateDecryptor();
                    var resultArray = cTransform.TransformFinalBlock(valueArray, 0, valueArray.Length);
                    // The decrypted bytes are read as UTF-8, matching how AesEncrypt encoded the
                    // plaintext.
                    return UTF8Encoding.UTF8.GetString(resultArray);
                }
            }
            catch (Exception )
            {
                return value;
            }
        }

        /// <summary>
        /// 对字符串进行Base64加密
        /// base64加密模式则是将整个数据分割为6比特的小块来进行加密处理
        /// </summary>
        public static string ToBase64String(string str)
        {
            // Encodes the UTF-8 bytes as Base64, so "abc" becomes "YWJj". Null or empty input
            // gives the empty string.
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(str));
        }
    }
}
