using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AccountCenterV3.Utils.Helpers
{
    /// <summary>
    /// Base of the SDK's view models: change notification, the busy flag and the four messages
    /// that LoginView and LoginSuccessWindow show as toasts and then clear.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged, IDisposable
    {
        private bool _isLoading;
        private string _errorMessage;
        private string _successMessage;
        private string _warningMessage;
        private string _infoMessage;
        private bool _isInlineValidationError;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        public string SuccessMessage
        {
            get => _successMessage;
            set => SetProperty(ref _successMessage, value);
        }

        public string WarningMessage
        {
            get => _warningMessage;
            set => SetProperty(ref _warningMessage, value);
        }

        public string InfoMessage
        {
            get => _infoMessage;
            set => SetProperty(ref _infoMessage, value);
        }

        /// <summary>
        /// True while ErrorMessage is shown by the page itself; the sign-in window then leaves it
        /// in place instead of turning it into a toast.
        /// </summary>
        public bool IsInlineValidationError
        {
            get => _isInlineValidationError;
            protected set => SetProperty(ref _isInlineValidationError, value);
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged only when it differs; returns whether it did.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public virtual void Dispose()
        {
        }
    }
}
