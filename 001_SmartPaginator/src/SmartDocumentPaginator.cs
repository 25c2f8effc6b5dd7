using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Documents;
using System.Reflection;

using SmartPaginator.Elements;
using SmartPaginator.Extensions;

namespace SmartPaginator
{
    /// <summary>
    /// Paginates a <see cref="FlowDocument"/> into a collection of pages.
    /// </summary>
    public class SmartDocumentPaginator : DocumentPaginator, IElementFactory
    {
        /// <summary>
        /// Pixels per centimetre at 96 DPI (96 / 2.54), so 21.0 * DPC gives about 793.7 px for the
        /// A4 width.
        /// </summary>
        private const double DPC = 37.79527559055118;

        /// <summary>
        /// Kept protected so only this class or subclasses can write the read-only attached
        /// ContainerSize value.
        /// </summary>
        protected static readonly DependencyPropertyKey ContainerSizePropertyKey;
        /// <summary>
        /// An attached property for storing the container size at any point in a FlowDocument.
        /// </summary>
        public static readonly DependencyProperty ContainerSizeProperty;

        private Thickness _Margin;
        /// <summary>
        /// Gets or sets the margin offset within the page.
        /// </summary>
        public Thickness Margin
        {
            get { return _Margin; }
            set
            {
                // Any margin change invalidates every page: the content box is recomputed and a
                // change from page 0 is raised, which also clears IsPageCountValid so the next
                // GetPage repaginates.
                _Margin = value;
                RecalculateContentSize();
                OnPagesChanged(new PagesChangedEventArgs(0, PageCount));
            }
        }

        private Size _PageSize;
        /// <summary>
        /// Gets or sets the size of the page that this paginator generates.
        /// </summary>
        public override Size PageSize
        {
            get { return _PageSize; }
            set
            {
                // Same invalidation as Margin; the content box depends on both values.
                _PageSize = value;
                RecalculateContentSize();
                OnPagesChanged(new PagesChangedEventArgs(0, PageCount));
            }
        }

        protected FlowDocument Document { get; private set; }
        protected DocumentPaginator InnerPaginator { get; private set; }

        private Rect _BleedBox;
        /// <summary>
        /// Gets or sets the bleed box of the page; the total area of the page that the rendering can cover.
        /// </summary>
        public Rect BleedBox
        {
            get { return _BleedBox; }
            private set { _BleedBox = value; }
        }

        private Rect _ContentBox;
        /// <summary>
        /// Gets or sets the content box of the page; the content area within the bleed area.
        /// </summary>
        public Rect ContentBox
        {
            get { return _ContentBox; }
            private set { _ContentBox = value; }
        }

        /// <summary>
        /// Gets or sets a collection of pages that this paginator has generated. This is a transient collection that is only valid while IsPageCountValid returns true.
        /// Do not modify this while IsPageCountValid returns true or you will damage this paginator.
        /// </summary>
        protected List<DocumentPage> Pages { get; private set; }

        #region Constructors

        static SmartDocumentPaginator()
        {
            // The default of NaN by NaN means "not set here", which GetContainerSize treats as a
            // cue to inherit from the parent.
            ContainerSizePropertyKey = DependencyProperty.RegisterAttachedReadOnly("ContainerSize", typeof(Size), typeof(SmartDocumentPaginator),
                new FrameworkPropertyMetadata(new Size(double.NaN, double.NaN)));
            ContainerSizeProperty = ContainerSizePropertyKey.DependencyProperty;
        }

        public SmartDocumentPaginator(FlowDocument document)
        {
            Pages = new List<DocumentPage>();
            Document = document;

            // The document's own paginator is captured here so the default margin can be taken
            // from the document below.
            InnerPaginator = ((IDocumentPaginatorSource)document).DocumentPaginator;
            // Assigning PageSize runs RecalculateContentSize while Margin is still a zero
            // Thickness; setting Margin afterwards recalculates again.
            PageSize = new Size(21.0 * DPC, 29.7 * DPC); //A4 at 96DPI.

            // The page margin the document would use itself is read through a non-public
            // FlowDocument method by reflection.
            MethodInfo m = typeof(FlowDocument).GetMethod("ComputePageMargin", BindingFlags.NonPublic | BindingFlags.Instance);
            Margin = (Thickness)m.Invoke(document, null);
        }

        /// <summary>
        /// Runs the single-argument constructor first, so the A4 size and document margin are
        /// computed and then overwritten.
        /// </summary>
        public SmartDocumentPaginator(FlowDocument document, Size pageSize, Thickness margin) : this(document)
        {
            PageSize = pageSize;
            Margin = margin;
        }

        #endregion

