using System.Windows;

namespace SmartPaginator.Extensions
{
    /// <summary>
    /// Contains extensions for table elements.
    /// </summary>
    public static class TableExtensions
    {
        /// <summary>
        /// The header row count of a table.
        /// </summary>
        public static readonly DependencyProperty HeaderRowCountProperty = DependencyProperty.RegisterAttached("HeaderRowCount", typeof(int), typeof(TableExtensions), new FrameworkPropertyMetadata(0));

        /// <summary>
        /// Gets the header row count of a particular element.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static int GetHeaderRowCount(this DependencyObject element)
        {
            // Casting is safe because the property is registered as int with a default of 0.
            return (int)element.GetValue(HeaderRowCountProperty);
        }

        /// <summary>
        /// Sets the header row count for a particular element.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        public static void SetHeaderRowCount(this DependencyObject element, int value)
        {
            element.SetValue(HeaderRowCountProperty, value);
        }
    }
}
