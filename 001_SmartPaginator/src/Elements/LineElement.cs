using System.Windows;
using System.Windows.Controls;
using System;

namespace SmartPaginator.Elements
{
    /// <summary>
    /// One laid-out line of text; inline elements are placed left to right by absolute Canvas
    /// offset.
    /// </summary>
    public class LineElement : Canvas
    {
        #region Property Accessors

        private double currentWidth;

        #endregion // Property Accessors

        public LineElement()
        {
            CurrentWidth = 0.0;
            Height = double.NaN;
        }

        #region Public Properties

        public double CurrentWidth
        {
            get { return currentWidth; }
            private set { currentWidth = value; }
        }
       
        #endregion Public Properties

        /// <summary>
        /// NaN or infinite max width means no limit, so the result is infinite.
        /// </summary>
        public double GetRemainingWidth(double maxWidth)
        {
            if (Double.IsNaN(maxWidth) || Double.IsPositiveInfinity(maxWidth)) return Double.PositiveInfinity;
            return maxWidth - CurrentWidth;
        }

        #region IBlockElement Members

        /// <summary>
        /// The element is positioned at the current width before the insertion point advances. The
        /// line height grows to the tallest element.
        /// </summary>
        public void AddInline(InlineElement element)
        {
            Canvas.SetLeft(element, CurrentWidth);
            Children.Add(element);

            AdvanceInsertionPoint(element.Width);

            if (Double.IsNaN(Height) || element.Height > Height)
            {
                Height = element.Height;
            }
        }
        #endregion IBlockElement Members

        #region Protected Methods

        /// <summary>
        /// Zero, negative or NaN widths are ignored, so the insertion point never moves backwards.
        /// </summary>
        public void AdvanceInsertionPoint(double space)
        {
            // Consider space only if it has meaningful value
            if (VisualExtensions.IsGreaterThan(space, 0.0))
            {
                currentWidth += space;
            }
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            return base.ArrangeOverride(arrangeSize);
        }

        /// <summary>
        /// This implementation is not at all correct.
        /// For this type of element, which is used inside a LineContainer, the width is already determined prior to
        /// calling the Arrange method (i.e. the width param would actually be referring to the remaining
        /// space on the line of text).
        /// </summary>
        /// <param name="constraint"></param>
        /// <returns></returns>
        protected override Size MeasureOverride(Size constraint)
        {
            // Reports at least the width already used, even when the constraint is smaller.
            double maxWidth = CurrentWidth;
            if (!double.IsInfinity(constraint.Width) && !double.IsNaN(constraint.Width))
                maxWidth = Math.Max(constraint.Width, CurrentWidth);

            if (Double.IsNaN(Height)) return new Size(maxWidth, 0.0);
            return new Size(maxWidth, Height);
        }

        //group of line elements being copied such as to be placed in another page/container
        //in rare cases a group of line elements can't fit in the current page/container
        //it is therefore then pushed to a new page/container
        public LineElement GetCopy()
        {
            // Children are copied one by one because a UIElement cannot belong to two panels, each
            // at its own Canvas.Left offset.
            LineElement copy = new LineElement();
            copy.Height = this.Height;
            copy.Width = this.Width;
            copy.CurrentWidth = this.CurrentWidth;
            foreach (InlineElement element in this.Children)
            {
                InlineElement elementCopy = element.GetCopy();
                Canvas.SetLeft(elementCopy, Canvas.GetLeft(element));
                copy.Children.Add(elementCopy);
            }
            return copy;
        }
        #endregion Protected Methods
    }

}
