/*
 * Each button only sets DialogResult; in WPF this closes a window opened with ShowDialog and
 * becomes the value that ShowDialog returns.
 */
using System.Windows;

namespace IxdeNia.Views.LinkText
{
    /// <summary>
    /// 确认对话框：确定为 DialogResult true，取消为 false
    /// </summary>
    public partial class WinMessageForm : Window
    {
        public WinMessageForm()
        {
            InitializeComponent();
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
