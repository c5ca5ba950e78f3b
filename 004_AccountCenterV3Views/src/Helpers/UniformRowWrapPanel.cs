/*
 * Lays out children in wrapping lines along a main axis: rows when Orientation is Horizontal,
 * columns when it is Vertical. A new line starts when the next child would push the line past the
 * available main length. Every child in a line is stretched to the line's largest cross size.
 * Measure and arrange apply the same break rule to each child's DesiredSize, so the arrange pass
 * depends on the measure pass having run first.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace AccountCenterV3.Views.Helpers
{
    public class UniformRowWrapPanel : Panel
    {
        /// <summary>
        /// The flags AffectsMeasure and AffectsArrange mean that changing Orientation triggers a
        /// full relayout.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register(
                nameof(Orientation),
                typeof(Orientation),
                typeof(UniformRowWrapPanel),
                new FrameworkPropertyMetadata(Orientation.Horizontal,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsArrange));

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return MeasureCore(availableSize, Orientation == Orientation.Horizontal);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            ArrangeCore(finalSize, Orientation == Orientation.Horizontal);
            // The panel always claims the whole final size it is given.
            return finalSize;
        }

        private Size MeasureCore(Size availableSize, bool isHorizontal)
        {
            // An unbounded or NaN length becomes positive infinity, so an unconstrained panel
            // never wraps.
            double mainLimit = GetMainLength(availableSize, isHorizontal);
            // The variables lineMain and lineCross track the current line. The variables
            // mainExtent and crossExtent accumulate the overall size: the longest line, and the
            // sum of all line thicknesses.
            double lineMain = 0;
            double lineCross = 0;
            double mainExtent = 0;
            double crossExtent = 0;

            foreach (UIElement child in InternalChildren)
            {
                if (child == null) continue;

                // Each child is offered the full available size, not the space left on the line,
                // so a child larger than the limit keeps its desired length.
                child.Measure(availableSize);
                Size desired = child.DesiredSize;
                double childMain = isHorizontal ? desired.Width : desired.Height;
                double childCross = isHorizontal ? desired.Height : desired.Width;

                // The lineMain > 0 guard means a line's first child is always placed, even when it
                // alone exceeds the limit. This prevents empty lines. For example, with a limit of
                // 100 and widths 60, 50 and 30: 60 fits, 60+50 breaks, and 50+30 = 80 fits. That
                // gives two lines and a main extent of max(60, 80) = 80.
                if (lineMain > 0 && lineMain + childMain > mainLimit)
                {
                    // The line just finished is closed out before the current child starts the
                    // next line.
                    mainExtent = Math.Max(mainExtent, lineMain);
                    crossExtent += lineCross;
                    lineMain = childMain;
                    lineCross = childCross;
                }
                else
                {
                    lineMain += childMain;
                    lineCross = Math.Max(lineCross, childCross);
                }
            }

            // The last line is never closed inside the loop, so it is added here. With no children
            // the result is (0, 0).
            mainExtent = Math.Max(mainExtent, lineMain);
            crossExtent += lineCross;

            // The main and cross values are swapped back into width and height for the vertical
            // case.
            return isHorizontal
                ? new Size(mainExtent, crossExtent)
                : new Size(crossExtent, mainExtent);
        }

        private void ArrangeCore(Size finalSize, bool isHorizontal)
        {
            // Line breaks are computed from finalSize. If the parent arranges at a different size
            // than it measured, the break points can differ from those of the measure pass.
            double mainLimit = GetMainLength(finalSize, isHorizontal);
            int lineStart = 0;
            double lineMain = 0;
            double lineCross = 0;
            double lineOffset = 0;

            // An index loop is used because ArrangeLine takes the half-open index range
            // [lineStart, i) of the finished line.
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                UIElement child = InternalChildren[i];
                if (child == null) continue;

                Size desired = child.DesiredSize;
                double childMain = isHorizontal ? desired.Width : desired.Height;
                double childCross = isHorizontal ? desired.Height : desired.Width;

                // This condition must match the measure pass exactly, so that lines break at the
                // same children.
                if (lineMain > 0 && lineMain + childMain > mainLimit)
                {
                    // The completed line is positioned before the offset advances by its
                    // thickness.
                    ArrangeLine(lineStart, i, lineOffset, lineCross, isHorizontal);
                    lineOffset += lineCross;
                    lineStart = i;
                    lineMain = childMain;
                    lineCross = childCross;
                }
                else
                {
                    lineMain += childMain;
                    lineCross = Math.Max(lineCross, childCross);
                }
            }

            // The final line runs to Count, an exclusive end index.
            ArrangeLine(lineStart, InternalChildren.Count, lineOffset, lineCross, isHorizontal);
        }

        private void ArrangeLine(int startIndex, int endIndex, double crossOffset, double lineCross, bool isHorizontal)
        {
            double mainOffset = 0;

            for (int i = startIndex; i < endIndex; i++)
            {
                UIElement child = InternalChildren[i];
                if (child == null) continue;

                Size desired = child.DesiredSize;
                Rect rect;

                if (isHorizontal)
                {
                    // A child keeps its own width but takes the line's full height. Shorter items
                    // stretch to the tallest item in the row, and leftover space at the end of the
                    // row stays empty.
                    rect = new Rect(mainOffset, crossOffset, desired.Width, lineCross);
                    mainOffset += desired.Width;
                }
                else
                {
                    rect = new Rect(crossOffset, mainOffset, lineCross, desired.Height);
                    mainOffset += desired.Height;
                }

                child.Arrange(rect);
            }
        }

        private static double GetMainLength(Size size, bool isHorizontal)
        {
            double value = isHorizontal ? size.Width : size.Height;
            // Infinity and NaN both map to positive infinity, so the comparisons in the break rule
            // never wrap.
            return double.IsInfinity(value) || double.IsNaN(value) ? double.PositiveInfinity : value;
        }
    }
}
