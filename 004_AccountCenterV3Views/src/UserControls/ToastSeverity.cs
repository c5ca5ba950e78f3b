/*
 * Lists four severity levels for toast messages, numbered zero to three by default, from Info to
 * Error.
 */
using System.Windows;
using System.Windows.Controls;

namespace AccountCenterV3.Views.UserControls;

internal enum ToastSeverity
{
    Info,
    Success,
    Warning,
    Error
}
