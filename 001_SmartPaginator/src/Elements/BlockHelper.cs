using System.Windows;

namespace SmartPaginator.Elements
{
    public static class BlockHelper
    {
        /// <summary>
        /// Same collapse rule as the list item's margin, but left and right fall back to 0 when NaN
        /// or infinite. element must be non-null whenever previousElement is.
        /// </summary>
        public static Thickness GetAdjustedMargin(IBlockElement previousElement, IBlockElement element, Thickness sourceMargin)
        {
            double? top = null;
            if (previousElement != null)
            {
                top = previousElement.CalculateBottomMargin();
                double topMargin = element.CalculateTopMargin();
                if (topMargin > top) top = topMargin;
            }
            else
            {
                if (!double.IsNaN(sourceMargin.Top))
                    top = sourceMargin.Top;
            }

            double left = 0.0;
            double right = 0.0;

            if (!double.IsNaN(sourceMargin.Left) && !double.IsInfinity(sourceMargin.Left))
                left = sourceMargin.Left;

            if (!double.IsNaN(sourceMargin.Right) && !double.IsInfinity(sourceMargin.Right))
                right = sourceMargin.Right;

            return new Thickness(left, top ?? 0.0, right, 0.0);
        }
    }
}
