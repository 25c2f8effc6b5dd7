/*
 * Contract for a block that is measured, copied empty and split by height during pagination.
 */
using System.Windows;

namespace SmartPaginator.Elements
{
    public interface IBlockElement
    {
        Thickness Margin { get; set; }

        IBlockElement GetEmptyCopy();

        /// <summary>
        /// The paginator repeats this call on the root with the content height until the out
        /// element is null, and takes each out element as a page.
        /// </summary>
        double Harvest(HarvestingContext context, double remainingHeight, IBlockElement previousElement, out IBlockElement harvestedElement);

        void AddChildElement(UIElement child);

        double CalculateBottomMargin();
        double CalculateTopMargin();
        double CalculateHeight();
        double CalculateMinHeight();
    }
}
