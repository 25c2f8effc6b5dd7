/*
 * Line height of a text element: its font family's line spacing times its font size.
 */
using System.Windows.Documents;

namespace SmartPaginator.Extensions
{
    public static class TextElementExtensions
    {
        public static double GetLineHeight(this TextElement element)
        {
            return element.FontFamily.LineSpacing * element.FontSize;
        }
    }
}
