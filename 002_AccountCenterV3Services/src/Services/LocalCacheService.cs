/*
 * Persists the signed-in session (tokens, user info and permissions) as one encrypted JSON value
 * under a per-brand registry path. It also keeps a plain logout-reason value shared across
 * processes and a separately encrypted remembered email/password pair. Token reads go through a
 * process-wide snapshot that lives for 500 ms. A hit returns a deep copy; a miss decrypts the
 * registry value, stores the result (null included) as the new snapshot and returns another copy.
 * Writes, clears and failures refresh or drop that snapshot so later reads in the same process see
 * the outcome, and stored values that can't be decrypted are deleted and reported as null.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AccountCenterV3.Utils;
using AccountCenterV3.Models;
using AccountCenterV3.Utils.Config;

namespace AccountCenterV3.Services.Services
{
    /// <summary>
    /// 本地缓存服务实现类
    /// 使用注册表存储Token等认证信息，支持加密和异步操作
    /// </summary>
    public class LocalCacheService : ILocalCacheService
    {
        #region 常量定义

        /// <summary>
        /// 缓存在Windows注册表中的名称
        /// </summary>
        private const string CACHE_VALUE_NAME = "CacheData";

        /// <summary>
        /// 跨进程登出信号在注册表中的名称
        /// </summary>
        private const string SHARED_LOGOUT_SIGNAL_VALUE_NAME = "SharedLogoutSignal";

		/// <summary>
		/// 密码缓存在注册表中的名称
		/// </summary>
		private const string CACHE_VALUE_NAME_PWD = "RegInfoV3";

		/// <summary>
		/// Token 读取短 TTL 快照同步锁
		/// </summary>
		private static readonly object TokenCacheSnapshotSync = new object();

		/// <summary>
		/// Token 快照短 TTL
		/// </summary>
		private static readonly TimeSpan TokenCacheSnapshotTtl = TimeSpan.FromMilliseconds(500);

		/// <summary>
		/// 当前 Token 快照的注册表路径
		/// </summary>
		private static string _cachedTokenRegistryPath;

		/// <summary>
		/// 当前 Token 快照
		/// </summary>
		private static TokenCacheData _cachedTokenData;

		/// <summary>
		/// 当前 Token 快照过期时间（UTC）
		/// </summary>
		private static DateTime _cachedTokenSnapshotExpiresUtc;

		/// <summary>
		/// 当前是否存在可用的 Token 读取快照（含空快照）
		/// </summary>
		private static bool _hasCachedTokenSnapshot;

		#endregion

        #region Public Methods

        /// <summary>
        /// 获取注册表路径
        /// </summary>
        /// <returns>注册表路径</returns>
        private string GetRegistryPath()
        {
            // 使用配置中的品牌名称
            string brandName = ConfigManager.Instance.Product.BrandName;
            // An empty or missing configured brand name falls back to a fixed default, so callers
            // always get a full HKEY_CURRENT_USER path. The path is rebuilt on every call, which
            // lets the snapshot notice when the brand changes.
            if (string.IsNullOrEmpty(brandName))
            {
                brandName = "Peldabex"; // 默认品牌名称
            }
            // 构建完整的注册表路径
            return @"HKEY_CURRENT_USER\SOFTWARE\" + brandName + @"\AccountV3";
        }

        /// <summary>
        /// 读取Token缓存
        /// </summary>
        /// <returns>Token缓存数据</returns>
        public TokenCacheData ReadTokenCache()
        {
            var registryPath = GetRegistryPath();
            // A snapshot hit, even one holding null, skips the registry entirely; the object
            // returned here is already a copy made by TryGetTokenCacheSnapshot.
            if (TryGetTokenCacheSnapshot(registryPath, out var cachedData))
            {
                return cachedData;
            }

            var freshData = ReadTokenCacheFromRegistry(registryPath);
            // The snapshot keeps its own clone and the caller gets another, so neither side can
            // change what later readers see.
            SaveTokenCacheSnapshot(registryPath, freshData);
            return CloneTokenCacheData(freshData);
        }

        /// <summary>
        /// 异步读取Token缓存
        /// </summary>
        /// <param name="cancellationToken">取消令牌</param>
        /// <returns>Token缓存数据</returns>
        public Task<TokenCacheData> ReadTokenCacheAsync(CancellationToken cancellationToken = default)
        {
            // Cancellation is checked before the snapshot lookup, so a cancelled token throws even
            // when a snapshot could have answered.
            cancellationToken.ThrowIfCancellationRequested();

            var registryPath = GetRegistryPath();
            if (TryGetTokenCacheSnapshot(registryPath, out var cachedData))
            {
                // On a snapshot hit the task completes synchronously, and no work is queued to the
                // thread pool.
                return Task.FromResult(cachedData);
            }

            return ReadTokenCacheAsyncCore(registryPath, cancellationToken);
        }

        /// <summary>
        /// 显式读取最新 Token（绕过短 TTL 快照）
        /// </summary>
        public Task<TokenCacheData> ReadTokenCacheFreshAsync(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Bypasses TryGetTokenCacheSnapshot but still saves what it reads as the snapshot, so
            // ordinary reads within the next 500 ms reuse this fresh value.
            return ReadTokenCacheAsyncCore(GetRegistryPath(), cancellationToken);
        }

        /// <summary>
        /// 从注册表读取 Token 的核心实现。
        /// </summary>
        private async Task<TokenCacheData> ReadTokenCacheAsyncCore(
            string registryPath,
            CancellationToken cancellationToken)
        {
            // Registry access and decryption run on a thread-pool thread. Because the token is
            // also passed to Task.Run, a token cancelled before the work starts gives a cancelled
            // task without touching the registry.
            return await Task.Run(() =>
            {
                cancellationToken.ThrowIfCancellationRequested();
                var data = ReadTokenCacheFromRegistry(registryPath);
                SaveTokenCacheSnapshot(registryPath, data);
                return CloneTokenCacheData(data);
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// 异步写入Token缓存
        /// </summary>
        /// <param name="cacheData">Token缓存数据</param>
        /// <param name="cancellationToken">取消令牌</param>
        /// <returns>写入是否成功</returns>
        public async Task<bool> WriteTokenCacheAsync(TokenCacheData cacheData, CancellationToken cancellationToken = default)
        {
            // The path is resolved on the calling thread before Task.Run, so both the write and
            // the snapshot update use the brand configured at call time.
            var registryPath = GetRegistryPath();
            return await Task.Run(() =>
            {
                try
                {
                    if (cacheData == null) return false;

                    // These stamps are set on the caller's own object, so the caller sees the new
                    // CacheTime and SnapshotVersion after the call. CacheTime is also the base for
                    // the 30-day fallback in IsCacheExpired.
                    cacheData.CacheTime = DateTime.UtcNow;
					cacheData.SnapshotVersion = DateTime.UtcNow.Ticks;

					// 加密Token数据
					var encryptedData = SecurityUtils.Encrypt(JsonUtils.Serialize(cacheData));

                    // 写入注册表
                    var success = RegistryHelper.WriteRegistryValue(CACHE_VALUE_NAME, encryptedData, registryPath);
                    if (success)
                    {
                        // Only a record that carries an access token clears the pending logout
                        // reason; writing a token-less record leaves the signal for other
                        // processes to read.
                        if (!string.IsNullOrWhiteSpace(cacheData.AccessToken))
                        {
                            RegistryHelper.WriteRegistryValue(SHARED_LOGOUT_SIGNAL_VALUE_NAME, string.Empty, registryPath);
                        }
                        // Seeds the snapshot from the written data, so a read within 500 ms
                        // returns it without decrypting the registry again.
                        SaveTokenCacheSnapshot(registryPath, cacheData);
                    }
                    else
                    {
                        // On a failed write the snapshot is dropped rather than kept, which forces
                        // the next read back to the registry to see what is actually stored.
                        ResetTokenCacheSnapshot(registryPath);
                    }
                    return success;
                }
                catch
                {
                    ResetTokenCacheSnapshot(registryPath);
                    return false;
                }
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// 异步清除Token缓存
        /// </summary>
        /// <param name="cancellationToken">取消令牌</param>
        /// <returns>清除是否成功</returns>
        public async Task<bool> ClearTokenCacheAsync(CancellationToken cancellationToken = default)
        {
            var registryPath = GetRegistryPath();
            return await Task.Run(() =>
            {
                var success = true;
                try
                {
					// 删除注册表中的缓存值
					RegistryHelper.DeleteRegistryValue(CACHE_VALUE_NAME, registryPath);
					// A null snapshot is saved here instead of a reset, so reads within the next
					// 500 ms report no session without going to the registry.
					SaveTokenCacheSnapshot(registryPath, null);
				}
                catch
                {
                    success = false;
                    // If the delete threw, the state of the stored value is uncertain, so the
                    // snapshot is dropped and the next read checks the registry.
                    ResetTokenCacheSnapshot(registryPath);
                }

				return success;
			}, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// 写入跨进程登出信号。
        /// 仅记录最近一次登出原因，供其他进程在本地收到清库通知时使用。
        /// </summary>
        public async Task<bool> WriteSharedLogoutSignalAsync(string reason, CancellationToken cancellationToken = default)
        {
            var registryPath = GetRegistryPath();
            return await Task.Run(() =>
            {
                try
                {
                    // A null or whitespace reason is stored as an empty string, which
                    // ReadSharedLogoutSignalAsync cannot tell apart from a cleared signal.
                    return RegistryHelper.WriteRegistryValue(
                        SHARED_LOGOUT_SIGNAL_VALUE_NAME,
                        string.IsNullOrWhiteSpace(reason) ? string.Empty : reason,
                        registryPath);
                }
                catch
                {
                    return false;
                }
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// 读取跨进程登出信号
        /// </summary>
        public async Task<string> ReadSharedLogoutSignalAsync(CancellationToken cancellationToken = default)
        {
            var registryPath = GetRegistryPath();
            return await Task.Run(() =>
            {
                try
                {
                    var signal = RegistryHelper.ReadRegistryValue(SHARED_LOGOUT_SIGNAL_VALUE_NAME, string.Empty, registryPath) as string;
                    // A missing value, a value that isn't a string and a read error all come back
                    // as an empty string, never null.
                    return signal ?? string.Empty;
                }
                catch
                {
                    return string.Empty;
                }
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// 清除跨进程登出信号
        /// </summary>
        public async Task<bool> ClearSharedLogoutSignalAsync(CancellationToken cancellationToken = default)
        {
            var registryPath = GetRegistryPath();
            return await Task.Run(() =>
            {
                try
                {
                    // Clearing overwrites the value with an empty string instead of deleting it,
                    // the same way WriteTokenCacheAsync resets it after a token is stored.
                    return RegistryHelper.WriteRegistryValue(SHARED_LOGOUT_SIGNAL_VALUE_NAME, string.Empty, registryPath);
                }
                catch
                {
                    return false;
                }
            }, cancellationToken).ConfigureAwait(false);
        }

        #endregion

        #region Private Helper Methods

        /// <summary>
        /// 实际从注册表读取Token缓存
        /// </summary>
        private TokenCacheData ReadTokenCacheFromRegistry(string registryPath)
        {
            // A missing or empty value means there is no session; in that case nothing is
            // decrypted or deleted.
            var encryptedData = RegistryHelper.ReadRegistryValue(CACHE_VALUE_NAME, null, registryPath) as string;
            if (string.IsNullOrEmpty(encryptedData)) return null;

            try
            {
                var decryptedJson = SecurityUtils.Decrypt(encryptedData);
                // Decrypt 方法在失败时会返回原始加密字符串，这里需要验证解密结果是否为有效的JSON
                if (string.IsNullOrWhiteSpace(decryptedJson) || 
                    (!decryptedJson.TrimStart().StartsWith("{") && !decryptedJson.TrimStart().StartsWith("[")))
                {
                    // 解密失败但没有抛出异常，可能是数据格式不匹配或损坏
                    // 尝试删除损坏的注册表值并返回null，让应用程序可以重新登录
                    try
                    {
                        // Removing the unreadable value means later reads find nothing and return
                        // null at once, instead of trying the same decryption again.
                        RegistryHelper.DeleteRegistryValue(CACHE_VALUE_NAME, registryPath);
                    }
                    catch
                    {
                        // 删除操作失败不影响返回null
                    }
                    return null;
                }

                // If deserialization throws, the general catch below returns null; if it yields
                // null, that null is returned unchanged.
                var cacheData = JsonUtils.Deserialize<TokenCacheData>(decryptedJson);

                // 检查缓存是否过期
                if (cacheData != null && IsCacheExpired(cacheData))
                {
                    // 清除过期缓存
                    ClearTokenCacheAsync();
                    // The expired record is cleared by a call that is not awaited. This read
                    // reports no session at once, and the clear saves a null snapshot when it
                    // finishes.
                    return null;
                }

                return cacheData;
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                // 加密异常通常表示数据损坏或来自旧版本，删除损坏的数据
                try
                {
                    RegistryHelper.DeleteRegistryValue(CACHE_VALUE_NAME, registryPath);
                }
                catch
                {
                    // 删除操作失败不影响返回null
                }
                // Only this cryptographic branch and the bad-plaintext branch delete the stored
                // value; any other exception leaves it in place and just returns null.
                return null;
            }
            catch (Exception)
            {
                // 其他异常（如JSON序列化错误），静默处理并返回null
                return null;
            }
        }

        /// <summary>
        /// 尝试读取短 TTL 快照。
        /// </summary>
        private static bool TryGetTokenCacheSnapshot(string registryPath, out TokenCacheData cacheData)
        {
            // Every snapshot field is read and written under one lock, so a reader never pairs the
            // path from one save with the data from another.
            lock (TokenCacheSnapshotSync)
            {
                // The flag separates "no snapshot" from "snapshot of null", which lets a
                // known-empty session be cached too.
                if (!_hasCachedTokenSnapshot)
                {
                    cacheData = null;
                    return false;
                }

                // A snapshot for another registry path (compared case-insensitively, as after a
                // brand change) or one at or past its expiry is discarded. A snapshot saved at
                // time t is served only until just before t + 500 ms.
                if (!string.Equals(_cachedTokenRegistryPath, registryPath, StringComparison.OrdinalIgnoreCase)
                    || _cachedTokenSnapshotExpiresUtc <= DateTime.UtcNow)
                {
                    _cachedTokenRegistryPath = null;
                    _cachedTokenData = null;
                    _cachedTokenSnapshotExpiresUtc = DateTime.MinValue;
                    _hasCachedTokenSnapshot = false;
                    cacheData = null;
                    return false;
                }

                // Returns a copy, so a caller that edits the result cannot change the shared
                // snapshot.
                cacheData = CloneTokenCacheData(_cachedTokenData);
                return true;
            }
        }

        /// <summary>
        /// 保存短 TTL 快照。
        /// </summary>
        private static void SaveTokenCacheSnapshot(string registryPath, TokenCacheData cacheData)
        {
            lock (TokenCacheSnapshotSync)
            {
                _cachedTokenRegistryPath = registryPath;
                _cachedTokenData = CloneTokenCacheData(cacheData);
                // Each save restarts the full 500 ms window, measured in UTC so local time-zone
                // shifts do not stretch or shorten it.
                _cachedTokenSnapshotExpiresUtc = DateTime.UtcNow.Add(TokenCacheSnapshotTtl);
                _hasCachedTokenSnapshot = true;
            }
        }

        /// <summary>
        /// 清空当前快照。
        /// </summary>
        private static void ResetTokenCacheSnapshot(string registryPath)
        {
            lock (TokenCacheSnapshotSync)
            {
                // A reset aimed at a different path leaves the current snapshot alone; an empty
                // path on either side always clears it.
                if (!string.IsNullOrEmpty(registryPath)
                    && !string.IsNullOrEmpty(_cachedTokenRegistryPath)
                    && !string.Equals(_cachedTokenRegistryPath, registryPath, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _cachedTokenRegistryPath = null;
                _cachedTokenData = null;
                _cachedTokenSnapshotExpiresUtc = DateTime.MinValue;
                _hasCachedTokenSnapshot = false;
            }
        }

        /// <summary>
        /// 复制缓存对象，避免调用方修改共享缓存。
        /// </summary>
        private static TokenCacheData CloneTokenCacheData(TokenCacheData cacheData)
        {
            if (cacheData == null)
            {
                return null;
            }

            // The nested UserInfo and Permissions objects are cloned rather than shared, so edits
            // to them on a returned copy do not reach the snapshot.
            return new TokenCacheData
            {
                AccessToken = cacheData.AccessToken,
                RefreshToken = cacheData.RefreshToken,
                Username = cacheData.Username,
                PasswordOrRegCode = cacheData.PasswordOrRegCode,
                ExpiresIn = cacheData.ExpiresIn,
                CacheTime = cacheData.CacheTime,
                SnapshotVersion = cacheData.SnapshotVersion,
                UserInfo = CloneUserInfo(cacheData.UserInfo),
                Permissions = CloneUserPermissions(cacheData.Permissions),
                Pid = cacheData.Pid,
                BrandId = cacheData.BrandId
            };
        }

        /// <summary>
        /// 复制用户信息对象。
        /// </summary>
        private static UserInfo CloneUserInfo(UserInfo userInfo)
        {
            if (userInfo == null)
            {
                return null;
            }

            // Only the properties listed here survive a copy; a property added to UserInfo but not
            // assigned here would be missing from every snapshot and returned copy.
            return new UserInfo
            {
                Uid = userInfo.Uid,
                Username = userInfo.Username,
                Nickname = userInfo.Nickname,
                Email = userInfo.Email,
                Phone = userInfo.Phone,
                HeadPic = userInfo.HeadPic,
                BrandId = userInfo.BrandId,
                Birthday = userInfo.Birthday,
                IsFirstRegister = userInfo.IsFirstRegister,
                Vip = userInfo.Vip,
                Sex = userInfo.Sex,
                FirstName = userInfo.FirstName,
                LastName = userInfo.LastName,
                Address = userInfo.Address,
                ContactEmail = userInfo.ContactEmail,
                AccountId = userInfo.AccountId,
                Uuid = userInfo.Uuid,
                RequestId = userInfo.RequestId,
                CreateTime = userInfo.CreateTime,
                UpdateTime = userInfo.UpdateTime,
                LastLoginTime = userInfo.LastLoginTime,
                IsEmailVerified = userInfo.IsEmailVerified,
                Status = userInfo.Status
            };
        }

        /// <summary>
        /// 复制用户权限对象。
        /// </summary>
        private static UserPermissions CloneUserPermissions(UserPermissions permissions)
        {
            if (permissions == null)
            {
                return null;
            }

            // As with UserInfo, any UserPermissions property not assigned here is dropped from
            // snapshots and returned copies.
            return new UserPermissions
            {
                Id = permissions.Id,
                ExpireTime = permissions.ExpireTime,
                Pcs = permissions.Pcs,
                Devices = permissions.Devices,
                Coins = permissions.Coins,
                Score = permissions.Score,
                Flow = permissions.Flow,
                Files = permissions.Files,
                Accounts = permissions.Accounts,
                BrandId = permissions.BrandId,
                UnitId = permissions.UnitId,
                System = permissions.System,
                UserId = permissions.UserId,
                CreateTime = permissions.CreateTime,
                RuleTypeId1111 = permissions.RuleTypeId1111,
                TotalPcs = permissions.TotalPcs,
                TotalDevices = permissions.TotalDevices,
                TotalCoins = permissions.TotalCoins,
                TotalScore = permissions.TotalScore,
                TotalFlow = permissions.TotalFlow,
                TotalFiles = permissions.TotalFiles,
                UnitName = permissions.UnitName,
                BrandName = permissions.BrandName,
                Level = permissions.Level,
                MemberId = permissions.MemberId,
                MemberName = permissions.MemberName,
                MemberValue = permissions.MemberValue,
                RuleTypeId = permissions.RuleTypeId,
                RuleTypeValue = permissions.RuleTypeValue,
                Type = permissions.Type,
                RequestId = permissions.RequestId
            };
        }

        /// <summary>
        /// 异步验证Token有效性
        /// </summary>
        /// <param name="cacheData">Token缓存数据</param>
        /// <returns>Token是否有效</returns>
        public async Task<bool> IsTokenValidAsync(TokenCacheData cacheData)
        {
            return await Task.Run(() =>
            {
                // Null data or an empty access token is invalid whatever its expiry; otherwise
                // validity rests only on IsCacheExpired, with no server check.
                if (cacheData == null || string.IsNullOrEmpty(cacheData.AccessToken))
                    return false;

                if (IsCacheExpired(cacheData))
                    return false;

                // Token未过期时，认为有效
                return true;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// 检查缓存是否过期
        /// </summary>
        /// <param name="cacheData">Token缓存数据</param>
        /// <returns>是否过期</returns>
        private bool IsCacheExpired(TokenCacheData cacheData)
        {
            // Missing data or an unset CacheTime counts as expired, so a record never stamped by
            // WriteTokenCacheAsync is never treated as valid.
            if (cacheData == null || cacheData.CacheTime == default(DateTime))
                return true;

            // 统一使用 Unix 时间戳模式计算 Token 是否过期

            // 定义Unix时间戳的起始时间（1970年1月1日，UTC）
            var unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            // 确定Token的过期时间戳（秒）
            long tokenExpirySeconds = cacheData.ExpiresIn;
            // ExpiresIn is compared as an absolute Unix time in seconds, not as a duration. When
            // it is zero or negative the limit becomes CacheTime plus 30 days. For example, a
            // CacheTime of 1,000,000 s after the epoch gives 1,000,000 + 2,592,000 = 3,592,000,
            // and the token counts as expired once the current Unix seconds reach that value.
            if (tokenExpirySeconds <= 0)
            {
                // 如果ExpiresIn不可用或无效，回退到缓存时间后30天
                tokenExpirySeconds = (long)(cacheData.CacheTime.AddDays(30) - unixEpoch).TotalSeconds;
            }

            // 计算当前时间戳（秒）
            long nowUnixSeconds = (DateTime.UtcNow - unixEpoch).Ticks / TimeSpan.TicksPerSecond;

            // 判断Token是否已过期
            return nowUnixSeconds >= tokenExpirySeconds;
        }

        /// <summary>
        /// 保存记住的账户密码（加密后写入注册表）
        /// </summary>
        public async Task<bool> SaveRememberedPasswordAsync(string email, string password, CancellationToken cancellationToken = default)
        {
            return await Task.Run(() =>
            {
                try
                {
                    // Both parts are required; an empty email or password writes nothing and
                    // returns false, and any pair saved earlier stays as it is.
                    if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password)) return false;
                    // The pair is stored as a two-key JSON object, which
                    // GetRememberedPasswordAsync reads back by the same key names.
                    var data = new Dictionary<string, string> { { "Email", email }, { "Password", password } };
                    var json = JsonUtils.Serialize(data);
                    var encrypted = SecurityUtils.Encrypt(json);
                    var regPath = GetRegistryPath();
                    return RegistryHelper.WriteRegistryValue(CACHE_VALUE_NAME_PWD, encrypted, regPath);
                }
                catch
                {
                    return false;
                }
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// 获取记住的账户密码(返回邮箱和密码)
        /// </summary>
        public async Task<System.Tuple<string, string>> GetRememberedPasswordAsync(CancellationToken cancellationToken = default)
        {
            return await Task.Run(() =>
            {
                var regPath = GetRegistryPath();
                var encryptedData = RegistryHelper.ReadRegistryValue(CACHE_VALUE_NAME_PWD, null, regPath) as string;
                // Unlike the token path, the registry read here sits outside the try, so an
                // exception from it makes the returned task fail instead of yielding null.
                if (string.IsNullOrEmpty(encryptedData)) return null;
                try
                {
                    var decryptedJson = SecurityUtils.Decrypt(encryptedData);
                    // Decrypt 方法在失败时会返回原始加密字符串，这里需要验证解密结果是否为有效的JSON
                    if (string.IsNullOrWhiteSpace(decryptedJson) || 
                        (!decryptedJson.TrimStart().StartsWith("{") && !decryptedJson.TrimStart().StartsWith("[")))
                    {
                        // 解密失败但没有抛出异常，可能是数据格式不匹配或损坏
                        // 尝试删除损坏的注册表值并返回null
                        try
                        {
                            RegistryHelper.DeleteRegistryValue(CACHE_VALUE_NAME_PWD, regPath);
                        }
                        catch
                        {
                            // 删除操作失败不影响返回null
                        }
                        return null;
                    }

                    var dict = JsonUtils.Deserialize<Dictionary<string, string>>(decryptedJson);
                    // Both keys must be present. A record missing either one returns null but,
                    // unlike one that can't be decrypted, is not deleted.
                    if (dict != null && dict.TryGetValue("Email", out var email) && dict.TryGetValue("Password", out var pwd))
                        return new System.Tuple<string, string>(email, pwd);
                    return null;
                }
                catch (System.Security.Cryptography.CryptographicException)
                {
                    // 加密异常通常表示数据损坏或来自旧版本，删除损坏的数据
                    try
                    {
                        RegistryHelper.DeleteRegistryValue(CACHE_VALUE_NAME_PWD, regPath);
                    }
                    catch
                    {
                        // 删除操作失败不影响返回null
                    }
                    return null;
                }
                catch (Exception)
                {
                    // 其他异常（如JSON序列化错误），静默处理并返回null
                    return null;
                }
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// 清除记住的账户密码
        /// </summary>
        public async Task<bool> ClearRememberedPasswordAsync(CancellationToken cancellationToken = default)
        {
            return await Task.Run(() =>
            {
                var success = true;
                try
                {
                    var regPath = GetRegistryPath();
                    // Success only means no exception was thrown; removing a pair that was never
                    // saved still returns true as long as DeleteRegistryValue doesn't throw.
                    RegistryHelper.DeleteRegistryValue(CACHE_VALUE_NAME_PWD, regPath);
                }
                catch
                {
                    success = false;
                }
                return success;
            }, cancellationToken).ConfigureAwait(false);
		}

		#endregion
	}
}
