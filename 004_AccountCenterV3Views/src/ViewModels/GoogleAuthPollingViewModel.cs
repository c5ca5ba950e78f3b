using AccountCenterV3.Utils.Helpers;

namespace AccountCenterV3.Views.ViewModels
{
    /// <summary>
    /// Google 授权等待页的 VM。GoogleAuthPollingView 与 LoginView 只按类型识别它，
    /// 这一版本中没有 Google 登录流程。
    /// </summary>
    public class GoogleAuthPollingViewModel : BaseViewModel
    {
    }
}
