/*
 * Wraps a flow-document block that holds other blocks as an ItemsControl whose items are child
 * block elements, and splits it across pages. Harvest visits the children in order and asks each
 * one to fill the height that is left. It collects the pieces the children return into an empty
 * copy made by the subclass's GetEmptyCopy. Progress between pages lives in the shared
 * HarvestingContext: children already marked as fully harvested are skipped, so the same container
 * is harvested again on each page until it is marked itself. Vertical gaps between siblings
 * collapse through GetAdjustedMargin, CalculateBottomMargin and CalculateTopMargin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Linq;

namespace SmartPaginator.Elements
{
    public abstract class BlockContainerElement : ItemsControl, IBlockElement, IBlockContainer
    {
        #region Private Members

        private Block _source;

        #endregion

        #region Constructors

        /// <summary>
        /// Used by GetEmptyCopy implementations to create a childless element that keeps the same
        /// source and page-break setting.
        /// </summary>
        protected BlockContainerElement(Block source)
        {
            Source = source;

            // With a null source, BreakPageBefore stays false and GetAdjustedMargin falls back to
            // a top margin of 0.
            if (source != null)
                BreakPageBefore = source.BreakPageBefore;
        }

        /// <summary>
        /// Each item of collection becomes one child through the factory, in order. A null
        /// collection gives an empty container, and the factory is only required when there is
        /// something to convert.
        /// </summary>
        public BlockContainerElement(Block source, IList collection, IElementFactory factory)
            : this(source)
        {
            if (collection != null)
            {
                if (factory == null)
                    throw new ArgumentNullException("factory");

                foreach (object item in collection)
                {
                    UIElement element = factory.GetElementForContent(item);
                    this.Items.Add(element);
                }
            }
        }
        #endregion

        #region Public Properties

        public Block Source
        {
            get { return _source; }
            private set { _source = value; }
        }

        /// <summary>
        /// Cast throws InvalidCastException when enumerated if any item does not implement
        /// IBlockElement.
        /// </summary>
        public IEnumerable<IBlockElement> Blocks
        {
            get
            {
                return Items.Cast<IBlockElement>();
            }
        }

        #endregion

        #region Implementation of IBlockContainer

        public virtual void AddChildElement(UIElement child)
        {
            Items.Add(child);
        }

        #endregion

        public abstract IBlockElement GetEmptyCopy();

        /// <summary>
        /// Finds the block among Items. The first child has no predecessor, so it gets null, and a
        /// block that is not a child causes an ArgumentException.
        /// </summary>
        public IBlockElement GetPreviousBlock(IBlockElement block)
        {
            int index = Items.IndexOf(block as UIElement);

            if (index < 0)
                throw new ArgumentException("The provided block is not a child of this BlockContainer.");

            if (index == 0)
                return null;
            else
                return Items[index - 1] as IBlockElement;
        }

        /// <summary>
        /// Returns the height still free after placing as much of this container as fits, and sets
        /// harvestedElement to the piece for this page, or null when nothing was placed. Example:
        /// with 500 left, a top margin of 20 and two children taking 100 and 300, the result is 80
        /// and the copy holds both pieces.
        /// </summary>
        public virtual double Harvest(HarvestingContext context, double remainingHeight, IBlockElement previousElement, out IBlockElement harvestedElement)
        {
            // A container that must start a page and sits directly on the page gives nothing when
            // another block precedes it, so the caller moves it to the next page with the height
            // untouched.
            if (BreakPageBefore && PageElement.IsDirectChild(this))
            {
                if (previousElement != null)
                {
                    harvestedElement = null;
                    return remainingHeight;
                }
            }

            Thickness margin = GetAdjustedMargin(previousElement);

            // The margin is taken off before any child is asked, so the children only see the
            // space below it.
            remainingHeight -= margin.Top;

            harvestedElement = null;

            // A container with no blocks is finished on its first visit and gives an empty copy,
            // so the blocks after it still follow.
            if (Items.Count == 0 && !context.IsFullyHarvested(this))
            {
                harvestedElement = GetEmptyCopy();
                harvestedElement.Margin = margin;
                context.MarkAsFullyHarvested(this);
            }

            IBlockElement previousChild = null;

            // Children finished on earlier pages are skipped, so harvesting resumes at the first
            // unfinished child.
            foreach (UIElement element in Items)
            {
                if (context.IsFullyHarvested(element))
                    continue;

                IBlockElement child = element as IBlockElement;

                // Each child gets the sibling placed before it on this page, so their margins
                // collapse. The first child harvested on a page gets null and uses its own top
                // margin.
                remainingHeight = child.Harvest(context, remainingHeight, previousChild, out IBlockElement harvestedChild);

                // A child that produced nothing ends this page here. Pieces already collected stay
                // in harvestedElement and the container stays unfinished.
                if (harvestedChild == null)
                {
                    return remainingHeight;
                }

                if (harvestedElement == null)
                {
                    // The copy is only created once a child yields content, so a container whose
                    // blocks do not fit returns null.
                    harvestedElement = GetEmptyCopy();
                    harvestedElement.Margin = margin;
                }

                harvestedElement.AddChildElement(harvestedChild as UIElement);

                previousChild = child;

                // A child that continues on the next page ends this one, so no later block is
                // placed ahead of its rest.
                if (!context.IsFullyHarvested(element))
                    return remainingHeight;

                // The child is fully harvested here, so after the last one the container is too.
                if (Items.IndexOf(element) == Items.Count - 1)
                    context.MarkAsFullyHarvested(this);
            }

            return remainingHeight;
        }

        /// <summary>
        /// Collapses the gap above this block to the larger of the previous block's bottom margin
        /// and CalculateTopMargin. At the top of a page the source block's top margin is used, or 0
        /// if it is NaN. Example: a previous bottom of 10 and an own top of 15 give 15. Left and
        /// right come from Margin, and bottom is always 0.
        /// </summary>
        protected virtual Thickness GetAdjustedMargin(IBlockElement previousElement)
        {
            // Calculate the margin we take by / not take into account the previous block
            double y = 0;

            if (previousElement != null)
            {
                y = previousElement.CalculateBottomMargin();
                double top = CalculateTopMargin();
                if (top > y)
                    y = top;
            }
            else
            {
                if (Source != null && !double.IsNaN(Source.Margin.Top))
                    y = Source.Margin.Top;
            }

            return new Thickness(Margin.Left, y, Margin.Right, 0);
        }

        /// <summary>
        /// Returns 0 here, so when a following block collapses margins only its own top margin
        /// counts unless a subclass overrides this.
        /// </summary>
        public virtual double CalculateBottomMargin()
        {
            return 0;
        }

        public virtual double CalculateTopMargin()
        {
            return 0;
        }

        /// <summary>
        /// An explicit Height wins. Otherwise, since WPF leaves an unset Height as NaN, the
        /// children's heights are summed.
        /// </summary>
        public double CalculateHeight()
        {
            if (!double.IsNaN(Height))
                return Height;
            else
                return CalculateContentHeight();
        }

        /// <summary>
        /// Sums each FrameworkElement child's top margin and ActualHeight, so the result reflects
        /// the last layout pass and is 0 before layout. Bottom margins are not included.
        /// </summary>
        public double CalculateContentHeight()
        {
            // Add up the heights of all children.
            double total = 0;
            foreach (object item in Items)
            {
                FrameworkElement child = item as FrameworkElement;

                if (child != null)
                {
                    total += (child.Margin.Top + child.ActualHeight);
                }
            }
            return total;
        }

        /// <summary>
        /// The minimum is what the first child needs to start on a page. An empty container, or a
        /// first item that is not an IBlockElement, gives 0.
        /// </summary>
        public virtual double CalculateMinHeight()
        {
            if (Items.Count > 0)
            {
                IBlockElement element = Items[0] as IBlockElement;
                if (element != null)
                    return element.CalculateMinHeight();
            }

            return 0;
        }

        #region Implementation of IBlockElement

        /// <summary>
        /// Gets or sets the margin around the Block. 
        /// </summary>
        Thickness IBlockElement.Margin
        {
            // Maps the interface property onto the FrameworkElement Margin, so Harvest can set the
            // collapsed margin on copies.
            get { return Margin; }
            set { Margin = value; }
        }

        #endregion

        /// <summary>
        /// Only consulted in Harvest, and only together with PageElement.IsDirectChild.
        /// </summary>
        public bool BreakPageBefore { get; set; }
    }
}
