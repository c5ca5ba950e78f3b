/*
 * Carries the culture that has just been applied, together with its flow direction, to
 * language-change subscribers. Both values are set once, in the constructor.
 */
using System;
using System.Globalization;
using System.Windows;

namespace AccountCenterV3.Views.Languages
{
    public sealed class LanguageChangedEventArgs : EventArgs
    {
        public LanguageChangedEventArgs(CultureInfo cultureInfo, FlowDirection flowDirection)
        {
            CultureInfo = cultureInfo;
            FlowDirection = flowDirection;
        }

        public CultureInfo CultureInfo { get; private set; }
        public FlowDirection FlowDirection { get; private set; }
    }
}
