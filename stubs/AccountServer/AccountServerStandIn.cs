// Stand-in for the maker's account server, which cannot be had here: sign-in, e-mail codes, password
// reset, registration, permissions, entitlements and devices. It keeps accounts, codes, tokens, sessions
// and device lists in memory and answers the paths that the AccountCenterV3 SDK (002/004) calls, always
// with HTTP 200 and {code, msg, message, data}; the 001 CommonRegister paths are in CommonRegisterPaths.cs.
// A licence server always refuses: a registration-code login and the upgrade of a code. Billing answers
// unpaid unless a test's own call (GrantPermission, GrantEntitlement, GrantOrder) sets it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AccountServer
{
    public partial class AccountServerStandIn
    {
        private const int PcDeviceType = 1;
        private const int WrongPasswordsBeforeLock = 5;
        private static readonly TimeSpan LockTime = TimeSpan.FromMinutes(10);
        private static readonly TimeSpan CodeLifetime = TimeSpan.FromMinutes(10);
        private static readonly TimeSpan TokenLifetime = TimeSpan.FromDays(7);

        private readonly object _sync = new object();
        private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
        private readonly Dictionary<string, Captcha> _captchas = new Dictionary<string, Captcha>();
        private readonly Dictionary<string, string> _lastCodes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Account> _verifyTokens = new Dictionary<string, Account>();
        private readonly Dictionary<string, Func<Request, JObject>> _routes = new Dictionary<string, Func<Request, JObject>>();
        private readonly Random _random = new Random();
        private HttpListener _listener;
        private long _nextId = 10000;

        public AccountServerStandIn()
        {
            _routes["POST /api/v1/captcha/send"] = SendCaptcha;
            _routes["POST /api/v1/account/register"] = Register;
            _routes["POST /api/v1/account/login"] = Login;
            _routes["POST /api/v1/account/logout"] = Logout;
            _routes["GET /api/v1/account/info"] = Info;
            _routes["GET /api/v1/account/permissions"] = Permissions;
            _routes["GET /api/v1/account/upgrade-status"] = UpgradeStatus;
            _routes["POST /api/v1/account/upgrade"] = Upgrade;
            _routes["POST /api/v1/account/find-password"] = FindPassword;
            _routes["POST /api/v2/account/find-password"] = FindPasswordWithVerifyToken;
            _routes["POST /api/v1/account/device/register"] = RegisterDevice;
            _routes["POST /api/v1/account/consume-notify"] = ConsumeNotify;
            _routes["GET /api/v1/account/embedded-sub-product-entitlements"] = EmbeddedEntitlements;
            AddCommonRegisterRoutes();
        }

        /// <summary>Where the e-mails that a real server would send are written (the console when run as a program).</summary>
        public TextWriter MailLog { get; set; }

        /// <summary>Called with each request's method and path before it is answered, as a test sees the wire.</summary>
        public Action<string> RequestReceived { get; set; }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            var server = new AccountServerStandIn { MailLog = Console.Out };
            server.Start(port);
            Console.WriteLine($"Account server stand-in listening on http://127.0.0.1:{port}/ (Ctrl+C stops it)");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(int port)
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            _listener.BeginGetContext(OnContext, _listener);
        }

        public void Stop()
        {
            _listener?.Close();
            _listener = null;
        }

        // ---- Calls for tests: what an operator, a mail box or a shop would do on the real server ----

        public void AddAccount(string email, string password, int brandId = 0)
        {
            lock (_sync) _accounts[email] = NewAccount(email, password, brandId);
        }

        /// <summary>The last e-mail code sent to the address, or null.</summary>
        public string LastCode(string email)
        {
            lock (_sync) return _lastCodes.TryGetValue(email, out var code) ? code : null;
        }

        /// <summary>A verify token for the v2 password reset, as an account upgrade would hand out.</summary>
        public string IssueVerifyToken(string email)
        {
            lock (_sync)
            {
                var token = NewToken();
                _verifyTokens[token] = _accounts[email];
                return token;
            }
        }

        /// <summary>A signed-in session for the product pid, as a login would give; returns its access token.</summary>
        public string CreateSession(string email, int pid)
        {
            lock (_sync) return NewSession(_accounts[email], pid).AccessToken;
        }

        /// <summary>Sells the account the product pid until expireTime (unix seconds, 0 = lifetime).</summary>
        public void GrantPermission(string email, int pid, long expireTime, int totalTimes = -1)
        {
            lock (_sync)
                _accounts[email].Permissions.Add(new Permission { Id = ++_nextId, Pid = pid, ExpireTime = expireTime, TotalTimes = totalTimes, CreateTime = Now });
        }

        public void GrantEntitlement(string email, int mainPid, string subProductCode, long expireTime)
        {
            lock (_sync)
                _accounts[email].Entitlements.Add(new Entitlement { MainPid = mainPid, SubProductCode = subProductCode, ExpireTime = expireTime });
        }

        public void GrantOrder(string email, string goodsName, float amount, string currency)
        {
            lock (_sync)
                _accounts[email].Orders.Add(new JObject
                {
                    ["platform_oid"] = "P" + (++_nextId), ["custom_oid"] = "C" + _nextId, ["amount"] = amount, ["currency"] = currency,
                    ["status"] = 1, ["create_time"] = Now, ["goods_name"] = goodsName
                });
        }

        /// <summary>Most PCs and other devices the account may register; -1 = no limit.</summary>
        public void SetLimits(string email, int pcLimit, int deviceLimit)
        {
            lock (_sync)
            {
                _accounts[email].PcLimit = pcLimit;
                _accounts[email].DeviceLimit = deviceLimit;
            }
        }

        // ---- HTTP ----

        private void OnContext(IAsyncResult result)
        {
            var listener = (HttpListener)result.AsyncState;
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
            }
            catch (Exception)
            {
                return; // stopped
            }
            try
            {
                listener.BeginGetContext(OnContext, listener);
            }
            catch (Exception)
            {
            }
            Serve(context);
        }

        private void Serve(HttpListenerContext context)
        {
            JObject answer;
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                RequestReceived?.Invoke(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath);
                var request = new Request
                {
                    Body = string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body),
                    Query = context.Request.QueryString,
                    Token = BearerToken(context.Request.Headers["Authorization"])
                };
                lock (_sync)
                    answer = _routes.TryGetValue(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath, out var route)
                        ? route(request)
                        : Fail(404, "no such path");
            }
            catch (JsonException)
            {
                answer = Fail(400, "malformed request");
            }
            catch (Exception exception)
            {
                answer = Fail(500, exception.Message);
            }
            var bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
            try
            {
                context.Response.StatusCode = 200;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        private static string BearerToken(string header)
        {
            const string prefix = "Bearer ";
            return header != null && header.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? header.Substring(prefix.Length).Trim() : null;
        }

        private static JObject Ok(object data = null) => Envelope(200, "success", data);

        private static JObject Fail(int code, string message) => Envelope(code, message, null);

        private static JObject Envelope(int code, string message, object data) => new JObject
        {
            ["code"] = code, ["msg"] = message, ["message"] = message, ["data"] = data == null ? JValue.CreateNull() : JToken.FromObject(data)
        };

        private static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        private string NewToken() => Guid.NewGuid().ToString("N");

        private Account NewAccount(string email, string password, int brandId) => new Account
        {
            Uid = ++_nextId, Email = email, Password = password, BrandId = brandId, CreateTime = Now
        };

        private Session NewSession(Account account, int pid)
        {
            var session = new Session { AccessToken = NewToken(), RefreshToken = NewToken(), Account = account, Pid = pid, ExpiresAt = Now + (long)TokenLifetime.TotalSeconds };
            _sessions[session.AccessToken] = session;
            return session;
        }

        /// <summary>The session of the request's bearer token, or null when it is unknown or expired.</summary>
        private Session FindSession(Request request)
        {
            if (request.Token == null || !_sessions.TryGetValue(request.Token, out var session))
                return null;
            if (session.ExpiresAt > Now)
                return session;
            _sessions.Remove(request.Token);
            return null;
        }

        private static JObject BadToken() => Fail(401401, "token invalid or expired");

        /// <summary>The callers' own rule: 25 or 32 characters once dashes are removed.</summary>
        private static bool IsRegistrationCode(string password)
        {
            var bare = (password ?? "").Replace("-", "");
            return bare.Length == 25 || bare.Length == 32;
        }

        private static object UserInfo(Account account) => new
        {
            uid = account.Uid, username = account.Email, email = account.Email, brand_id = account.BrandId, status = 1,
            is_email_verified = true, create_time = account.CreateTime, last_login_time = account.LastLoginTime
        };

        private static object UserPermission(Account account, Permission permission) => new
        {
            id = permission.Id, user_id = account.Uid, unit_id = permission.Pid, brand_id = account.BrandId,
            expire_time = permission.ExpireTime, create_time = permission.CreateTime,
            pcs = account.Pcs.Count, total_pcs = account.PcLimit, devices = account.Devices.Count, total_devices = account.DeviceLimit,
            coins = permission.Used(0), score = permission.Used(1), files = permission.Used(2), flow = permission.Used(3)
        };

        // ---- e-mail codes, registration, password reset ----

        private JObject SendCaptcha(Request request)
        {
            var email = (string)request.Body["email"];
            int scene = (int?)request.Body["scene"] ?? 0;
            if (string.IsNullOrWhiteSpace(email) || !email.Contains("@"))
                return Fail(401100, "invalid email");
            bool registered = _accounts.ContainsKey(email);
            if (scene == 1 && registered)
                return Fail(401412, "email already registered");
            if (scene == 3 && !registered)
                return Fail(401405, "email not registered");
            var captcha = new Captcha { Email = email, Code = _random.Next(0, 1000000).ToString("D6"), ExpiresAt = DateTime.UtcNow + CodeLifetime };
            var token = NewToken();
            _captchas[token] = captcha;
            _lastCodes[email] = captcha.Code;
            MailLog?.WriteLine($"mail to {email}: your code is {captcha.Code}");
            return Ok(new { request_id = NewToken(), token });
        }

        /// <summary>Checks and uses up an e-mail code; null when it is right.</summary>
        private JObject UseCaptcha(string token, string code, string email, out Captcha captcha)
        {
            if (token == null || !_captchas.TryGetValue(token, out captcha) || captcha.ExpiresAt < DateTime.UtcNow)
            {
                captcha = null;
                return Fail(401102, "verification code expired, please get a new one");
            }
            if (captcha.Code != code || (email != null && !string.Equals(captcha.Email, email, StringComparison.OrdinalIgnoreCase)))
                return Fail(401102, "verification code incorrect");
            _captchas.Remove(token);
            return null;
        }

        private JObject Register(Request request)
        {
            var email = (string)request.Body["email"];
            var password = (string)request.Body["password"];
            if (string.IsNullOrWhiteSpace(email) || string.IsNullOrEmpty(password))
                return Fail(401100, "email and password are required");
            if (_accounts.ContainsKey(email))
                return Fail(401400, "email already registered");
            var refused = UseCaptcha((string)request.Body["token"], (string)request.Body["code"], email, out _);
            if (refused != null)
                return refused;
            _accounts[email] = NewAccount(email, password, (int?)request.Body["brand_id"] ?? 0);
            return Ok();
        }

        private JObject FindPassword(Request request)
        {
            var refused = UseCaptcha((string)request.Body["token"], (string)request.Body["code"], null, out var captcha);
            if (refused != null)
                return refused;
            return _accounts.TryGetValue(captcha.Email, out var account)
                ? SetPassword(account, request)
                : Fail(401405, "email not registered");
        }

        private JObject FindPasswordWithVerifyToken(Request request)
        {
            var token = (string)request.Body["verify_token"];
            if (token == null || !_verifyTokens.TryGetValue(token, out var account))
                return Fail(401401, "verify token invalid or expired");
            var answer = SetPassword(account, request);
            if ((int)answer["code"] == 200)
                _verifyTokens.Remove(token);
            return answer;
        }

        private static JObject SetPassword(Account account, Request request)
        {
            var password = (string)request.Body["password"];
            if (string.IsNullOrEmpty(password) || password != (string)request.Body["confirm_password"])
                return Fail(401100, "passwords are empty or do not match");
            if (password == account.Password)
                return Fail(401512, "the new password is the same as the old one");
            account.Password = password;
            account.WrongPasswords = 0;
            return Ok();
        }

        // ---- sign-in and session ----

        private JObject Login(Request request)
        {
            var email = (string)request.Body["email"];
            var password = (string)request.Body["password"];
            if (IsRegistrationCode(password))
                return Fail(401520, "invalid registration code");
            if (email == null || !_accounts.TryGetValue(email, out var account))
                return Fail(401401, "email not registered");
            if (account.LockedUntil > DateTime.UtcNow)
                return Fail(401534, "account locked for 10 minutes");
            if (account.Password != password)
            {
                if (++account.WrongPasswords < WrongPasswordsBeforeLock)
                    return Fail(401510, "email or password incorrect");
                account.WrongPasswords = 0;
                account.LockedUntil = DateTime.UtcNow + LockTime;
                return Fail(401534, "account locked for 10 minutes");
            }
            account.WrongPasswords = 0;
            account.LastLoginTime = Now;
            var session = NewSession(account, (int?)request.Body["pid"] ?? 0);
            return Ok(new
            {
                access_token = session.AccessToken, refresh_token = session.RefreshToken, expires_in = session.ExpiresAt, user_info = UserInfo(account)
            });
        }

        private JObject Logout(Request request)
        {
            if (FindSession(request) == null)
                return BadToken();
            _sessions.Remove(request.Token);
            return Ok();
        }

        private JObject Info(Request request)
        {
            var session = FindSession(request);
            return session == null ? BadToken() : Ok(UserInfo(session.Account));
        }

        private JObject Permissions(Request request)
        {
            var session = FindSession(request);
            if (session == null)
                return BadToken();
            int? pid = int.TryParse(request.Query["pid"], out var p) ? p : (int?)null;
            return Ok(session.Account.Permissions.Where(x => pid == null || x.Pid == pid)
                .Select(x => UserPermission(session.Account, x)).ToArray());
        }

        /// <summary>A session always belongs to an e-mail account (code logins are refused), so it is upgraded already.</summary>
        private JObject UpgradeStatus(Request request)
        {
            return FindSession(request) == null ? BadToken() : Ok(new { is_upgrade = true });
        }

        /// <summary>The upgrade of a registration code to an account is a licence check: refused.</summary>
        private JObject Upgrade(Request request)
        {
            return FindSession(request) == null ? BadToken() : Fail(401520, "invalid registration code");
        }

        // ---- devices, consumption, entitlements ----

        private JObject RegisterDevice(Request request)
        {
            var session = FindSession(request);
            if (session == null)
                return BadToken();
            var account = session.Account;
            var id = (string)request.Body["device_uuid"] ?? (string)request.Body["device_name"] ?? "";
            bool pc = ((int?)request.Body["device_type"] ?? PcDeviceType) == PcDeviceType;
            var list = pc ? account.Pcs : account.Devices;
            int limit = pc ? account.PcLimit : account.DeviceLimit;
            if (list.Contains(id))
                return Ok();
            if (limit >= 0 && list.Count >= limit)
                return pc ? Fail(401524, "PC limit reached") : Fail(401558, "device limit reached");
            list.Add(id);
            return Ok();
        }

        private JObject ConsumeNotify(Request request)
        {
            var session = FindSession(request);
            return session == null ? BadToken() : Consume(session.Account, request.Body);
        }

        /// <summary>Adds consumed_num of type (Coins, Score, Files, Flow, Times) to the permission of pid.</summary>
        private static JObject Consume(Account account, JObject body)
        {
            int pid = (int?)body["pid"] ?? 0, type = (int?)body["type"] ?? 0, number = (int?)body["consumed_num"] ?? 0;
            var permission = account.Permissions.FirstOrDefault(x => x.Pid == pid && x.IsValid);
            if (permission == null)
                return Fail(403, "no valid permission for this product");
            if (type == Permission.Times && permission.TotalTimes >= 0 && permission.Used(type) + number > permission.TotalTimes)
                return Fail(403, "no times left for this product");
            permission.Consumed[type] = permission.Used(type) + number;
            return Ok(new { });
        }

        private JObject EmbeddedEntitlements(Request request)
        {
            var session = FindSession(request);
            if (session == null)
                return BadToken();
            int.TryParse(request.Query["main_pid"], out var mainPid);
            int.TryParse(request.Query["brand_id"], out var brandId);
            return Ok(new
            {
                main_pid = mainPid, brand_id = brandId, snapshot_at = Now, snapshot_version = DateTime.UtcNow.Ticks.ToString(),
                entitlements = session.Account.Entitlements.Where(x => x.MainPid == mainPid).Select(x => new
                {
                    sub_product_code = x.SubProductCode, status = 0, has_valid_entitlement = x.ExpireTime == 0 || x.ExpireTime > Now,
                    expire_time = x.ExpireTime, pcs = session.Account.Pcs.Count, total_pcs = session.Account.PcLimit,
                    devices = session.Account.Devices.Count, total_devices = session.Account.DeviceLimit
                }).ToArray()
            });
        }

        // ---- state ----

        private sealed class Request
        {
            public JObject Body;
            public NameValueCollection Query;
            public string Token;
        }

        private sealed class Account
        {
            public long Uid, CreateTime, LastLoginTime;
            public string Email, Password;
            public int BrandId, WrongPasswords, PcLimit = -1, DeviceLimit = -1;
            public DateTime LockedUntil;
            public readonly List<string> Pcs = new List<string>(), Devices = new List<string>();
            public readonly List<Permission> Permissions = new List<Permission>();
            public readonly List<Entitlement> Entitlements = new List<Entitlement>();
            public readonly List<JObject> Orders = new List<JObject>();
        }

        private sealed class Permission
        {
            public const int Times = 4;
            public long Id, ExpireTime, CreateTime;
            public int Pid, TotalTimes;
            public readonly Dictionary<int, int> Consumed = new Dictionary<int, int>();
            public int Used(int type) => Consumed.TryGetValue(type, out var used) ? used : 0;
            public bool IsValid => ExpireTime == 0 || ExpireTime > Now;
        }

        private sealed class Entitlement
        {
            public int MainPid;
            public string SubProductCode;
            public long ExpireTime;
        }

        private sealed class Session
        {
            public string AccessToken, RefreshToken;
            public Account Account;
            public int Pid;
            public long ExpiresAt;
        }

        private sealed class Captcha
        {
            public string Email, Code;
            public DateTime ExpiresAt;
        }
    }
}
