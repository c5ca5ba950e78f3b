/*
 * A window base that triggers LanguageManager's static setup, then takes the current flow
 * direction once, at construction.
 */
using System.Windows;

namespace AccountCenterV3.Views.Languages
{
    public class LanguageAwareWindow : Window
    {
        public LanguageAwareWindow()
        {
            // The method body is empty. The call only makes sure the static constructor has
            // already applied a culture.
            LanguageManager.EnsureInitialized();
            FlowDirection = LanguageManager.CurrentFlowDirection;
        }
    }
}
