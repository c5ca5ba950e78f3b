/*
 * Holds the relative request paths, all under /api/v1, for login, auth refresh, device records and
 * registration, orders, product permissions and consumption notices.
 */
namespace CommonRegister.Models.HttpJsons
{
    internal static class AccountApi
    {
        internal static readonly string LoginApi;
        internal static readonly string RefreshAuthApi;
        internal static readonly string DeviceQueryApi;
        internal static readonly string DeviceRegisterApi;

        internal static readonly string OrdersApi;
        internal static readonly string ProductsPermissionsApi;

        internal static readonly string UserConsumeApi;

        /// <summary>
        /// The static constructor assigns every path once, before any field is first read. Because
        /// the fields are readonly, none can change afterwards.
        /// </summary>
        static AccountApi()
        {
            LoginApi = "/api/v1/account/dl-login";
            RefreshAuthApi = "/api/v1/account/refresh-auth";
            DeviceQueryApi = "/api/v1/device/records";
            DeviceRegisterApi = "/api/v1/device/register";

            OrdersApi = "/api/v1/dl-orders";
            ProductsPermissionsApi = "/api/v1/dl-products";

            UserConsumeApi = "/api/v1/permissions/consume-notify";
        }
    }
}
