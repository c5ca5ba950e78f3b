using CommonRegister.ViewModels;
using DllWrapper.Register;
using System;
using System.Collections.Generic;

namespace CommonRegister.Helpers
{
    /// <summary>
    /// The host's hooks. The module calls them; the host assigns the ones it handles (analytics,
    /// buying, browser, support, register state, and an optional HTTP fallback).
    /// </summary>
    public static class CommonUrlAction
    {
        public static Action<string, string, string> OnGACollect { get; set; } = (category, action, label) => { };
        public static Action<EnumBuyType> OnOfficalBuyProduct { get; set; } = buyType => { };
        public static Action<string> OnOpenBrowser { get; set; } = url => { };
        public static Action OnRegisterQuery { get; set; } = () => { };
        public static Action OnSupport { get; set; } = () => { };
        public static Action OnRegisterSuccessNaviWebUrl { get; set; } = () => { };
        /// <summary>Told after every sign-in attempt; the model is null on success.</summary>
        public static Action<RegisterResult, RegisterInfoModel> OnRegisterStateChanged { get; set; } = (result, info) => { };

        /// <summary>HTTP fallback (url, body, headers, connect timeout, timeout) used when a direct request gets no answer.</summary>
        public static Func<string, string, Dictionary<string, string>, uint, uint, string> PostHttptRequestContent { get; set; }
        public static Func<string, Dictionary<string, string>, uint, uint, string> GetHttptRequestContent { get; set; }
        public static bool IsHasInitHttpRequest => PostHttptRequestContent != null && GetHttptRequestContent != null;
    }
}
