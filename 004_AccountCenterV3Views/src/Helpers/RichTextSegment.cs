/*
 * Describes one run of rich text. A run has its text, an optional hyperlink command with a
 * parameter, and style settings. Each style setting can be given either as a direct value or as a
 * resource key. The class only stores these values and resolves nothing itself.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace AccountCenterV3.Views.Helpers
{
    public class RichTextSegment
    {
        public string Text { get; set; }
        /// <summary>
        /// When this is set, Command and CommandParameter supply the action for the segment.
        /// </summary>
        public bool IsHyperlink { get; set; }
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }

        /// <summary>
        /// Foreground color of the segment.
        /// </summary>
        public Brush Foreground { get; set; }

        public string ForegroundResourceKey { get; set; }
        /// <summary>
        /// The type is nullable so that an unset size can be told apart from an explicit value.
        /// </summary>
        public double? FontSize { get; set; }
        public string FontSizeResourceKey { get; set; }
        public FontWeight? FontWeight { get; set; }
        public string FontWeightResourceKey { get; set; }
        public FontStyle? FontStyle { get; set; }
        public string FontStyleResourceKey { get; set; }
        public TextDecorationCollection TextDecorations { get; set; }
        public string TextDecorationsResourceKey { get; set; }
    }
}
