using System.Windows;
using System.Windows.Controls;
using Brush = System.Windows.Media.Brush;
using Color = System.Windows.Media.Color;

namespace AccountCenterV3.Views.UserControls;

/// <summary>
/// Icon a dialog shows; None is the default and shows none.
/// </summary>
public enum CustomDialogIcon
{
    None,
    Info,
    Warning,
    Error,
    Question
}
