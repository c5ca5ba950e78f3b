/*
 * Holds one toast's look and text for binding. The brushes and icon geometries are plain
 * properties. MessageText and IsFadingOut raise PropertyChanged so views follow them. MessageText
 * is set only by RefreshLanguage or by direct assignment, so setting Message or MessageResourceKey
 * alone changes nothing on screen until RefreshLanguage runs. ToastPalette groups three brushes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace AccountCenterV3.Views.UserControls
{
    public sealed class ToastMessageItem : INotifyPropertyChanged
    {
        private string _messageText;
        private bool _isFadingOut;

        /// <summary>
        /// These auto-properties raise no PropertyChanged, so changes made after a binding has read
        /// them are not pushed to the view.
        /// </summary>
        public string Message { get; set; }

        public string MessageResourceKey { get; set; }

        public Brush BackgroundBrush { get; set; }

        public Brush ForegroundBrush { get; set; }

        public Brush BorderBrush { get; set; }

        public Geometry IconCircleData { get; set; }

        public Brush IconCircleBrush { get; set; }

        public Geometry IconGlyphData { get; set; }

        public Brush IconGlyphBrush { get; set; }

        public Geometry IconGlyphData2 { get; set; }

        public Brush IconGlyphBrush2 { get; set; }

        public Visibility IconGlyphData2Visibility { get; set; }

        public Visibility IconVisibility { get; set; }

        public string MessageText
        {
            get => _messageText;
            set
            {
                // Ordinal comparison suppresses notifications when the text is unchanged,
                // including when both values are null.
                if (!string.Equals(_messageText, value, StringComparison.Ordinal))
                {
                    _messageText = value;
                    OnPropertyChanged(nameof(MessageText));
                }
            }
        }

        public bool IsFadingOut
        {
            get => _isFadingOut;
            set
            {
                if (_isFadingOut != value)
                {
                    _isFadingOut = value;
                    OnPropertyChanged(nameof(IsFadingOut));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void RefreshLanguage()
        {
            if (!string.IsNullOrWhiteSpace(MessageResourceKey))
            {
                var localized = Languages.LanguageManager.GetString(MessageResourceKey);
                // A lookup that returns the key itself counts as not found. For example, key
                // "Toast_Saved" returning "Toast_Saved" falls through to Message.
                if (!string.IsNullOrWhiteSpace(localized) && localized != MessageResourceKey)
                {
                    MessageText = localized;
                    return;
                }
            }

            // Message may be null, in which case MessageText becomes null and raises a
            // notification only if it was not already null.
            MessageText = Message;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    internal sealed class ToastPalette
    {
        public Brush BackgroundBrush { get; set; }
        public Brush ForegroundBrush { get; set; }
        public Brush BorderBrush { get; set; }
    }
}
