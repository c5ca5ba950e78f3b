using System;
using System.Windows;
using System.Windows.Input;

namespace AccountCenterV3.Utils.Helpers
{
    /// <summary>
    /// View models change state from async continuations and timers; the requery must run on the
    /// UI thread, where the commands' buttons live.
    /// </summary>
    public static class CommandManagerHelper
    {
        public static void InvalidateRequerySuggested()
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                CommandManager.InvalidateRequerySuggested();
                return;
            }

            dispatcher.BeginInvoke(new Action(CommandManager.InvalidateRequerySuggested));
        }
    }
}
