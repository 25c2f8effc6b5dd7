/*
 * Lays out a FlowDocument's top-level blocks as one page-sized block container with a header band,
 * a content area and a footer band, all drawn by a shared XAML control template. The constructor
 * splits the page margin into header and footer heights plus side margins, computes the content
 * box and copies the document's font settings. The paginator renders one root at unbounded height,
 * harvests it into pages, then renders each harvested page at page height. Header and footer
 * templates come from the first item's source when that item is a section.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Resources;

using SmartPaginator.Extensions;

namespace SmartPaginator.Elements
{
    public class PageElement : BlockContainerElement
    {
        /// <summary>
        /// Filled on the first read of DefaultTemplate and then shared by every page in the
        /// process.
        /// </summary>
        static private ControlTemplate _DefaultTemplate;

        private FlowDocument _Document;
        private FlowDocument Document
        {
            get { return _Document; }
            set { _Document = value; }
        }

        /// <summary>
        /// The first item when it is a SectionElement; null when there are no items or when the
        /// first item is another element type.
        /// </summary>
        public SectionElement Section
        {
            get
            {
                if (Items.Count == 0) return null;
                else return Items[0] as SectionElement;
            }
        }

        /// <summary>
        /// Null unless the first item is a section with a source; FooterTemplate follows the same
        /// rule.
        /// </summary>
        public DataTemplate HeaderTemplate
        {
            get
            { 
                if (Section == null || Section.Source == null) return null;
                else return Section.Source.GetHeaderTemplate();
            }
        }
        public DataTemplate FooterTemplate
        {
            get
            { 
                if (Section == null || Section.Source == null) return null;
                else return Section.Source.GetFooterTemplate();
            }
        }

        private double _HeaderHeight;
        public double HeaderHeight
        {
            get { return _HeaderHeight; }
            private set { _HeaderHeight = value; }
        }

        private double _FooterHeight;
        public double FooterHeight
        {
            get { return _FooterHeight; }
            private set { _FooterHeight = value; }
        }

        private Thickness _HeaderMargin;
        public Thickness HeaderMargin
        {
            get { return _HeaderMargin; }
            private set { _HeaderMargin = value; }
        }

        private Thickness _FooterMargin;
        public Thickness FooterMargin
        {
            get { return _FooterMargin; }
            private set { _FooterMargin = value; }
        }

        private Thickness _ContentMargin;
        public Thickness ContentMargin
        {
            get { return _ContentMargin; }
            private set { _ContentMargin = value; }
        }

        private Rect _ContentBox;
        public Rect ContentBox
        {
            get { return _ContentBox; }
            private set { _ContentBox = value; }
        }

        private bool _ShowHeader;
        /// <summary>
        /// False on pages built by the public constructor; GetEmptyCopy turns both flags on.
        /// </summary>
        public bool ShowHeader
        {
            get { return _ShowHeader; }
            set { _ShowHeader = value; }
        }

        private bool _ShowFooter;
        public bool ShowFooter
        {
            get { return _ShowFooter; }
            set { _ShowFooter = value; }
        }

        /// <summary>
        /// Protected parameterless constructor for use with GetEmptyCopy.
        /// </summary>
        protected PageElement()
            : base(null)
        {
        }

        /// <summary>
        /// Hands the document's top-level blocks and the factory to the base container.
        /// </summary>
        public PageElement(FlowDocument document, Size pageSize, Thickness pageMargin, IElementFactory factory)
            : base(null, document.Blocks, factory)
        {
            Document = document;

            Initialise(pageSize, pageMargin);

            FontFamily = document.FontFamily;
            FontSize = document.FontSize;
            FontStretch = document.FontStretch;
            FontStyle = document.FontStyle;
            FontWeight = document.FontWeight;
        }

        /// <summary>
        /// For an 800 by 1000 page with margins of 50 left and right, 60 top and 40 bottom, this
        /// gives a header height of 60 and a footer height of 40. Header, footer and content each
        /// get side margins of 50, and the content box is 700 by 900 at the origin.
        /// </summary>
        private void Initialise(Size pageSize, Thickness pageMargin)
        {
            Width = pageSize.Width;
            // MinHeight is used rather than Height, so a render at unbounded height can grow past
            // one page.
            MinHeight = pageSize.Height;

            HeaderHeight = pageMargin.Top;
            HeaderMargin = new Thickness(pageMargin.Left, 0, pageMargin.Right, 0);

            FooterHeight = pageMargin.Bottom;
            FooterMargin = new Thickness(pageMargin.Left, 0, pageMargin.Right, 0);

            ContentMargin = new Thickness(pageMargin.Left, 0, pageMargin.Right, 0);

            // If the margins exceed the page size, this width or height is negative and the Size
            // constructor throws.
            ContentBox = new Rect(new Size(pageSize.Width - pageMargin.Left - pageMargin.Right, pageSize.Height - pageMargin.Top - pageMargin.Bottom));

            Template = DefaultTemplate;
        }

        /// <summary>
        /// Calculates and assigns the final positioning and size of each element in this response.
        /// </summary>
        /// <param name="renderAsSinglePage">Indicates that the element should be arranged without regard for its MinHeight, because it represents an entire section that will later be split apart.</param>
        public void Render(bool renderAsSinglePage)
        {
            double height = MinHeight;
            if (renderAsSinglePage) height = double.PositiveInfinity;

            Size size = new Size(Width, height);
            Measure(size);

            // Arranges at the larger of the desired and minimum heights. With MinHeight 1000, a
            // desired height of 3000 stays 3000, while a desired height of 400 is stretched to
            // 1000, so a short page still fills the page.
            size.Height = Math.Max(DesiredSize.Height, MinHeight);
            Rect rect = new Rect(size);
            Arrange(rect);
        }

        /// <summary>
        /// Copies geometry, fonts and template onto a page built with the protected constructor;
        /// the copy's Document stays unset.
        /// </summary>
        public override IBlockElement GetEmptyCopy()
        {
            PageElement copy = new PageElement();
            copy.Width = Width;
            copy.MinHeight = MinHeight;

            copy.HeaderHeight = HeaderHeight;
            copy.HeaderMargin = HeaderMargin;
            copy.FooterHeight = FooterHeight;
            copy.FooterMargin = FooterMargin;
            copy.ContentMargin = ContentMargin;
            copy.ContentBox = ContentBox;
            // Set to true whatever the source page's flags were.
            copy.ShowHeader = true;
            copy.ShowFooter = true;

            copy.FontFamily = FontFamily;
            copy.FontSize = FontSize;
            copy.FontStretch = FontStretch;
            copy.FontStyle = FontStyle;
            copy.FontWeight = FontWeight;

            copy.Template = Template;

            return copy;
        }


        /// <summary>
        /// True only when the logical parent is a PageElement, or a SectionElement that is itself a
        /// direct child.
        /// </summary>
        static public bool IsDirectChild(FrameworkElement element)
        {
            // Climbs through nested sections: a paragraph in a section inside another section in a
            // page gives true, while a null parent or any other parent type gives false.
            DependencyObject parent = element.Parent;

            if (parent is PageElement) return true;
            if (parent is SectionElement) return IsDirectChild((FrameworkElement)parent);

            return false;
        }

        static public ControlTemplate DefaultTemplate
        {
            get
            {
                if (_DefaultTemplate == null)
                {
                    // Loaded from the XAML resource embedded in the SmartPaginator assembly.
                    Uri uri = new Uri("SmartPaginator;component/Resources/PageElementTemplate.xaml", UriKind.Relative);
                    StreamResourceInfo info = Application.GetResourceStream(uri);
                    XamlReader reader = new XamlReader();
                    _DefaultTemplate = (ControlTemplate)reader.LoadAsync(info.Stream);
                }

                return _DefaultTemplate;
            }
        }
    }
}
