using System.Collections.Generic;
using System.Threading.Tasks;
using iCareFone.DiscountPopup.Models;

namespace iCareFone.DiscountPopup.Services
{
    /// <summary>
    /// 订阅服务接口
    /// </summary>
    public interface ISubscriptionService
    {
        /// <summary>
        /// 检查用户是否已经订阅
        /// </summary>
        bool IsUserSubscribed();
        
        /// <summary>
        /// 获取可用的订阅计划
        /// </summary>
        /// <param name="pid">产品ID</param>
        Task<List<SubscriptionPlan>> GetPlansAsync(int pid);

        /// <summary>
        /// 根据渠道获取订阅计划
        /// </summary>
        /// <param name="pid">产品ID</param>
        Task<PlansWithChannelResult> GetPlansWithChannelAsync(int pid);
    }
}
