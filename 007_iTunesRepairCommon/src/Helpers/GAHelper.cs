namespace iTunesRepairCommon.Helpers
{
    internal class GAHelper
    {
        /// <summary>
        /// Hands the analytics event to the host's iTunesFixGAAction; nothing is sent when the
        /// host has not set it.
        /// </summary>
        internal static void OniTunesFixGAAction(string category, string action, string label)
        {
            iTunesFixHelper.iTunesFixGAAction?.Invoke(category, action, label);
        }
    }
}
