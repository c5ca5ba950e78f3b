/*
 * Category names passed as the first argument to CommonUrlAction.OnGACollect when analytics events
 * are sent, as GetComputerUUID does with CATE_LoginCheck and CATE_Development.
 */
namespace CommonRegister.HelpersInternal {

    /// <summary>
    /// Holds only const strings, which are copied into calling code at compile time.
    /// </summary>
    internal class GAConst
    {
        public const string CATE_BuyFunction_CN = "BuyFunction_CN";
        public const string CATE_LoginDialog = "LoginDialog";
        public const string CATE_LoginCheck = "LoginCheck";
        public const string CATE_AccountCenterDialog = "AccountCenterDialog";
        public const string CATE_PageOfAccountInfo = "PageOfAccountInfo";
        public const string CATE_PageOfProductPermission = "PageOfProductPermission";
        public const string CATE_PageOfOrders = "PageOfOrders";
        public const string CATE_NewDeviceAccess = "NewDeviceAccess";
        public const string CATE_DialogOfDeviceLimited = "DialogOfDeviceLimited";
        public const string CATE_DialogOfLoginExpired = "DialogOfLoginExpired";
        public const string CATE_DialogOfOtherError = "DialogOfOtherError";
        public const string CATE_Development = "Development";
    }
}
