namespace AccountCenterV3.Utils.Config
{
    /// <summary>
    /// 配置来源
    /// </summary>
    public enum ConfigSource
    {
        /// <summary>
        /// 未设置
        /// </summary>
        NotSet = 0,
        /// <summary>
        /// 加载默认配置
        /// </summary>
        Default =1,
        /// <summary>
        /// 从配置文件加载
        /// </summary>
        File = 2,
        /// <summary>
        /// 手动流程
        /// </summary>
        Runtime = 3,
    }
}
