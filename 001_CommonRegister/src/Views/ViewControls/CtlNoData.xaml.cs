/*
 * An empty-state view that has no logic beyond loading its markup and the base load handling.
 */
using System.Windows;
using System.Windows.Controls;

namespace CommonRegister.Views.ViewControls
{
    /// <summary>
    /// CtlNoData.xaml 的交互逻辑
    /// </summary>
    public partial class CtlNoData : ViewControlBase
    {
        public CtlNoData()
        {
            InitializeComponent();
        }
    }
}
