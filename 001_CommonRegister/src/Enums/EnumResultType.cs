namespace CommonRegister.Enums
{
    /// <summary>
    /// Result of an operation. The numbers are cast to and from int: 0 is success, the client's own
    /// codes 200001..200006 come from ViewModelBase and HttpClientHelper, and the device limit is
    /// 200016 (ShowDeviceLimitDialog).
    /// </summary>
    public enum EnumResultType
    {
        Success = 0,
        EmailError,
        VertifyCodeError,
        VertifyFailed,
        BlackList,
        AccountBlackList,
        Expired,
        TokenError,
        NoAuthError,
        FrequencyLimited,
        StatusError,
        Cracked,
        PCLimited,
        Default,
        UnkownException,
        NetworkError = 200006,
        DeviceLimited = 200016,
        // The server reports an exceeded device limit as DeviceLimited; RegisterDevices reads it
        // under this name.
        RegisterExceedNumError = DeviceLimited,
    }

    public enum EnumCommonRegisterOperateType
    {
        None,
        LogOn,
        LogOnBackground,
        GetAuth,
        GetOrders,
        GetPermissions,
    }
}
