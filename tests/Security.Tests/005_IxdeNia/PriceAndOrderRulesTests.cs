using System;
using System.Runtime.CompilerServices;
using System.Threading;
using global::IxdeNia.Helpers.Context;
using global::IxdeNia.Models;
using global::IxdeNia.Services;
using global::IxdeNia.ViewModels;
using Xunit;

namespace Security.Tests.IxdeNia
{
    /// <summary>
    /// The rules of the price window, driven through its view model's properties and commands as
    /// the window's bindings drive them. A refused value makes the view model look up its message in
    /// the WPF application, which does not run here: that lookup fails, and the failure marks the
    /// refusal.
    /// </summary>
    public class PriceAndOrderRulesTests : IDisposable
    {
        private readonly LocalHttpServer _server;
        private readonly PriceAndOrderCreationViewModel _model;

        public PriceAndOrderRulesTests()
        {
            IxdeNiaTestHost.ServeFrom(null);
            // No goods: the window waits on its refresh toast.
            _server = new LocalHttpServer(r => "{\"status\":500,\"msg\":\"busy\"}");
            IxdeNiaTestHost.ServeFrom(_server.BaseUrl);
            AidedBase.IsClickVerifyCode = false;
            _model = Open();
        }

        // Mono loads the view model's field types when it compiles a method that makes one: only
        // after IxdeNiaTestHost has handed it the WPF type names.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static PriceAndOrderCreationViewModel Open()
        {
            return new PriceAndOrderCreationViewModel();
        }

        public void Dispose()
        {
            // The goods load ends before its server goes.
            SpinWait.SpinUntil(() => _model.CurrentModeType == ToastType.Refresh, 30000);
            _model.DestroyResource();
            IxdeNiaTestHost.ResetPaymentType();
            AidedBase.IsClickVerifyCode = false;
            _server.Dispose();
        }

        private static bool Accepted(Action check)
        {
            try
            {
                check();
                return true;
            }
            catch (NullReferenceException)
            {
                return false;
            }
        }

        [Fact]
        public void PhoneMustBeAMainlandMobileNumberWithOrWithoutItsCountryPrefix()
        {
            foreach (string phone in new[] { "13800138000", "8613800138000", "+8613800138000", "19912345678" })
            {
                _model.IsPhoneTrue = false;
                _model.UserPhoneStr = phone;
                Assert.True(Accepted(() => _model.PhoneBoxLostFocus.Execute(null)), phone);
                Assert.True(_model.IsPhoneTrue, phone);
            }
            foreach (string phone in new[] { "", "10800138000", "23800138000", "1380013800", "138001380001", "1380013800a", "+85213800138000" })
            {
                _model.IsPhoneTrue = false;
                _model.UserPhoneStr = phone;
                Assert.False(Accepted(() => _model.PhoneBoxLostFocus.Execute(null)), phone);
                Assert.False(_model.IsPhoneTrue, phone);
            }
        }

        [Fact]
        public void SmsCodeIsSixDigitsAndCountsOnlyOnceACodeWasRequested()
        {
            foreach (string code in new[] { "", "12345", "1234567", "12a456", "12 456" })
            {
                _model.IsVerifyCodeSuccess = false;
                _model.PhoneVerifyCode = code;
                Assert.False(Accepted(() => _model.VerifyCodeBoxLostFocus.Execute(null)), code);
                Assert.False(_model.IsVerifyCodeSuccess, code);
            }
            _model.PhoneVerifyCode = "012345";
            Assert.True(Accepted(() => _model.VerifyCodeBoxLostFocus.Execute(null)));
            Assert.True(_model.IsVerifyCodeSuccess);

            // A well-formed code typed before any code was requested is refused on submit.
            _model.IsVerifyCodeSuccess = true;
            Assert.False(Accepted(() => _model.SubmitVerifyCodeRules()));
            _model.UserPhoneStr = "13800138000";
            _model.FetchVerifyCode.Execute(null);
            Assert.True(_model.SubmitVerifyCodeRules());
        }

        [Fact]
        public void SmsCodeRequestNeedsAValidPhoneAndThenWaitsOutItsCountdown()
        {
            _model.UserPhoneStr = "1380013800";
            _model.FetchVerifyCode.Execute(null);
            Assert.True(_model.IsEnabledVerifyCode);
            Assert.False(_model.IsVerifyCodeBtn);

            // The request itself runs on a worker that hands its reply to the WPF dispatcher: it
            // cannot start here, the countdown can.
            _model.UserPhoneStr = "+8613800138000";
            _model.FetchVerifyCode.Execute(null);
            Assert.False(_model.IsEnabledVerifyCode);
            Assert.True(_model.IsVerifyCodeBtn);
            Assert.Equal(60, _model.IsVerifyCodeTime);

            // The last two seconds of the countdown: at zero the request button comes back.
            _model.IsVerifyCodeTime = 2;
            SpinWait.SpinUntil(() => !_model.IsVerifyCodeBtn, 10000);
            Assert.False(_model.IsVerifyCodeBtn);
            Assert.Equal(0, _model.IsVerifyCodeTime);
        }

        [Fact]
        public void DiscountCodeIsOptionalUpToFifteenLettersDigitsOrHyphensAndOnlyOnTheDefaultPath()
        {
            foreach (string code in new[] { "", "AB-12cd", "ABCDEFGHIJ-1234" })
            {
                _model.IsDiscountCodeError = true;
                _model.DiscountCode = code;
                Assert.True(Accepted(() => _model.DiscountCodeBoxLostFocus.Execute(null)), code);
                Assert.False(_model.IsDiscountCodeError, code);
            }
            foreach (string code in new[] { "ABCDEFGHIJ-12345", "AB_12", "AB 12", "优惠12" })
            {
                _model.IsDiscountCodeError = false;
                _model.DiscountCode = code;
                Assert.False(Accepted(() => _model.DiscountCodeBoxLostFocus.Execute(null)), code);
            }

            _model.ShowRebateCode.Execute(null);
            Assert.True(_model.IsRebateCode);
            Evritra_PayServer.IsEnvInitialized = true;
            Assert.False(_model.IsRebateCode);
        }

        [Fact]
        public void SubmitRunsOnceAndAsksForConsentOnlyAfterTheFieldsAndTheRequestedCodePass()
        {
            _model.UserPhoneStr = "13800138000";
            _model.PhoneVerifyCode = "123456";
            _model.DiscountCode = "";
            _model.IsAcceptTerms = false;

            // While a submit runs, another click does nothing.
            _model.IsSubmitBtnIsEnabled = false;
            _model.IsSubmitError = true;
            _model.SubmitBuy.Execute(null);
            Assert.True(_model.IsSubmitError);
            Assert.False(_model.IsWinMaskShow);

            // No code was requested: refused before the consent dialog.
            _model.IsSubmitBtnIsEnabled = true;
            _model.SubmitBuy.Execute(null);
            Assert.False(_model.IsSubmitError);
            Assert.False(_model.IsWinMaskShow);

            // Everything valid but no consent yet: the consent dialog comes up over its mask.
            AidedBase.IsClickVerifyCode = true;
            _model.IsSubmitBtnIsEnabled = true;
            _model.SubmitBuy.Execute(null);
            Assert.True(_model.IsWinMaskShow);
        }
    }
}
