using CommonRegister.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace CommonRegister.Views
{
    /// <summary>
    /// Borderless dialog window that hosts one view, with its own close button in the top corner.
    /// </summary>
    public class DialogBase : Window
    {
        private readonly ContentPresenter _presenter = new ContentPresenter();
        private readonly Button _closeButton = new Button { Content = "✕", Width = 32, Height = 32, Margin = new Thickness(0, 4, 4, 0), HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top, Background = Brushes.Transparent, BorderThickness = new Thickness(0), Cursor = Cursors.Hand };

        public DialogBase()
        {
            WindowStyle = WindowStyle.None;
            ShowInTaskbar = false;
            SizeToContent = SizeToContent.Height;
            Background = Brushes.Transparent;
            var border = new Border { Background = Brushes.White };
            border.SetBinding(Border.MarginProperty, new Binding("Padding") { Source = this });
            border.SetBinding(Border.CornerRadiusProperty, new Binding { Source = this, Path = new PropertyPath(CommonAttachedHelper.CornerRadiusProperty) });
            var grid = new Grid();
            grid.Children.Add(_presenter);
            grid.Children.Add(_closeButton);
            border.Child = grid;
            Content = border;
            _closeButton.Click += (s, e) =>
            {
                // The host's check decides whether the close button may close the window.
                if (FuncManualCloseResult == null || FuncManualCloseResult())
                {
                    Close();
                }
            };
            MouseLeftButtonDown += (s, e) =>
            {
                if (e.ButtonState == MouseButtonState.Pressed)
                {
                    DragMove();
                }
            };
        }

        /// <summary>Asked when the close button is clicked; false keeps the window open.</summary>
        public Func<bool> FuncManualCloseResult { get; set; }

        public bool ShowCloseWindow
        {
            get { return _closeButton.Visibility == Visibility.Visible; }
            set { _closeButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public void SetContent(object content)
        {
            _presenter.Content = content;
        }
    }

    /// <summary>
    /// The usual dialog: transparent around a padded, shadowed and rounded panel.
    /// </summary>
    public class DialogNormal : DialogBase
    {
        public DialogNormal()
        {
            AllowsTransparency = true;
            Padding = new Thickness(10);
        }
    }
}
