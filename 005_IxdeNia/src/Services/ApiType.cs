namespace IxdeNia.Services
{
    /// <summary>
    /// ApiUrlServer.GetApiUrl 的接口种类
    /// </summary>
    public enum ApiType
    {
        POST_GOODS,
        GET_SMSCODE,
        GET_ORDER,
        POST_QRCODE,
        GET_ORDERPOLLING,
        GET_APPCONFIG
    }
}
