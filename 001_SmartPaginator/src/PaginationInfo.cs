/*
 * Holds the page number and total pages, overall and within a section, as plain properties.
 */
namespace SmartPaginator
{
    public class PaginationInfo
    {
        public PaginationInfo()
        {

        }

        public int TotalPages { get; private set; }

        public int PageNumber { get; private set; }

        public int SectionPageNumber { get; set; }

        public int SectionTotalPages { get; set; }
    }
}
