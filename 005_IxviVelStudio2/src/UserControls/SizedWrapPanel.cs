/*
 * WrapPanel that, when RequestedItemWidth is set, gives every child the same width before the
 * usual wrap measure.
 */
using System.Windows;
using System.Windows.Controls;

namespace IxviVelStudio2.UserControls
{
    public class SizedWrapPanel: WrapPanel
    {
        /// <summary>
        /// NaN by default, which leaves the children's widths alone.
        /// </summary>
        public static readonly DependencyProperty RequestedItemWidthProperty =
            DependencyProperty.Register("RequestedItemWidth", typeof(double), typeof(SizedWrapPanel), new PropertyMetadata(double.NaN));

        public double RequestedItemWidth
        {
            get => (double)GetValue(RequestedItemWidthProperty);
            set => SetValue(RequestedItemWidthProperty, value);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            if (!double.IsNaN(RequestedItemWidth))
            {
                double itemWidth = RequestedItemWidth;
                double panelWidth = constraint.Width;

                // Caps the width at the available width; an infinite constraint never caps it.
                if (panelWidth < itemWidth)
                {
                    itemWidth = panelWidth;
                }

                foreach (UIElement child in InternalChildren)
                {
                    DependencyObject depObj = child;
                    Thickness margin = (Thickness)depObj.GetValue(MarginProperty);
                    // Example: requested 200, available 150 and margins of 5 and 5 give each child
                    // a Width of 140. Margins wider than the item clamp the width to zero.
                    double itemWidthWithMarginApplied = itemWidth - margin.Left - margin.Right;

                    if (itemWidthWithMarginApplied < 0) {
                        itemWidthWithMarginApplied = 0d;
                    }

                    // Sets a local Width on each child, replacing any width the child set itself.
                    depObj.SetValue(WidthProperty, itemWidthWithMarginApplied);
                }
            }

            return base.MeasureOverride(constraint);
        }
    }
}
