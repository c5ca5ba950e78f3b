using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace IxdeNia.Helpers
{
    /// <summary>
    /// 可绑定集合：工作线程的添加交给创建它的线程（界面线程）执行
    /// </summary>
    public class ThreadSafeCollection<T> : ObservableCollection<T>
    {
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                Add(item);
            }
        }

        protected override void InsertItem(int index, T item)
        {
            if (_dispatcher.CheckAccess())
            {
                base.InsertItem(index, item);
            }
            else
            {
                _dispatcher.Invoke(new Action(() => base.InsertItem(index, item)));
            }
        }
    }
}
