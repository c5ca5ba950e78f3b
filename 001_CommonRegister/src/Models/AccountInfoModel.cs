/*
 * Holds an account's product permissions and orders for data binding, with two flags marking
 * whether each list is still being fetched. Every setter stores the value and then raises a change
 * notification by the property's name through the ViewDataBase and BindBase chain. The running,
 * stopping and result state come from ViewDataBase.
 */
using System.Windows;
using CommonRegister.Models.HttpJsons;

namespace CommonRegister.Models
{
    /// <summary>
    /// 账户信息（订单、权限）模型类
    /// </summary>
    internal class AccountInfoModel : ViewDataBase
    {
        /// <summary>
        /// 账户权限信息
        /// </summary>
        private ProductPermission[] _permissionsData;

        /// <summary>
        /// 订单信息
        /// </summary>
        private ProductOrderInfo[] _ordersData;

        /// <summary>
        /// 获取权限数据
        /// </summary>
        public ProductPermission[] PermissionsData
        {
            get { return _permissionsData; }
            set
            {
                // A notification fires only when a new array is assigned; editing elements of the
                // current array raises nothing.
                _permissionsData = value;
                RaisePropertyChanged("PermissionsData");
            }
        }

        /// <summary>
        /// 获取订单数据
        /// </summary>
        public ProductOrderInfo[] OrdersData
        {
            get { return _ordersData; }
            set
            {
                // The same rule as PermissionsData applies: only assigning a new array notifies.
                _ordersData = value;
                RaisePropertyChanged("OrdersData");
            }
        }

        /// <summary>
        /// 是否正在获取订单数据
        /// </summary>
        private bool _isGettingOrders;
        public bool IsGettingOrders
        {
            get { return _isGettingOrders; }
            set
            {
                _isGettingOrders = value;
                RaisePropertyChanged("IsGettingOrders");
            }
        }

        /// <summary>
        /// 是否正在获取权限数据
        /// </summary>
        private bool _isGettingPermission;
        public bool IsGettingPermission
        {
            get { return _isGettingPermission; }
            set
            {
                _isGettingPermission = value;
                RaisePropertyChanged("IsGettingPermission");
            }
        }
    }
}
