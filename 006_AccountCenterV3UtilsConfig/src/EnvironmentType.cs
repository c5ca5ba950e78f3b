namespace AccountCenterV3.Utils.Config
{
    /// <summary>
    /// 服务器环境
    /// </summary>
    public enum EnvironmentType
    {
        /// <summary>
        /// 测试
        /// </summary>
        Test = 0,
        /// <summary>
        /// 正式
        /// </summary>
        Production = 1,
        /// <summary>
        /// 开发
        /// </summary>
        Develop = 2,
    }
}
