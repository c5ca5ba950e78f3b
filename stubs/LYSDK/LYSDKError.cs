// STAND-IN: return codes of the native LYSDK cashier SDK (values chosen here; the SDK's table is not available).
namespace IxdeNia.Services
{
    public enum LYSDKError
    {
        ERRCODE_SUCCESS = 0,
        ERRCODE_PARAM = 1,
        PAYCANCEL = 2,
        PAYCOMPLETED = 3
    }
}
