namespace CommonRegister.Helpers
{
    /// <summary>Where a purchase was started from, handed to the host's buy hook.</summary>
    public enum EnumBuyType
    {
        AccountCenter,
        Logon,
        WebBrowser,
    }
}
