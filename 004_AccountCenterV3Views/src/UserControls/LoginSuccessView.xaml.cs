/*
 * Passes mouse-wheel scrolling from an inner ScrollViewer to the closest enclosing ScrollViewer
 * when the inner one cannot move any further in the wheel's direction. The preview handler decides
 * with ShouldForwardMouseWheelToParent, walks up the tree with FindParentScrollViewer and
 * GetParent, and raises a new MouseWheel event on the outer viewer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace AccountCenterV3.Views.UserControls
{
    public partial class LoginSuccessView : UserControl
    {
        public LoginSuccessView()
        {
            InitializeComponent();
        }

        private void InnerScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!(sender is ScrollViewer scrollViewer))
                return;

            if (!ShouldForwardMouseWheelToParent(scrollViewer, e.Delta))
                return;

            var parentScrollViewer = FindParentScrollViewer(scrollViewer);
            if (parentScrollViewer == null)
                return;

            // The original event is marked handled so the inner viewer ignores it, and a new event
            // with Source set to the parent makes the parent scroll as if the wheel were over it.
            e.Handled = true;
            parentScrollViewer.RaiseEvent(new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
            {
                RoutedEvent = UIElement.MouseWheelEvent,
                Source = parentScrollViewer
            });
        }

        /// <summary>
        /// A positive delta is wheel-up: at VerticalOffset 0 an upward wheel is forwarded, and at
        /// the bottom (offset equal to ScrollableHeight) a downward wheel is forwarded. Content
        /// that cannot scroll always forwards, and a delta of 0 forwards only in that case.
        /// </summary>
        private static bool ShouldForwardMouseWheelToParent(ScrollViewer scrollViewer, int delta)
        {
            if (scrollViewer.ScrollableHeight <= 0)
                return true;

            if (delta > 0 && scrollViewer.VerticalOffset <= 0)
                return true;

            if (delta < 0 && scrollViewer.VerticalOffset >= scrollViewer.ScrollableHeight)
                return true;

            return false;
        }

        /// <summary>
        /// Starts from the parent so the viewer itself is skipped, and returns null when the root
        /// is reached without finding a ScrollViewer.
        /// </summary>
        private static ScrollViewer FindParentScrollViewer(DependencyObject element)
        {
            var parent = GetParent(element);
            while (parent != null)
            {
                if (parent is ScrollViewer scrollViewer)
                    return scrollViewer;

                parent = GetParent(parent);
            }

            return null;
        }

        /// <summary>
        /// Visuals use the visual tree; content elements try their content parent, then the logical
        /// Parent of a FrameworkContentElement, and anything else ends the walk with null.
        /// </summary>
        private static DependencyObject GetParent(DependencyObject element)
        {
            if (element is Visual visual)
                return VisualTreeHelper.GetParent(visual);

            if (element is ContentElement contentElement)
            {
                var parent = ContentOperations.GetParent(contentElement);
                if (parent != null)
                    return parent;

                if (contentElement is FrameworkContentElement frameworkContentElement)
                    return frameworkContentElement.Parent;
            }

            return null;
        }
    }
}
