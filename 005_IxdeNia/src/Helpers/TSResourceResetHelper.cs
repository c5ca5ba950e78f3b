using System.Windows;
using System.Windows.Media;

namespace IxdeNia.Helpers
{
    /// <summary>
    /// 宿主可改的界面外观：圆角、标题栏高度、价格窗口横幅
    /// </summary>
    public static class TSResourceResetHelper
    {
        public static CornerRadius WinCornerRadius { get; set; } = new CornerRadius(8);

        public static CornerRadius TextboBoxCornerRadius { get; set; } = new CornerRadius(4);

        public static CornerRadius ButtonCornerRadius { get; set; } = new CornerRadius(4);

        public static double TitleHeight { get; set; } = 40;

        /// <summary>
        /// 价格窗口顶部横幅；为空时不显示
        /// </summary>
        public static ImageSource OrderPriceWinBanner { get; set; }
    }
}
