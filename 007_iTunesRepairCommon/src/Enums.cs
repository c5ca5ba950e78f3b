/*
 * Declares the state values used by the repair UI: a message box kind and button count, plus
 * public states for the driver, the fix, buttons and downloads. Every member has an explicit
 * integer, so a stored int maps back to a state by number.
 */
namespace iTunesRepairCommon
{
    enum MessageBoxType
    {
        None = 0,

        Warn = 1,

        Ok = 2
    }

    enum MessageBoxBtnType
    {
        One = 0,

        Two = 1,

    }

    /// <summary>
    /// 主界面驱动状态
    /// </summary>
    public enum DriverState
    {
        Normal = 0,

        Abnormal = 1,

        IsFixing = 2,

        FixFailed = 3,
    }

    /// <summary>
    /// 主界面iTunes修复状态
    /// </summary>
    public enum FixState
    {
        /// <summary>
        /// Unlike DriverState, the abnormal value is 0 here, so a default FixState is AbNormal
        /// rather than Normal.
        /// </summary>
        AbNormal = 0,

        Normal = 1,

        IsUnloading = 2,

        HasUnistalled = 3,

        IsInstalling = 4,

        HasInstalled = 5,
    }

    public enum ButtonState
    {
        Normal = 0,

        Ing = 1,

        Ed = 2,
    }

    public enum DownLoadState
    {
        IsDownloading = 0,

        DownloadFailed = 1,

        DownloadSuccess = 2,
    }
}
