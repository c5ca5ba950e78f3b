namespace AccountCenterV3.Views.UserControls
{
    /// <summary>
    /// The set of buttons a custom dialog shows.
    /// </summary>
    public enum CustomDialogButtons
    {
        Ok,
        OkCancel,
        YesNo,
        YesNoCancel
    }

    /// <summary>
    /// Reports how the dialog closed. None means no reason was recorded.
    /// </summary>
    public enum CustomDialogCloseReason
    {
        None,
        Confirm,
        Secondary,
        CloseButton
    }
}
