using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using SmartPaginator.Extensions;

namespace SmartPaginator.Elements
{
    /// <summary>
    /// Represents a BlockContainer wrapper around a WPF Figure element, which sets up a lot of the properties we need to flow content.
    /// </summary>
    public class FigureElement : BlockContainerElement
    {
        /// <summary>
        /// Creates a new instance of the FigureElement.
        /// </summary>
        /// <param name="source">The source figure element.</param>
        protected FigureElement(Figure source)
            : base(source)
        {
            // Both constructors set the same background, margin and padding; the protected one
            // adds no child blocks.
            Background = source.Background;
            Margin = CalculateMargin();
            Padding = CalculatePadding();
        }

        /// <summary>
        /// Creates a new instance of the FigureElement.
        /// </summary>
        /// <param name="source">The source figure element.</param>
        /// <param name="factory">The factory by which to create and track elements.</param>
        public FigureElement(Figure source, IElementFactory factory)
            : base(source, source.Blocks, factory)
        {
            Background = source.Background;
            Margin = CalculateMargin();
            Padding = CalculatePadding();
        }

        /// <summary>
        /// The original figure used to create this element.
        /// </summary>
        public Figure Figure { get { return this.Source as Figure; } }

        #region copier
        public override IBlockElement GetEmptyCopy()
        {
            // Uses the protected constructor, so the copy has the same Figure and spacing but no
            // child content.
            var copy = new FigureElement(Figure);
            copy.Height = Height;
            copy.Width = Width;
            copy.Margin = Margin;
            copy.Padding = Padding;

            return copy;
        }

        /// <summary>
        /// Returns complete unused copy of this element. Used for displaying dragged elements.
        /// </summary>
        /// <returns></returns>
        public FigureElement GetCopy()
        {
            // Harvests with unbounded height so every block fits and the result is a complete
            // copy.
            var context = new HarvestingContext();
            var result = Harvest(context, double.PositiveInfinity, null);
            var element = result.HarvestedElement as FigureElement;
            // Carries over the canvas position so the copy is drawn where the original sits.
            Canvas.SetLeft(element, Canvas.GetLeft(this));
            Canvas.SetTop(element, Canvas.GetTop(this));
            element.Margin = Margin;
            return element;
        }
        #endregion copier

        #region property handler

        /// <summary>
        /// Converts the Figure's margin to a WPF Thickness.
        /// </summary>
        /// <returns></returns>
        private Thickness CalculateMargin()
        {
            Thickness newThickness = new Thickness();
            if (Figure != null)
            {
                // Each side is converted on its own, so only the non-finite sides are replaced.
                newThickness.Left = CalculateMargin(Figure.Margin.Left);
                newThickness.Top = CalculateMargin(Figure.Margin.Top);
                newThickness.Right = CalculateMargin(Figure.Margin.Right);
                newThickness.Bottom = CalculateMargin(Figure.Margin.Bottom);
            }
            return newThickness;
        }

        /// <summary>
        /// Converts NaN and Infinity to line heights and returns the value.
        /// </summary>
        /// <param name="sourceValue">The source value to convert.</param>
        /// <returns></returns>
        private double CalculateMargin(double sourceValue)
        {
            // A NaN or infinite margin cannot be used for layout, so half a line height is used
            // instead, e.g. a 20-unit line height gives 10.
            if (Double.IsNaN(sourceValue) || Double.IsInfinity(sourceValue))
            {
                return Figure.GetLineHeight() * 0.5;
            }
            else
            {
                return sourceValue;
            }
        }

        /// <summary>
        /// Converts the Figure's margin to a WPF Thickness used as padding.
        /// </summary>
        /// <returns></returns>
        private Thickness CalculatePadding()
        {
            // Padding is taken from the Figure's margin rather than a padding property, so it
            // matches the margin on each side.
            Thickness newThickness = new Thickness();
            if (Figure != null)
            {
                newThickness.Left = CalculatePadding(Figure.Margin.Left);
                newThickness.Top = CalculatePadding(Figure.Margin.Top);
                newThickness.Right = CalculatePadding(Figure.Margin.Right);
                newThickness.Bottom = CalculatePadding(Figure.Margin.Bottom);
            }
            return newThickness;
        }

        /// <summary>
        /// Converts NaN and Infinity to line heights and returns the value.
        /// </summary>
        /// <param name="sourceValue">The source value to convert.</param>
        /// <returns></returns>
        private double CalculatePadding(double sourceValue)
        {
            // Uses the same half-line-height fallback as the margin, so both stay equal for
            // non-finite values.
            if (Double.IsNaN(sourceValue) || Double.IsInfinity(sourceValue))
            {
                return Figure.GetLineHeight() * 0.5;
            }
            else
            {
                return sourceValue;
            }
        }
        #endregion property handler

        /// <summary>
        /// The actual bounds of this element. This may include negative offsets.
        /// </summary>
        /// <returns></returns>
        public Rect GetBounds()
        {
            // The canvas offsets can be negative, so the rectangle may start left of or above the
            // canvas origin.
            Point position = new Point(Canvas.GetLeft(this), Canvas.GetTop(this));
            // The size includes the margins, e.g. width 200 with 10 on each side gives 220.
            Size size = new Size(
                Width + Margin.Left + Margin.Right,
                Height + Margin.Top + Margin.Bottom);
            return new Rect(position, size);
        }
    }
}
