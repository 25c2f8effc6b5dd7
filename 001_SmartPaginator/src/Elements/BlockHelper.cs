using SmartPaginator.Elements;
using System.Windows;

namespace SmartPaginator.Elements
{
    public static class BlockHelper
    {
        /// <summary>
        /// Same collapse rule as the list item's margin, but left and right fall back to 0 when NaN
        /// or infinite. elementB must be non-null whenever elementA is.
        /// </summary>
        public static Thickness GetAdjustedMargin(IBlockElement elementA, IBlockElement elementB, Thickness sourceMargin)
        {
            double? top = null;
            if (elementA != null)
            {
                top = elementA.CalculateBottomMargin();
                double topMargin = elementB.CalculateTopMargin();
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
