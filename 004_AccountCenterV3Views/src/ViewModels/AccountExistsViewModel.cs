/*
 * Backs the page shown when an account already exists. It splits a localized tip around its "%1"
 * placeholder into styled rich-text segments so the email stands out, and offers commands that go
 * on to the password page or to login help. The segments are built once in the constructor and
 * rebuilt on every language change. The language handler is registered in the constructor and
 * removed in Dispose, so Dispose must be called to release that subscription.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using AccountCenterV3.Utils;
using AccountCenterV3.Utils.Helpers;
using AccountCenterV3.Services;
using AccountCenterV3.Services.Interfaces;
using AccountCenterV3.Views.Helpers;
using AccountCenterV3.Views.Languages;

namespace AccountCenterV3.Views.ViewModels
{
    /// <summary>
    /// 账号已存在页面 VM：
    /// - 引导用户返回登录
    /// </summary>
    public class AccountExistsViewModel : BaseViewModel
    {
        private readonly MainViewModel _mainViewModel;
        /// <summary>
        /// Backing field that each rebuild replaces with a new collection; the collection is never
        /// edited in place.
        /// </summary>
        private ObservableCollection<RichTextSegment> _accountExistsDescriptionSegments;

        /// <summary>
        /// 邮箱
        /// </summary>
        public string Email { get; }

        public ObservableCollection<RichTextSegment> AccountExistsDescriptionSegments
        {
            get => _accountExistsDescriptionSegments;
            private set => SetProperty(ref _accountExistsDescriptionSegments, value);
        }

        public ICommand GoToLoginCommand { get; }
        public ICommand HelpCommand { get; }

        public AccountExistsViewModel(MainViewModel mainViewModel, string email)
        {
            _mainViewModel = mainViewModel;
            // Email may be null; the description rebuild puts an empty string in its place.
            Email = email;

            GoToLoginCommand = new RelayCommand(ExecuteGoToLogin);
            HelpCommand = new RelayCommand(ExecuteHelp);

            // Segments are built before the language handler is registered, so the property
            // already holds content when the handler is added.
            UpdateAccountExistsDescription();
            LanguageManager.AddLanguageChangedHandler(OnLanguageChanged);
        }

        private void OnLanguageChanged(object sender, LanguageChangedEventArgs e)
        {
            UpdateAccountExistsDescription();
        }

        private void UpdateAccountExistsDescription()
        {
            // A missing resource becomes an empty string. That string has no "%1", so the else
            // branch produces one empty segment.
            var fullDescription = LanguageManager.GetString("Lang_Global_AccountAlreadyExistsTip") ?? string.Empty;
            const string tag = "%1";
            // The ordinal search matches the tag exactly and finds only its first occurrence; any
            // later "%1" stays in the trailing text unchanged.
            var index = fullDescription.IndexOf(tag, StringComparison.Ordinal);
            var email = Email ?? string.Empty;

            var segments = new ObservableCollection<RichTextSegment>();

            if (index >= 0)
            {
                var before = fullDescription.Substring(0, index);
                var after = fullDescription.Substring(index + tag.Length);

                if (!string.IsNullOrEmpty(before))
                {
                    segments.Add(new RichTextSegment
                    {
                        Text = before,
                        ForegroundResourceKey = "Ac_Brush_TextSecondaryBrush",
                        FontSizeResourceKey = "Ac_Size_PromptTextNormalSize"
                    });
                }

                // 邮箱部分用链接色并加粗显示
                segments.Add(new RichTextSegment
                {
                    Text = email,
                    ForegroundResourceKey = "Ac_Brush_LinkTextNormal",
                    FontSizeResourceKey = "Ac_Size_PromptTextNormalSize",
                    FontWeight = FontWeights.SemiBold
                });

                if (!string.IsNullOrEmpty(after))
                {
                    segments.Add(new RichTextSegment
                    {
                        Text = after,
                        ForegroundResourceKey = "Ac_Brush_TextSecondaryBrush",
                        FontSizeResourceKey = "Ac_Size_PromptTextNormalSize"
                    });
                }
            }
            else
            {
                // 没有占位符时，整段按次要信息色展示
                segments.Add(new RichTextSegment
                {
                    Text = fullDescription,
                    ForegroundResourceKey = "Ac_Brush_TextSecondaryBrush",
                    FontSizeResourceKey = "Ac_Size_PromptTextNormalSize"
                });
            }

            // The email segment is always added when the tag is found, even if the email is empty.
            AccountExistsDescriptionSegments = segments;
        }

        private void ExecuteGoToLogin()
        {
            // The analytics event fires before navigating. The call then passes this view model
            // first and reuses the same Email for the password page.
            AccountCenterManager.Instance?.SafeFireGaEvent("AccountV3_AccountUpgradePage", "Click_AccountExists_Login");

            // 返回登录固定进入密码页，不走邮箱页。
            _mainViewModel.NavigateToIfCurrent(this, new PasswordInputViewModel(_mainViewModel, Email, false));
        }

        private void ExecuteHelp()
        {
            // The help page receives the same Email.
            _mainViewModel.NavigateToIfCurrent(this, new LoginHelpViewModel(_mainViewModel, Email));
        }

        /// <summary>
        /// The handler is removed before base.Dispose so a later language change cannot rebuild
        /// segments on a disposed view model.
        /// </summary>
        public override void Dispose()
        {
            // 解除事件处理程序
            LanguageManager.RemoveLanguageChangedHandler(OnLanguageChanged);
            base.Dispose();
        }
    }
}
