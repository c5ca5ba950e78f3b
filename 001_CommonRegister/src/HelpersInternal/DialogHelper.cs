/*
 * Shows modal WPF dialogs that wrap any content object, and keeps at most one open dialog per key
 * in a static map. Each public method chooses how the window is built and passes that choice to
 * the private ShowDialog. ShowDialog closes any dialog already registered under the same key,
 * creates a new one, sizes it, centres it on the main window when possible and shows it modally. A
 * dialog's Closed handler removes its entry, which is what IsShowing checks.
 */
using CommonRegister.Helpers;
using CommonRegister.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace CommonRegister.HelpersInternal
{
    public class DialogHelper
    {
        /// <summary>
        /// Keys are content types, or typeof(DialogBase) on the singleton path. An entry is added
        /// just before a dialog is shown and removed by that dialog's Closed handler.
        /// </summary>
        static Dictionary<Type, DialogBase> _dicShowing = new Dictionary<Type, DialogBase>();

        private static void ShowDialog(object content, Func<DialogBase> funcCreatNewDialog, double width = 700, string title = "", Func<bool> funcClickCloseButton = null, bool isSignton = false)
        {
            Type typeContent = content.GetType();
            // With isSignton, every content shares the DialogBase key, so a singleton dialog
            // replaces any other singleton dialog, whatever its content.
            if (isSignton)
            {
                typeContent = typeof(DialogBase);
            }
            DialogBase dialog;
            _dicShowing.TryGetValue(typeContent, out dialog);
            if(dialog != null)
            {
                try
                {
                    // Closing raises the old dialog's Closed handler, which removes its key so
                    // that the Add below does not hit a duplicate.
                    dialog.Close();
                }
                catch
                {

                }
                dialog = null;
            }
            if (dialog == null)
            {
                dialog = (funcCreatNewDialog != null) ? funcCreatNewDialog() : null;
                dialog.Closed += (s, e) =>
                {
                    _dicShowing.Remove(typeContent);
                };
                dialog.FuncManualCloseResult = funcClickCloseButton;
            }
            // The window width is the content width plus the horizontal padding. For example, 700
            // with a padding of 10 on each side gives 720.
            dialog.Width = width + dialog.Padding.Left + dialog.Padding.Right;
            dialog.SetContent(content);
            dialog.ResizeMode = ResizeMode.NoResize;
            dialog.Title = title;
            // ShowDialog blocks until the window is closed.
            if (!dialog.IsLoaded)
            {
                _dicShowing.Add(typeContent, dialog);
                SetParentWindow(dialog);
                dialog.ShowDialog();
            }
        }

        private static void SetParentWindow(Window dialog)
        {
            try
            {
                // Sets the main window as owner only when one exists and it is not the dialog
                // itself. Otherwise, or if reading it throws, the dialog is centred on the screen.
                if (Application.Current.MainWindow != null && Application.Current.MainWindow != dialog)
                {
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    dialog.Owner = Application.Current.MainWindow;
                }
                else
                {
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
            }
            catch
            {
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }
        private static DialogBase CreateNewDialog()
        {
            DialogNormal result = new DialogNormal();
            CommonAttachedHelper.SetCornerRadius(result, ResourceDictionaryHelper.WindowCorner);
            if(ResourceDictionaryHelper.WindowShadow != null)
            {
                result.Effect = ResourceDictionaryHelper.WindowShadow;
            }
            return result;
        }

        public static void ShowSingtonDialog(object content, double width = 700, string title = "", Func<bool> funcClickCloseButton = null)
        {
            ShowDialog(content, CreateNewDialog, width, title, funcClickCloseButton, true);
        }
        public static void ShowDialog(object content, double width = 700, string title = "", Func<bool> funcClickCloseButton = null)
        {
            ShowDialog(content, CreateNewDialog, width, title, funcClickCloseButton);
        }
        /// <summary>
        /// Opaque variant with no transparency, zero padding, square corners and a 1-pixel border.
        /// With no padding, the window width is exactly the width passed in.
        /// </summary>
        public static void ShowNoTransparencyDialog(object content, double width=670, string title = "", Func<bool> funcClickCloseButton = null)
        {
            ShowDialog(content, () =>
            {
                var dialog = new DialogNormal { AllowsTransparency = false, Padding = new Thickness(0), BorderBrush = ResourceDictionaryHelper.WindowBorderBrush, BorderThickness = new Thickness(1) };
                CommonAttachedHelper.SetCornerRadius(dialog, new CornerRadius());
                return dialog;
            }, width, title, funcClickCloseButton);
        }

        /// <summary>
        /// Singleton dialogs are registered under typeof(DialogBase), not under their content type.
        /// </summary>
        public static bool IsShowing(Type type)
        {
            return _dicShowing.Keys.Contains(type);
        }
    }
}
