/*
 * Turns the Segments sequence into inline content of PART_TextBlock and rebuilds it each time a
 * new value is assigned to the property. The code does not watch the collection for changes, so
 * editing it in place shows nothing new. Each usable segment becomes a Run, or a Hyperlink around
 * a Run that carries the segment's command. For each style property, a value found through the
 * segment's resource key wins over the segment's own value. If neither is present, the inline
 * keeps whatever it inherits.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using AccountCenterV3.Views.Helpers;

namespace AccountCenterV3.Views.UserControls
{
    public partial class RichTextDisplayControl : UserControl
    {
        /// <summary>
        /// The default is null, so a new control starts with no inlines until a value is assigned
        /// and OnSegmentsChanged runs.
        /// </summary>
        public static readonly DependencyProperty SegmentsProperty =
            DependencyProperty.Register(nameof(Segments), typeof(IEnumerable<RichTextSegment>), typeof(RichTextDisplayControl), new PropertyMetadata(null, OnSegmentsChanged));

        public IEnumerable<RichTextSegment> Segments
        {
            get => (IEnumerable<RichTextSegment>)GetValue(SegmentsProperty);
            set => SetValue(SegmentsProperty, value);
        }

        public RichTextDisplayControl()
        {
            InitializeComponent();
        }

        private static void OnSegmentsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is RichTextDisplayControl control))
            {
                return;
            }

            control.BuildInlines();
        }

        private void BuildInlines()
        {
            // Clearing first makes each rebuild replace the old content instead of appending to
            // it, and leaves the block empty when Segments is null.
            PART_TextBlock.Inlines.Clear();

            if (Segments == null)
            {
                return;
            }

            foreach (var segment in Segments)
            {
                // Null segments and empty text are skipped, but whitespace-only text passes
                // IsNullOrEmpty and still produces an inline.
                if (segment == null || string.IsNullOrEmpty(segment.Text))
                {
                    continue;
                }

                Inline inline;
                if (segment.IsHyperlink)
                {
                    // The Run is wrapped so that styling applied below lands on the Hyperlink and
                    // reaches its text through inheritance.
                    inline = new Hyperlink(new Run(segment.Text))
                    {
                        Command = segment.Command,
                        CommandParameter = segment.CommandParameter
                    };
                }
                else
                {
                    inline = new Run(segment.Text);
                }

                ApplyInlineStyle(inline, segment);
                PART_TextBlock.Inlines.Add(inline);
            }
        }

        private void ApplyInlineStyle(Inline inline, RichTextSegment segment)
        {
            // A key that is missing or names a resource of another type resolves to null, and the
            // segment's literal Foreground is used instead.
            var foreground = ResolveResourceBrush(segment.ForegroundResourceKey) ?? segment.Foreground;
            if (foreground != null)
            {
                inline.Foreground = foreground;
            }

            var fontSize = ResolveResourceDouble(segment.FontSizeResourceKey) ?? segment.FontSize;
            if (fontSize.HasValue)
            {
                inline.FontSize = fontSize.Value;
            }

            var fontWeight = ResolveResourceFontWeight(segment.FontWeightResourceKey) ?? segment.FontWeight;
            if (fontWeight.HasValue)
            {
                inline.FontWeight = fontWeight.Value;
            }

            var fontStyle = ResolveResourceFontStyle(segment.FontStyleResourceKey) ?? segment.FontStyle;
            if (fontStyle.HasValue)
            {
                inline.FontStyle = fontStyle.Value;
            }

            // The local null overrides decorations that the inline's default style would add, so a
            // Hyperlink is not underlined unless the segment asks for it.
            inline.TextDecorations = null;
            var decorations = ResolveResourceTextDecorations(segment.TextDecorationsResourceKey) ?? segment.TextDecorations;
            if (decorations != null)
            {
                inline.TextDecorations = decorations;
            }
        }

        private Brush ResolveResourceBrush(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return null;
            }

            // TryFindResource searches upward from this control and returns null when nothing is
            // found. The `as` cast also gives null for a resource that is not a Brush.
            return TryFindResource(key) as Brush;
        }

        private double? ResolveResourceDouble(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return null;
            }

            // The match needs a boxed double, so a resource stored as the int 14 fails here and
            // FontSize falls back to the segment's value.
            if (TryFindResource(key) is double d)
            {
                return d;
            }

            return null;
        }

        private FontWeight? ResolveResourceFontWeight(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return null;
            }

            if (TryFindResource(key) is FontWeight fw)
            {
                return fw;
            }

            return null;
        }

        private FontStyle? ResolveResourceFontStyle(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return null;
            }

            if (TryFindResource(key) is FontStyle fs)
            {
                return fs;
            }

            return null;
        }

        private TextDecorationCollection ResolveResourceTextDecorations(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return null;
            }

            return TryFindResource(key) as TextDecorationCollection;
        }
    }
}
