/*
 * Models the login reply: user id, login time, access token, contact details and a LogonAuthData
 * block with the account's time limit and its quotas for devices, uses, coins and score. IsExpired
 * reads expire_time as Unix seconds, and 0 means no limit. LogonAuthData equality compares a
 * chosen subset of fields, so two auth blocks count as equal when those fields match. Password and
 * RegisterPCID sit alongside the server fields on the same object.
 */
using System;

namespace CommonRegister.Models.HttpJsons
{
    public class LogonResponseData
    {
        /// <summary>
        /// 授权信息
        /// </summary>
        public LogonAuthData auth { get; set; } = new LogonAuthData();

        public string uid { get; set; }                         // 用户ID
        public ulong login_time { get; set; }                   // 登录时间
        public string access_token { get; set; }                // 账户凭证

        public string email { get; set; }                       // 邮箱
        public string phone { get; set; }                       // 手机

        public string Password { get; set; }                    // 账户验证码
        public string RegisterPCID { get; set; }                // 注册的设备ID
    }

    public class LogonAuthData
    {
        public ulong expire_time { get; set; }                  // 授权过期时间

        public int pcs { get; set; }                            // 已关联的设备
        public int used_pcs { get; set; }                       // 已关联的设备
        public int total_pcs { get; set; }                      // 最大关联设备

        public int devices { get; set; }                        // 已注册设备
        public int used_devices { get; set; }                   // 已注册设备
        public int total_devices { get; set; }                  // 最大注册设备

        public string kit_reg_code { get; set; }                // 云推码

        public string parent_pid { get; set; }                  // 主账户ID

        /// <summary>
        /// These counters start at 0 until a value is assigned.
        /// </summary>
        public int used_times { get; set; } = 0;
        public int times { get; set; } = 0;
        public int total_times { get; set; } = 0;

        public int used_coins { get; set; } = 0;
        public int total_coins { get; set; } = 0;

        public int score { get; set; } = 0;
        public int total_score { get; set; } = 0;
        public int used_score { get; set; } = 0;

        public bool IsExpired
        {
            get
            {
                var timestamp = expire_time;
                // Zero means there is no expiry date, so this case never reports expired.
                if (timestamp == 0)
                {
                    return false;
                }
                else
                {
                    // The epoch is shifted to local time before the seconds are added, so the
                    // comparison with DateTime.Now stays in local time. For example, a stamp one
                    // hour before now reports true.
                    var dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
                    var expireTime = dtStart.AddSeconds(timestamp);
                    return DateTime.Now > expireTime;
                }
            }
        }


        /// <summary>
        /// 重写Equals方法
        /// </summary>
        /// <param name="obj">参数2</param>
        /// <returns>返回值</returns>
        public override bool Equals(object obj)
        {
            // The exact-type check means a ProductPermission never equals a plain LogonAuthData
            // with the same values, and the reverse holds too.
            if (null == obj || this.GetType() != obj.GetType())
            {
                return false;
            }
            LogonAuthData ai = obj as LogonAuthData;
            if (null != ai)
            {
                // Only these fields decide equality. The times, used_coins, total_coins and score
                // fields are ignored, so blocks that differ only there compare equal.
                return (this.expire_time == ai.expire_time &&
                        this.pcs          == ai.pcs          &&
                        this.total_pcs    == ai.total_pcs    &&
                        this.used_pcs     == ai.used_pcs     &&
                        this.devices       == ai.devices       &&
                        this.total_devices == ai.total_devices &&
                        this.used_devices  == ai.used_devices  &&
                        this.parent_pid    == ai.parent_pid    &&
                        this.kit_reg_code  == ai.kit_reg_code  &&
                        this.used_times    == ai.used_times    &&
                        this.total_times   == ai.total_times);
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
