/*
 * Loads a user's product orders and product permissions and publishes them as bindable arrays.
 * Refresh picks the request from its string parameter, reads the access token from
 * NewRegisterBuyHelper.UserInfo and starts GetAccountOrders or GetAccountPermissions. Each of
 * those fetches on a background task through MultiThreadRun and stores the reply on Model. When
 * the task finishes, the base class writes the result code to Model.ResultValue and raises the
 * ended event. VMProcessEnded then copies the stored data into Orders or Permissions, updates the
 * no-data control and reports a success or failure event through CommonUrlAction.OnGACollect.
 */
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using CommonRegister.HelpersInternal;
using CommonRegister.Enums;
using CommonRegister.Helpers;
using CommonRegister.Models;
using CommonRegister.Models.HttpJsons;
using TS.MvvmLight;

namespace CommonRegister.ViewModels.NewRegister
{
    internal class AccountInfoViewModel:ViewModelBase<AccountInfoModel>
    {
        /// <summary>
        /// Starts collapsed; LoadOrdersData shows it when the orders fetch ends with a nonzero
        /// result code and hides it when the code is zero.
        /// </summary>
        private Visibility _noDataContorlVisible = Visibility.Collapsed;
        /// <summary>
        /// Stays false until the first orders or permissions fetch ends, when VMProcessEnded sets
        /// it true.
        /// </summary>
        private bool _isNoDataControlEnable=false;
        public Visibility NoDataContorlVisible
        {
            get { return _noDataContorlVisible; }
            set
            {
                _noDataContorlVisible = value;
                RaisePropertyChanged(() => NoDataContorlVisible);
            }
        }


        public bool IsNoDataControlEnable
        {
            get { return _isNoDataControlEnable; }
            set
            {
                _isNoDataControlEnable = value;
                RaisePropertyChanged(()=>IsNoDataControlEnable);
            }
        }
        private ProductOrderInfo[] _orders;
        private ProductPermission[] _permissions;
        /// <summary>
        /// Null both when the fetch stored nothing and when it stored an empty list, so bindings
        /// see no items in either case; left unchanged when the fetch ends with a nonzero code.
        /// </summary>
        public ProductOrderInfo[] Orders
        {
            get { return _orders; }
            set
            {
                _orders = value;
                RaisePropertyChanged(()=>Orders);

            }
        }

        /// <summary>
        /// Null for a missing or empty list; unlike Orders it is replaced whatever the result code,
        /// because LoadPermissionsData does not look at Model.ResultValue.
        /// </summary>
        public ProductPermission[] Permissions
        {
            get { return _permissions; }
            set
            {
                _permissions = value;
                RaisePropertyChanged(()=>Permissions);
            }
        }
        /// <summary>
        /// Returns at once while Model.IsGettingPermission is still set by an earlier call; the
        /// flag is set and cleared inside the background task, around the request and the delay.
        /// </summary>
        public void GetAccountPermissions(string token)
        {
            if (Model.IsGettingPermission)
                return;
            MultiThreadRun(EnumCommonRegisterOperateType.GetPermissions, () =>
            {
                Model.IsGettingPermission = true;
                Stopwatch sw = new Stopwatch();
                sw.Start();
                // The callback stores the reply's products list, or null when it receives null;
                // res is the request's result code and becomes Model.ResultValue once this
                // function returns.
                int res = HttpClientHelper.GetInfo<AccountPermissionsResponseData>(token, AccountApi.ProductsPermissionsApi, null, responsejson =>
                {
                    Model.PermissionsData = responsejson != null ? responsejson.products : null;
                });
                sw.Stop();
                // Keeps a fetch that stored no data from ending in under two seconds: a null
                // result after 600 ms sleeps another 1400 ms, while one after 2500 ms does not
                // sleep.
                if (Model.PermissionsData == null && sw.ElapsedMilliseconds < 2000)
                {
                    Thread.Sleep((int)(2000 - sw.ElapsedMilliseconds));
                }
                // Cleared before the code is returned, so a later call can start while the ended
                // handlers are still running.
                Model.IsGettingPermission = false;
                return res;
            });
        }
        /// <summary>
        /// Same pattern as GetAccountPermissions, guarded by Model.IsGettingOrders.
        /// </summary>
        internal void GetAccountOrders(string token)
        {
            if (Model.IsGettingOrders)
                return;
            MultiThreadRun(EnumCommonRegisterOperateType.GetOrders, () =>
            {
                Model.IsGettingOrders = true;
                Stopwatch sw = new Stopwatch();
                sw.Start();
                int res = HttpClientHelper.GetInfo<AccountOrdersResponseData>(token, AccountApi.OrdersApi, null, responsejson =>
                 {
                     if (responsejson != null)
                     {
                         // Stored newest create_time first, so times 3, 9 and 5 come out as 9, 5,
                         // 3.
                         Model.OrdersData = responsejson.orders.OrderByDescending(x => x.create_time).ToArray();



                     }
                     else
                     {
                         Model.OrdersData = null;
                     }
                 });
                sw.Stop();
                // The same two-second minimum applies when no orders were stored.
                if (Model.OrdersData == null && sw.ElapsedMilliseconds < 2000)
                {
                    Thread.Sleep((int)(2000 - sw.ElapsedMilliseconds));
                }
                Model.IsGettingOrders = false;

                return res;
            });
        }

