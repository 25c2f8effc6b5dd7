/*
 * Attached double property ItemOffset, settable on any DependencyObject with a default of 77, read
 * through the GetItemOffset extension method and written with SetItemOffset.
 */
using System.Windows;

namespace SmartPaginator.Extensions
{
    public static class ListExtensions
    {
        public static readonly DependencyProperty ItemOffsetProperty =
            DependencyProperty.RegisterAttached("ItemOffset", typeof(double), typeof(ListExtensions), new FrameworkPropertyMetadata(77d));

        public static double GetItemOffset(this DependencyObject element)
        {
            return (double)element.GetValue(ItemOffsetProperty);
        }

        public static void SetItemOffset(DependencyObject element, double value)
        {
            element.SetValue(ItemOffsetProperty, value);
        }

    }
}
