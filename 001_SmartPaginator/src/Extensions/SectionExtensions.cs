using System.Windows;

namespace SmartPaginator.Extensions
{
    /// <summary>
    /// Attached properties that give a Section the templates for its page header and footer.
    /// </summary>
    public static class SectionExtensions
    {
        /// <summary>
        /// Gets the DataTemplate of the header.
        /// </summary>
        public static DataTemplate GetHeaderTemplate(this DependencyObject element)
        {
            return (DataTemplate)element.GetValue(HeaderTemplateProperty);
        }

        /// <summary>
        /// Sets the DataTemplate of the header.
        /// </summary>
        public static void SetHeaderTemplate(DependencyObject element, DataTemplate value)
        {
            element.SetValue(HeaderTemplateProperty, value);
        }

        /// <summary>
        /// Identifies the HeaderTemplate property.
        /// </summary>
        public static readonly DependencyProperty HeaderTemplateProperty =
            DependencyProperty.RegisterAttached("HeaderTemplate", typeof(DataTemplate), typeof(SectionExtensions), new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Gets the DataTemplate of the footer.
        /// </summary>
        public static DataTemplate GetFooterTemplate(this DependencyObject element)
        {
            return (DataTemplate)element.GetValue(FooterTemplateProperty);
        }

        /// <summary>
        /// Sets the DataTemplate of the footer.
        /// </summary>
        public static void SetFooterTemplate(DependencyObject element, DataTemplate value)
        {
            element.SetValue(FooterTemplateProperty, value);
        }

        /// <summary>
        /// Identifies the FooterTemplate property.
        /// </summary>
        public static readonly DependencyProperty FooterTemplateProperty =
            DependencyProperty.RegisterAttached("FooterTemplate", typeof(DataTemplate), typeof(SectionExtensions), new FrameworkPropertyMetadata((PropertyChangedCallback)null));
    }
}
