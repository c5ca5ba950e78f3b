namespace AccountCenterV3.Utils.Config
{
    /// <summary>
    /// 环境常量
    /// </summary>
    public static class Environments
    {
        /// <summary>
        /// 开发环境：主配置按明文保存
        /// </summary>
        public const EnvironmentType Develop = EnvironmentType.Develop;
    }
}
