/*
 * Records which elements have been fully placed, shared by every Harvest call across the pages of
 * one run. Finished elements are kept in a list with duplicates ignored. Partial progress is not
 * stored; it is worked out by searching the logical tree below an element for a finished
 * descendant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SmartPaginator
{
    public class HarvestingContext
    {
        public HarvestingContext()
        {
            HarvestedElements = new List<DependencyObject>();
        }

        protected List<DependencyObject> HarvestedElements { get; private set; }

        public void MarkAsFullyHarvested(DependencyObject element)
        {
            if (!HarvestedElements.Contains(element))
                HarvestedElements.Add(element);
        }

        public bool IsFullyHarvested(DependencyObject element)
        {
            return HarvestedElements.Contains(element);
        }

        /// <summary>
        /// Searches the whole logical subtree depth-first. An element that is already finished
        /// counts as finished, not partial.
        /// </summary>
        public bool IsPartiallyHarvested(DependencyObject element)
        {
            if (IsFullyHarvested(element))
                return false;

            foreach (DependencyObject child in LogicalTreeHelper.GetChildren(element))
            {
                if (IsFullyHarvested(child))
                    return true;

                if (IsPartiallyHarvested(child))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// True as soon as any part of the element, or the whole of it, is done.
        /// </summary>
        public bool HasStartedHarvesting(DependencyObject element)
        {
            if (IsFullyHarvested(element))
                return true;

            return IsPartiallyHarvested(element);
        }
    }
}
