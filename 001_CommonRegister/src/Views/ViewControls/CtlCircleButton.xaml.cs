/*
 * A circular button view that re-clips itself to a circle after every size change, so the clip
 * always follows its current dimensions.
 */
using System.Windows;
using System.Windows.Controls;

namespace CommonRegister.Views.ViewControls
{
    /// <summary>
    /// CtlCircleButton.xaml 的交互逻辑
    /// </summary>
    public partial class CtlCircleButton : ViewControlBase
    {
        public CtlCircleButton()
        {
            InitializeComponent();

            this.SizeChanged += CtlCircleButton_SizeChanged;
        }

        private void CtlCircleButton_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CommonRegister.HelpersInternal.ViewHelper.ClipCircle(this);
        }
    }
}
