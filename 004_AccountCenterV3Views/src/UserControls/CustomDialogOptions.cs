using System.Windows.Media;

namespace AccountCenterV3.Views.UserControls
{
    /// <summary>
    /// 自定义对话框选项
    /// </summary>
    public sealed class CustomDialogOptions
    {
        /// <summary>
        /// 对话框标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 对话框正文消息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 对话框标题的资源键
        /// </summary>
        public string TitleResourceKey { get; set; }

        /// <summary>
        /// 对话框正文消息的资源键
        /// </summary>
        public string MessageResourceKey { get; set; }

        /// <summary>
        /// 对话框按钮组合
        /// </summary>
        public CustomDialogButtons Buttons { get; set; } = CustomDialogButtons.OkCancel;

        /// <summary>
        /// 是否显示状态图标
        /// </summary>
        public bool ShowStatusIcon { get; set; } = true;

        /// <summary>
        /// 自定义主按钮的文本
        /// </summary>
        public string YesText { get; set; }

        /// <summary>
        /// 自定义次按钮的文本
        /// </summary>
        public string NoText { get; set; }

        /// <summary>
        /// 自定义取消按钮的文本
        /// </summary>
        public string CancelText { get; set; }

        /// <summary>
        /// 自定义主按钮文本的资源键
        /// </summary>
        public string YesTextResourceKey { get; set; }

        /// <summary>
        /// 自定义次按钮文本的资源键
        /// </summary>
        public string NoTextResourceKey { get; set; }

        /// <summary>
        /// 自定义取消按钮文本的资源键
        /// </summary>
        public string CancelTextResourceKey { get; set; }

        /// <summary>
        /// 主按钮前置图标数据
        /// </summary>
        public Geometry YesIconData { get; set; }

        /// <summary>
        /// 次按钮前置图标数据
        /// </summary>
        public Geometry NoIconData { get; set; }

        /// <summary>
        /// 取消按钮前置图标数据
        /// </summary>
        public Geometry CancelIconData { get; set; }

        /// <summary>
        /// 状态图标类型
        /// </summary>
        public CustomDialogIcon Icon { get; set; }

        /// <summary>
        /// 自定义对话框宽度
        /// </summary>
        public double? DialogWidth { get; set; }

        /// <summary>
        /// 是否垂直堆叠按钮
        /// </summary>
        public bool StackButtonsVertically { get; set; }

        /// <summary>
        /// 是否为退出弹窗
        /// </summary>
        public bool IsExitDialog { get; set; }

        /// <summary>
        /// 主按钮自定义圆角
        /// </summary>
        public double[] PrimaryButtonCornerRadius { get; set; }

        /// <summary>
        /// 次按钮自定义圆角
        /// </summary>
        public double[] SecondaryButtonCornerRadius { get; set; }
    }
}
