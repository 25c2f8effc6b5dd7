/*
 * Represents one table cell as an ItemsControl of block elements, positioned in the owning table's
 * Grid through attached row and column settings. TableElement calls Harvest on each cell once per
 * page. The cell fills a new empty copy with whatever its children yield and records completion in
 * the shared HarvestingContext, so children finished on an earlier page are skipped next time. The
 * height helpers add up or inspect the children so the table can decide whether a row fits and how
 * tall it is.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using SmartPaginator.Extensions;

namespace SmartPaginator.Elements
{
    public class CellElement : ItemsControl, IBlockElement, IBlockContainer
    {
        #region Private Members

        private TableCell _source;

        #endregion

        #region Constructors

        /// <summary>
        /// Sets MinHeight to one line of the cell's text, so even an empty cell takes a line. A
        /// null source throws here because its Background is read.
        /// </summary>
        protected CellElement(TableCell source)
        {
            Source = source;

            Background = source.Background;

            MinHeight = source.GetLineHeight();
        }

        /// <summary>
        /// Row and column spans come from the TableCell. The row and column position is set
        /// afterwards by TableElement.ImportRows.
        /// </summary>
        public CellElement(TableCell source, IElementFactory factory)
            : this(source)
        {
            if (factory == null)
                throw new ArgumentNullException("factory");

            Grid.SetColumnSpan(this, source.ColumnSpan);
            Grid.SetRowSpan(this, source.RowSpan);

            foreach (var block in this.Source.Blocks)
            {
                UIElement element = factory.GetElementForContent(block);
                this.Items.Add(element);
            }
        }

        #endregion

        #region Public Properties

        public TableCell Source
        {
            get { return _source; }
            private set { _source = value; }
        }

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

        /// <summary>
        /// The copy keeps the source, column, column span, background and one-line MinHeight, but
        /// not the row or row span, which TableElement.Harvest sets for the page it builds.
        /// </summary>
        public virtual IBlockElement GetEmptyCopy()
        {
            CellElement copy = new CellElement(Source);
            Grid.SetColumn(copy, Grid.GetColumn(this));
            Grid.SetColumnSpan(copy, Grid.GetColumnSpan(this));
            copy.Background = this.Background;
            return copy;
        }

        public IBlockElement GetPreviousBlock(IBlockElement block)
        {
            int index = Items.IndexOf(block as UIElement);

            if (index < 0)
                throw new ArgumentException("The provided block is not a child of this CellElement.");

            if (index == 0)
                return null;
            else
                return Items[index - 1] as IBlockElement;
        }

        /// <summary>
        /// Unlike the container version, harvestedElement is never null, even when no child fits.
        /// TableElement adds the copy to its grid either way.
        /// </summary>
        public virtual double Harvest(HarvestingContext context, double remainingHeight, IBlockElement previousElement, out IBlockElement harvestedElement)
        {
            harvestedElement = GetEmptyCopy();

            // A cell without blocks is finished on its first visit.
            if (Items.Count == 0)
            {
                context.MarkAsFullyHarvested(this);
            }
            else
            {
                IBlockElement prevChild = null;

                foreach (UIElement element in Items)
                {
                    if (context.IsFullyHarvested(element))
                        continue;

                    IBlockElement currentChild = element as IBlockElement;

                    // Sibling margins collapse through prevChild, as in BlockContainerElement.
                    remainingHeight = currentChild.Harvest(context, remainingHeight, prevChild, out IBlockElement harvestedChild);

                    // When a child yields nothing, the cell stops and stays unfinished, so it is
                    // visited again on the next page.
                    if (harvestedChild == null)
                    {
                        return remainingHeight;
                    }

                    harvestedElement.AddChildElement(harvestedChild as UIElement);

                    prevChild = currentChild;

                    // If this is the last element, then the container is fully harvested here
                    if (Items.IndexOf(element) == Items.Count - 1) 
                    {
                        // The cell is only marked once its last child is fully placed. A last
                        // child split over pages leaves the cell open.
                        if (context.IsFullyHarvested(element))
                            context.MarkAsFullyHarvested(this);
                    }
                }
            }

            return remainingHeight;
        }

        public virtual double CalculateBottomMargin()
        {
            return 0;
        }

        public virtual double CalculateTopMargin()
        {
            return 0;
        }

        /// <summary>
        /// Sums CalculateHeight of every child block, ignoring margins and the cell's own
        /// MinHeight.
        /// </summary>
        public double CalculateHeight()
        {
            // Add up the heights of all children.
            double total = 0;
            foreach (object item in Items)
            {
                IBlockElement child = item as IBlockElement;

                if (child != null)
                {
                    total += child.CalculateHeight();
                }
            }
            return total;
        }

        /// <summary>
        /// Needs at least the first child's minimum, or one line of text for an empty cell.
        /// TableElement.CheckIfRowFits compares this with the height left.
        /// </summary>
        public virtual double CalculateMinHeight()
        {
            if (Items.Count > 0)
            {
                IBlockElement element = Items[0] as IBlockElement;
                if (element != null)
                    return element.CalculateMinHeight();
            }

            return this.Source.GetLineHeight();
        }

        /// <summary>
        /// Passes layout straight to ItemsControl.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            return base.MeasureOverride(constraint);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            return base.ArrangeOverride(arrangeBounds);
        }

        #region Implementation of IBlockElement

        Thickness IBlockElement.Margin
        {
            get { return Margin; }
            set { Margin = value; }
        }


        #endregion
    }
}
