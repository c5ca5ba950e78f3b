/*
 * Minimal change-notification base. Subclasses raise PropertyChanged by name, with no equality
 * check and no caller-name default.
 */
using System.ComponentModel;

namespace IxdeNia.Helpers.Context
{
    /// <summary>
    /// 绑定基类
    /// </summary>
    public class ContextBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
