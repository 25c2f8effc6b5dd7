/*
 * Records one harvest step: the element taken, the height still free, and whether a column or page
 * break must follow. Zero free height always implies a column break.
 */
using System.Windows;

namespace SmartPaginator
{
    public class HarvestResult
    {
        public HarvestResult(UIElement element, double remainingHeight)
            : this(element, remainingHeight, false, false)
        { }

        public HarvestResult(UIElement element, double remainingHeight, bool addColumnBreak, bool addPageBreak)
        {
            // Overflow such as -5 is clamped to 0, which then forces AddColumnBreak true
            // regardless of the argument.
            if (remainingHeight < 0) remainingHeight = 0;
            HarvestedElement = element;
            RemainingHeight = remainingHeight;
            if (remainingHeight == 0)
            {
                AddColumnBreak = true;
            }
            else
            {
                AddColumnBreak = addColumnBreak;
            }
            AddPageBreak = addPageBreak;
        }

        public double RemainingHeight { get; private set; }
        public UIElement HarvestedElement { get; private set; }
        public bool AddColumnBreak { get; private set; }
        public bool AddPageBreak { get; private set; }

        public static readonly HarvestResult BreakColumn = new HarvestResult(null, 0, true, false);
        /// <summary>
        /// A page break also implies a column break, and neither shared result carries an element.
        /// </summary>
        public static readonly HarvestResult BreakPage = new HarvestResult(null, 0, true, true);
    }
}
