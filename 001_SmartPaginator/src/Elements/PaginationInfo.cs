using System;

namespace SmartPaginator.Elements
{
    /// <summary>
    /// Represents displayable pagination info on a given page.
    /// </summary>
    public class PaginationInfo
    {
        /// <summary>
        /// Creates a new instance of the PaginationInfo object.
        /// </summary>
        public PaginationInfo()
        {
        }

        /// <summary>
        /// The index of the section group this page belongs to. No pagination text is shown when it is zero.
        /// </summary>
        public int SectionGroupIndex { get; set; }

        /// <summary>
        /// The page number for this page.
        /// </summary>
        public int PageNumber { get; set; }

        /// <summary>
        /// The total number of pages in this block.
        /// </summary>
        public int TotalPages { get; set; }

        /// <summary>
        /// Displays the pagination information in a human-readable manner.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // A zero group index means no page label, so an empty string is returned even when
            // page numbers are set.
            if (SectionGroupIndex == 0)
            {
                return string.Empty;
            }

            // Both numbers are shown as stored; nothing checks that PageNumber is within
            // TotalPages.
            return String.Format("Page {0} of {1}", PageNumber, TotalPages);
        }
    }
}
