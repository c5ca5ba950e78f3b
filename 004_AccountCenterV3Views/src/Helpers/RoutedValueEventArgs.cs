/*
 * An immutable EventArgs that carries one value of any type, set in the constructor.
 */
using System;

namespace AccountCenterV3.Views.Helpers
{
    public sealed class RoutedValueEventArgs<T> : EventArgs
    {
        public RoutedValueEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
