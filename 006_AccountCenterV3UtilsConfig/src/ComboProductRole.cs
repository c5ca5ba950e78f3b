namespace AccountCenterV3.Utils.Config
{
    /// <summary>
    /// 套装产品中的角色
    /// </summary>
    public enum ComboProductRole
    {
        /// <summary>
        /// 主容器
        /// </summary>
        Primary = 0,
        /// <summary>
        /// 从属
        /// </summary>
        Secondary = 1,
    }
}
