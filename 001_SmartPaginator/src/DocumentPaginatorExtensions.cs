/*
 * Wraps any DocumentPaginator's pages in an in-memory XPS document with a single call.
 */
using System.Windows.Documents;

namespace SmartPaginator
{
    public static class DocumentPaginatorExtensions
    {
        public static XpsDocumentWrapper Paginate(this DocumentPaginator paginator)
        {
            return new XpsDocumentWrapper(paginator);
        }
    }
}