        protected void RecalculateContentSize()
        {
            BleedBox = new Rect(PageSize);
            // The content box is the page rectangle shrunk by the margin; for example a 100 by 200
            // page with a margin of 10 on every side gives an 80 by 180 box.
            ContentBox = new Rect(PageSize).Subtract(Margin);
        }

        public override IDocumentPaginatorSource Source { get { return Document; } }

        #region Pagination

        private bool _IsPageCountValid = false;
        /// <summary>
        /// Gets a value indicating that the PageCount property given represents a total page count for the source document.
        /// </summary>
        public override bool IsPageCountValid { get { return _IsPageCountValid; } }

        /// <summary>
        /// Gets a value representing the number of pages that the source document has been formatted into.
        /// </summary>
        public override int PageCount { get { return Pages.Count; } }

        protected override void OnPagesChanged(PagesChangedEventArgs e)
        {
            // Any page change marks the count stale so GetPage repaginates on its next call.
            _IsPageCountValid = false;
            base.OnPagesChanged(e);
        }

        /// <summary>
        /// Gets the <see cref="DocumentPage"/> for the specified PageNumber.
        /// </summary>
        /// <param name="pageNumber">The zero-based page number of the document page that is needed.</param>
        /// <returns>Returns a <see cref="DocumentPage" /> for a formatted page, or null if pageNumber is greater than or equal to the value of the <see cref="PageCount" /> property.</returns>
        public override DocumentPage GetPage(int pageNumber)
        {
            // Pagination is lazy: the first GetPage after any change rebuilds every page at once.
            if (!IsPageCountValid) Paginate();

            // Negative page numbers are not checked here and reach the list indexer.
            if (pageNumber >= PageCount) return null;
            else return Pages[pageNumber];
        }

        #endregion

        /// <summary>
        /// Maps each supported flow block type to its measuring element; any other type throws
        /// NotSupportedException.
        /// </summary>
        public virtual UIElement GetElementForContent(object content)
        {
            if (content is Section)
            {
                return new SectionElement(content as Section, this);
            }
            else if (content is Paragraph)
            {
                return new ParagraphElement(content as Paragraph);
            }
            else if (content is List)
            {
                return new ListElement(content as List, this);
            }
            else if (content is ListItem)
            {
                return new ListItemElement(content as ListItem, this);
            }
            else if (content is Table)
            {
                return new TableElement(content as Table, this);
            }

            throw new NotSupportedException(string.Format("SmartDocumentPaginator does not support '{0}'.", content.GetType()));
        }

        private void Paginate()
        {
            // Old pages are dropped first, so PageCount reads 0 until this pass finishes.
            Pages.Clear();
            
            // The document root holds the content box size so nested elements without their own
            // size inherit it through GetContainerSize.
            SetContainerSize(Document, ContentBox.Size);
            PageElement root = Render(Document);
            HarvestingContext context = new HarvestingContext();

            List<PageElement> harvestedElements = new List<PageElement>();

            IBlockElement harvestedElement;
            // Each Harvest call returns the next page's worth of content from the root; the loop
            // ends once no element is returned.
            root.Harvest(context, ContentBox.Height, null, out harvestedElement);
            while (harvestedElement != null)
            {
                harvestedElements.Add(harvestedElement as PageElement);
                root.Harvest(context, ContentBox.Height, null, out harvestedElement);
            }

            // Pages are arranged at their fixed page height only after every harvest has run.
            foreach (PageElement newPage in harvestedElements)
            {
                newPage.Render(false);
                Pages.Add(new DocumentPage(newPage, PageSize, BleedBox, ContentBox));
            }

            _IsPageCountValid = true;
        }

        private PageElement Render(FlowDocument document)
        {
            // The whole document is measured as one unbounded-height page so harvesting can split
            // it afterwards.
            PageElement root = new PageElement(document, PageSize, Margin, this);
            root.Render(true);
            
            return root;
        }

        #region Dependency Properties

        /// <summary>
        /// Resolves a size per dimension: a dimension still NaN is taken from the nearest logical
        /// parent that has it, and stays NaN if no ancestor sets it.
        /// </summary>
        public static Size GetContainerSize(DependencyObject element)
        {
            Size currentValue = (Size)element.GetValue(ContainerSizeProperty);
            double height = currentValue.Height, width = currentValue.Width;
            if (!double.IsNaN(height) && !double.IsNaN(width)) return currentValue;

            FrameworkContentElement contentElement = element as FrameworkContentElement;
            if (contentElement != null && contentElement.Parent != null)
            {
                Size parentSize = GetContainerSize(contentElement.Parent);

                if (double.IsNaN(height)) height = parentSize.Height;
                if (double.IsNaN(width)) width = parentSize.Width;
            }

            return new Size(width, height);
        }
        protected static void SetContainerSize(DependencyObject element, Size value)
        {
            element.SetValue(ContainerSizePropertyKey, value);
        }

        #endregion
    }
}
