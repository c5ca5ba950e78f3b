namespace AccountCenterV3.Views.Themes
{
    /// <summary>
    /// theme type
    /// </summary>
    public enum ThemeType
    {
        /// <summary>
        /// light
        /// </summary>
        Light,
        
        /// <summary>
        /// dark
        /// </summary>
        Dark,
        
        /// <summary>
        /// custom
        /// </summary>
        Custom
    }
}
