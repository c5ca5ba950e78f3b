/*
 * Holds the process-wide sign-in state behind one lock: whether a user is signed in, the user with
 * permissions and token, the source of the last sign-in, a version counter, and a silent sign-in
 * bootstrap flag. Readers get new objects filled under the lock, so they never see a half-applied
 * change. SetLoginState replaces the state in one step and bumps the version, so comparing two
 * versions tells whether the state changed in between.
 */
using AccountCenterV3.Models;
using AccountCenterV3.Services.Interfaces;
using AccountCenterV3.Services.Models;

namespace AccountCenterV3.Services
{
    /// <summary>
    /// 当前进程的登录会话：登录态、用户与权益快照、来源与版本号（线程安全）。
    /// </summary>
    internal sealed class AccountSessionCoordinator
    {
        private readonly object _lock = new object();
        private bool _isLoggedIn;
        /// <summary>
        /// Grows by one on every SetLoginState call, even a sign-out or a repeated sign-in with the
        /// same data.
        /// </summary>
        private int _loginStateVersion;
        private AccountLoginSource _lastLoginSource;
        /// <summary>
        /// Changed only by SetSilentLoginBootstrapInProgress; SetLoginState leaves it as it is.
        /// </summary>
        private bool _silentLoginBootstrapInProgress;
        /// <summary>
        /// Starts as an empty snapshot, so GetSnapshot has something to copy before any sign-in.
        /// </summary>
        private UserEntitlementsSnapshot _snapshot = new UserEntitlementsSnapshot();

        public bool IsLoggedIn()
        {
            lock (_lock)
            {
                return _isLoggedIn;
            }
        }

        public UserEntitlementsSnapshot GetSnapshot()
        {
            lock (_lock)
            {
                // A new object is returned, so a caller replacing its properties does not touch
                // the stored snapshot; the permissions array itself is the same instance.
                return new UserEntitlementsSnapshot
                {
                    UserInfo = _snapshot.UserInfo,
                    Permissions = _snapshot.Permissions,
                    AccessToken = _snapshot.AccessToken
                };
            }
        }

        public SessionStateSnapshot GetSessionStateSnapshot()
        {
            lock (_lock)
            {
                return new SessionStateSnapshot
                {
                    IsLoggedIn = _isLoggedIn,
                    LoginStateVersion = _loginStateVersion,
                    LastLoginSource = _lastLoginSource,
                    SilentLoginBootstrapInProgress = _silentLoginBootstrapInProgress
                };
            }
        }

        /// <summary>
        /// A signed-in state keeps the user, permissions and token; any other state clears them.
        /// </summary>
        public void SetLoginState(bool isLoggedIn, UserInfo userInfo, UserPermissions[] permissions, string accessToken, AccountLoginSource source)
        {
            lock (_lock)
            {
                _isLoggedIn = isLoggedIn;
                // When signed out, the user, permissions and token passed in are dropped and an
                // empty snapshot is stored.
                _snapshot = isLoggedIn
                    ? new UserEntitlementsSnapshot { UserInfo = userInfo, Permissions = permissions, AccessToken = accessToken }
                    : new UserEntitlementsSnapshot();
                // The source is Unknown whenever the state is signed out, whatever source was
                // passed.
                _lastLoginSource = isLoggedIn ? source : AccountLoginSource.Unknown;
                _loginStateVersion++;
            }
        }

        public void SetSilentLoginBootstrapInProgress(bool inProgress)
        {
            lock (_lock)
            {
                _silentLoginBootstrapInProgress = inProgress;
            }
        }
    }
}
