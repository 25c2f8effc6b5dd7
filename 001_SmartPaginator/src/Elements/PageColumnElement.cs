using System;
using System.Windows;
using System.Windows.Documents;

using SmartPaginator.Extensions;

namespace SmartPaginator.Elements
{
    /// <summary>
    /// Represents a BlockContainer that hosts a Section and provides methods for managing on a single page.
    /// </summary>
    public class PageColumnElement : BlockContainerElement
    {
        /// <summary>
        /// Creates a new instance of the PageColumnElement used only internally.
        /// </summary>
        protected PageColumnElement()
            : base(null)
        {
        }

        /// <summary>
        /// Creates a new instances of the PageColumnElement which represents the block container that hosts most of the elements.
        /// </summary>
        /// <param name="document"></param>
        /// <param name="columnSize"></param>
        /// <param name="factory">The factory by which to create and track elements.</param>
        public PageColumnElement(FlowDocument document, Size columnSize, IElementFactory factory)
            : base(null, document.Blocks, factory)
        {
            // Keeps the source document so the column stays tied to the content it was built from.
            Document = document;

            // Copies the document's font settings so text flowed into the column inherits them
            // instead of the WPF defaults.
            FontFamily = document.FontFamily;
            FontSize = document.FontSize;
            FontStretch = document.FontStretch;
            FontStyle = document.FontStyle;
            FontWeight = document.FontWeight;

            // Width is fixed to the column, while height is only a minimum, so content can measure
            // taller than the page.
            Width = columnSize.Width;
            MinHeight = columnSize.Height;
        }

        /// <summary>
        /// The flow document associated with this page.
        /// </summary>
        FlowDocument Document { get; set; }

        /// <summary>
        /// The preprocessed section, containing all of the content flowed into the block container.
        /// </summary>
        public SectionElement Section
        {
            get
            {
                // Returns null for an empty column; a first item that is not a SectionElement also
                // gives null.
                if (Items.Count == 0) return null;
                return Items[0] as SectionElement;
            }
        }


        #region renderers

        /// <summary>
        /// Renders the element, setting the arrangement.
        /// </summary>
        /// <param name="renderAsSinglePage">True if the block is being rendered as a single page, false to arrange according to the minimum height.</param>
        public void Render(bool renderAsSinglePage)
        {
            // A single page is measured with unbounded height so all content fits; otherwise the
            // column height bounds it.
            double height = MinHeight;
            if (renderAsSinglePage) height = double.PositiveInfinity;

            var constraint = new Size(Width, height);
            Measure(constraint);
            // Arranges at no less than MinHeight, so a short column still fills the page, e.g.
            // desired 300 with MinHeight 500 arranges at 500.
            constraint.Height = Math.Max(DesiredSize.Height, MinHeight);
            var rect = new Rect(constraint);
            Arrange(rect);
        }


        #endregion renderers

        #region copier
        /// <summary>
        /// Builds an empty column with the same size and fonts but no Document and no content, for
        /// the next part of a split.
        /// </summary>
        public override IBlockElement GetEmptyCopy()
        {
            var copy = new PageColumnElement();

            copy.Width = Width;
            copy.MinHeight = MinHeight;
            copy.FontFamily = FontFamily;
            copy.FontSize = FontSize;
            copy.FontStretch = FontStretch;
            copy.FontStyle = FontStyle;
            copy.FontWeight = FontWeight;

            return copy;
        }
        #endregion copier

        /// <summary>
        /// Checks to see whether an element is a direct child of the PageColumnElement, or if it is hosted within sections.
        /// </summary>
        /// <param name="element">The element to check.</param>
        /// <returns>True if the element is a direct descendant of a PageColumnElement (and not hosted within another section element).</returns>
        public static bool IsDirectChild(FrameworkElement element)
        {
            // A null element, or one whose parent chain reaches neither kind of container, is not
            // a direct child.
            if (element == null) return false;

            var container = element.Parent;
            if (container is PageColumnElement) return true;
            // Walks up through nested sections, so an element inside sections inside a column
            // still counts.
            if (container is SectionElement) return PageColumnElement.IsDirectChild(container as FrameworkElement);
            else return false;
        }
    }
}
