// Stand-in for the maker's account server, part 2: the paths that 001 CommonRegister calls
// (001_CommonRegister/src/Models/HttpJsons/AccountApi.cs), answered in the shapes of the DTOs beside it
// with plain JSON data. dl-login is a licence check and always refuses; the other paths answer for a
// session that a test set up (CreateSession), with nothing bought unless the test granted it.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace AccountServer
{
    public partial class AccountServerStandIn
    {
        private void AddCommonRegisterRoutes()
        {
            _routes["POST /api/v1/account/dl-login"] = request => Fail(401102, "invalid registration code");
            _routes["GET /api/v1/account/refresh-auth"] = RefreshAuth;
            _routes["GET /api/v1/device/records"] = DeviceRecords;
            _routes["POST /api/v1/device/register"] = RegisterDevices;
            _routes["GET /api/v1/dl-orders"] = Orders;
            _routes["GET /api/v1/dl-products"] = Products;
            _routes["POST /api/v1/permissions/consume-notify"] = ConsumeNotify;
        }

        private JObject RefreshAuth(Request request)
        {
            var session = FindSession(request);
            return session == null ? BadToken() : Ok(new
            {
                uid = session.Account.Uid.ToString(), login_time = session.Account.LastLoginTime, access_token = session.AccessToken,
                email = session.Account.Email, phone = "", auth = Auth(session.Account, session.Account.Permissions.FirstOrDefault(x => x.Pid == session.Pid))
            });
        }

        private JObject DeviceRecords(Request request)
        {
            var session = FindSession(request);
            return session == null ? BadToken() : Ok(new { devices = session.Account.Devices.ToArray() });
        }

        private JObject RegisterDevices(Request request)
        {
            var session = FindSession(request);
            if (session == null)
                return BadToken();
            var account = session.Account;
            var added = (request.Body["devices"] as JArray)?.Select(x => (string)x).Where(x => x != null && !account.Devices.Contains(x)).Distinct().ToArray() ?? new string[0];
            if (account.DeviceLimit >= 0 && account.Devices.Count + added.Length > account.DeviceLimit)
                return Fail(401525, "device limit reached");
            account.Devices.AddRange(added);
            return Ok(new { auth = Auth(account, account.Permissions.FirstOrDefault(x => x.Pid == session.Pid)) });
        }

        private JObject Orders(Request request)
        {
            var session = FindSession(request);
            return session == null ? BadToken() : Ok(new { orders = session.Account.Orders.ToArray() });
        }

        private JObject Products(Request request)
        {
            var session = FindSession(request);
            if (session == null)
                return BadToken();
            return Ok(new
            {
                products = session.Account.Permissions.Select(x =>
                {
                    var product = Auth(session.Account, x);
                    product["pid"] = x.Pid;
                    product["product_name"] = "Product " + x.Pid;
                    product["system"] = "win";
                    product["unit_id"] = x.Pid;
                    return product;
                }).ToArray()
            });
        }

        /// <summary>LogonAuthData of a permission; with none bought it has expired already (expire_time 1; 0 would mean lifetime).</summary>
        private static JObject Auth(Account account, Permission permission)
        {
            int usedTimes = permission?.Used(Permission.Times) ?? 0, totalTimes = permission?.TotalTimes ?? 0;
            return new JObject
            {
                ["expire_time"] = permission?.ExpireTime ?? 1, ["pcs"] = account.Pcs.Count, ["used_pcs"] = account.Pcs.Count, ["total_pcs"] = account.PcLimit,
                ["devices"] = account.Devices.Count, ["used_devices"] = account.Devices.Count, ["total_devices"] = account.DeviceLimit,
                ["used_times"] = usedTimes, ["times"] = usedTimes, ["total_times"] = totalTimes, ["kit_reg_code"] = "", ["parent_pid"] = ""
            };
        }
    }
}
