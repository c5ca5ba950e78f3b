using System.Windows;
using System.Windows.Controls;
using AccountCenterV3.Views.Helpers;
using AccountCenterV3.Views.Languages;

namespace AccountCenterV3.Views.UserControls
{
    /// <summary>
    /// 自定义对话框展示结果
    /// </summary>
    public sealed class CustomDialogShowResult
    {
        /// <summary>
        /// 对话框返回结果
        /// </summary>
        public bool Result { get; set; }

        /// <summary>
        /// 对话框关闭原因
        /// </summary>
        public CustomDialogCloseReason CloseReason { get; set; }
    }
}
