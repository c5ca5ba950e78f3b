/*
 * A view-model base that follows language switches. The constructor subscribes through
 * LanguageManager's weak-event registration. Subclasses react by overriding OnLanguageChanged.
 * Dispose removes the subscription before the base cleanup.
 */
using System;
using AccountCenterV3.Utils.Helpers;

namespace AccountCenterV3.Views.Languages
{
    public abstract class LanguageAwareViewModel : BaseViewModel, IDisposable
    {
        protected LanguageAwareViewModel()
        {
            LanguageManager.AddLanguageChangedHandler(OnLanguageChangedInternal);
        }

        /// <summary>
        /// A private instance method serves as the handler, so Dispose can remove the same target
        /// and method pair it added.
        /// </summary>
        private void OnLanguageChangedInternal(object sender, LanguageChangedEventArgs e)
        {
            OnLanguageChanged(e);
        }

        /// <summary>
        /// The default does nothing, so overriding is optional.
        /// </summary>
        protected virtual void OnLanguageChanged(LanguageChangedEventArgs e)
        {
        }

        public override void Dispose()
        {
            LanguageManager.RemoveLanguageChangedHandler(OnLanguageChangedInternal);
            base.Dispose();
        }
    }
}