        /// <summary>
        /// Each read builds a new command that ignores its parameter and calls
        /// CommonUrlAction.OnOfficalBuyProduct with EnumBuyType.AccountCenter.
        /// </summary>
        public VMCommand BuyAgainCommand
        {
            get {
                return new VMCommand((object p) => 
                 {
                     CommonUrlAction.OnOfficalBuyProduct(EnumBuyType.AccountCenter);
                 });
            }
        }
        /// <summary>
        /// Model.ResultValue is written by OnVMProcessComplete before the ended event is raised, so
        /// it holds the code of the fetch that just finished; on a nonzero code only the no-data
        /// control changes.
        /// </summary>
        private void LoadOrdersData()
        {
            if (Model.ResultValue == 0)
            {
                NoDataContorlVisible = Visibility.Collapsed;
                
                ProductOrderInfo[] datas = Model.OrdersData;
                if (datas == null || datas.Length == 0)
                {
                    LogHelper.WriteLog("There is no orders!");
                    Orders = null;
                    return;
                }
                Orders = datas;
            }
            else
            {
                NoDataContorlVisible = Visibility.Visible;
            }
        }

        private void LoadPermissionsData()
        {
            ProductPermission[] datas = Model.PermissionsData;
            if (datas == null || datas.Length == 0)
            {
                Permissions = null;
                return;
            }
            Permissions = datas;
        }

        protected override void VMOperateStarted(EnumCommonRegisterOperateType operatetype, VMArg<object, bool> arg, ViewDataBase viewdata)
        {
            base.VMOperateStarted(operatetype, arg, viewdata);
        }

        /// <summary>
        /// Runs on the background task started by MultiThreadRun, after the fetch returns. The
        /// ended delegate is static, so this handler is reached for operations raised by any view
        /// model, and the switch ignores every type but orders and permissions.
        /// </summary>
        protected override void VMProcessEnded(EnumCommonRegisterOperateType operatetype, ViewDataBase viewData)
        {
            base.VMProcessEnded(operatetype, viewData);
            switch (operatetype)
            {
                case EnumCommonRegisterOperateType.GetOrders:
                    IsNoDataControlEnable = true;
                    LoadOrdersData();
                    // The reported outcome follows viewData.ResultType, not the numeric code that
                    // LoadOrdersData reads.
                    if (viewData.ResultType == EnumResultType.Success)
                    {
                        CommonUrlAction.OnGACollect("PageOfOrders", "ResultOfInfoLoadForOrders", "InfoLoadSuc");
                    }
                    else
                    {
                        CommonUrlAction.OnGACollect("PageOfOrders", "ResultOfInfoLoadForOrders", "InfoLoadFailed");
                    }
                    break;
                case EnumCommonRegisterOperateType.GetPermissions:
                    IsNoDataControlEnable = true;
                    LoadPermissionsData();
                    if (viewData.ResultType == EnumResultType.Success)
                    {
                        CommonUrlAction.OnGACollect("PageOfProductPermission", "ResultOfInfoLoadForProductPermit", "InfoLoadSuc");
                    }
                    else
                    {
                        CommonUrlAction.OnGACollect("PageOfProductPermission", "ResultOfInfoLoadForProductPermit", "InfoLoadFailed");
                    }
                    break;
            }
        }
        protected override void VMResult(EnumResultType resultType, ViewDataBase viewData)
        {
            base.VMResult(resultType, viewData);
        }

        /// <summary>
        /// Expects para to be the string "order" or "permission"; a non-string parameter throws on
        /// the cast, and null or any other string matches no case.
        /// </summary>
        protected override void Refresh(object para)
        {
            base.Refresh(para);
            string datalist = (string)para;
            LogonResponseData userInfo =  NewRegisterBuyHelper.UserInfo;
            switch (datalist)
            {
                case "order":
                    CommonUrlAction.OnGACollect("PageOfOrders", "OrdersInfoLoadTime", "");
                    // When NewRegisterBuyHelper.UserInfo is null the load-time event is still
                    // reported, but no request is made and Orders and the no-data state stay as
                    // they were.
                    if (userInfo != null)
                    {
                        string token = NewRegisterBuyHelper.UserInfo.access_token;
                        CommonUrlAction.OnGACollect("PageOfOrders", "RequestServerForOrders", "");
                        GetAccountOrders(token);
                    }
                    break;
                case "permission":
                    CommonUrlAction.OnGACollect("PageOfProductPermission", "ProductPermitLoadTime", "");
                    if (userInfo != null)
                    {
                        string token = NewRegisterBuyHelper.UserInfo.access_token;
                        CommonUrlAction.OnGACollect("PageOfProductPermission", "RequestServerForProductPermit", "");
                        GetAccountPermissions(token);
                    }
                    break;
            }
            
        }
    }
}
