/*
 * Small view utilities: text lookup in the loaded resources, circular clipping, and flow
 * direction.
 */
using CommonRegister.Helpers;
using System.Windows;
using System.Windows.Media;

namespace CommonRegister.HelpersInternal
{
    internal static class ViewHelper
    {
        /// <summary>The text under key in the loaded language dictionary, or the key itself.</summary>
        public static string GetResource(string key)
        {
            // An absent resource or a non-string value falls back to the key itself, so the text
            // is never null.
            return Application.Current?.TryFindResource(key) as string ?? key;
        }

        public static void ClipCircle(FrameworkElement element)
        {
            if (element == null)
            {
                return;
            }
            // Uses the current layout size, so an element that has not been laid out yet gets a
            // zero-size clip; for example, 40x30 gives radius 15 centred at (20,15).
            double radius = System.Math.Min(element.ActualWidth, element.ActualHeight) / 2;
            element.Clip = new EllipseGeometry(new Point(element.ActualWidth / 2, element.ActualHeight / 2), radius, radius);
        }

        public static void SetFlowDirection(FrameworkElement element, FlowDirection direction)
        {
            element.FlowDirection = direction;
        }
    }
}
