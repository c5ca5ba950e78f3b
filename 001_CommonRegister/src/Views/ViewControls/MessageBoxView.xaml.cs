/*
 * A message dialog body with one or two buttons. The right button sets DialogResult to true and
 * the left one sets it to false, and either press closes the parent window.
 */
using System.Windows;
using System.Windows.Controls;

namespace CommonRegister.Views.ViewControls
{
    /// <summary>
    /// MessageBoxView.xaml 的交互逻辑
    /// </summary>
    public partial class MessageBoxView : ViewControlBase
    {
        /// <summary>
        /// btnLeft defaults to empty. An empty or whitespace label collapses the left button, which
        /// leaves a single-button box.
        /// </summary>
        public MessageBoxView(string msg, string btnRight, string btnLeft = "")
        {
            InitializeComponent();

            txtmsg.Text = msg;
            btn1.Content = btnLeft;
            if (string.IsNullOrWhiteSpace(btnLeft))
                btn1.Visibility = System.Windows.Visibility.Collapsed;
            btn2.Content = btnRight;
        }

        /// <summary>
        /// Stays null unless one of the two buttons closed the window.
        /// </summary>
        public bool? DialogResult { get; private set; }

        protected override void OnViewLoad(object sender)
        {
            base.OnViewLoad(sender);
            this.ParentWindow.ShowCloseWindow = false;
        }

        private void Btn1_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.CloseParentWindow();
        }

        private void Btn2_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.CloseParentWindow();
        }
    }
}
