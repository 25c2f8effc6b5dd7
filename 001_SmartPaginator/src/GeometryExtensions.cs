/*
 * Shrinks or grows sizes and rectangles by a Thickness, and measures the Thickness between two
 * nested rectangles.
 */
using System.Windows;

namespace SmartPaginator
{
    public static class GeometryExtensions
    {
        public static Size Subtract(this Size size, Thickness thickness)
        {
            // Clamped at 0 because Size rejects negative values, so a margin larger than the size
            // gives an empty size.
            double height = System.Math.Max(0.0, size.Height - thickness.Top - thickness.Bottom);
            double width = System.Math.Max(0.0, size.Width - thickness.Left - thickness.Right);
            return new Size(width, height);
        }

        public static Size Add(this Size size, Thickness thickness)
        {
            double height = System.Math.Max(0.0, size.Height + thickness.Top + thickness.Bottom);
            double width = System.Math.Max(0.0, size.Width + thickness.Left + thickness.Right);
            return new Size(width, height);
        }

        /// <summary>
        /// Grows outward: the origin moves up and left by the left and top sides while the size
        /// grows by all four.
        /// </summary>
        public static Rect Add(this Rect rect, Thickness thickness)
        {
            double left = rect.Left - thickness.Left;
            double top = rect.Top - thickness.Top;
            return new Rect(new Point(left, top), Add(rect.Size, thickness));
        }

        public static Rect Subtract(this Rect rect, Thickness thickness)
        {
            double left = rect.Left + thickness.Left;
            double top = rect.Top + thickness.Top;
            return new Rect(new Point(left, top), Subtract(rect.Size, thickness));
        }

        /// <summary>
        /// For outer (0,0,100,100) and an inner rectangle at (10,5) of size 80x90, the result is
        /// left 10, top 5, right 10, bottom 5. Nothing is clamped, so an inner rectangle that
        /// sticks out gives negative sides.
        /// </summary>
        public static Thickness Subtract(this Rect outerRect, Rect innerRect)
        {
            double left = innerRect.Left - outerRect.Left;
            double right = outerRect.Right - innerRect.Right;
            double top = innerRect.Top - outerRect.Top;
            double bottom = outerRect.Bottom - innerRect.Bottom;
            return new Thickness(left, top, right, bottom);
        }
    }
}
