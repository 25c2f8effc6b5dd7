/*
 * Represents one list item as an items control whose children are block elements that a factory
 * builds from the item's blocks, plus a marker computed from the parent list's style and the
 * item's position. During pagination, Harvest takes as many child blocks as fit into the remaining
 * height and collects the pieces into an empty copy that carries the same marker data. The
 * harvesting context records which children and which items are finished, so the next page resumes
 * where this one stopped. Marker data is set by SetupMarker during construction, and all instances
 * share one template loaded from a XAML resource.
 */
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using SmartPaginator.Extensions;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Resources;
using System.Text;
using System.Windows.Xps.Packaging;
using System.Windows.Xps;
using System.Linq;
using System.Collections.Generic;
using System;

namespace SmartPaginator.Elements
{
    public class ListItemElement : ItemsControl, IBlockElement, IBlockContainer
    {
        /// <summary>
        /// Alphabet for lettered markers; its length, 26, is the base that GetMarkerText counts in.
        /// </summary>
        private const string LATIN_SYMBOLS  = "abcdefghijklmnopqrstuvwxyz";
        /// <summary>
        /// Shared font for the bullet-style markers, assigned to MarkerFont by SetupMarker.
        /// </summary>
        protected static readonly FontFamily WINGDINGS = new FontFamily("Wingdings");

        #region Property Accessors

        /// <summary>
        /// Cache shared by all instances, filled the first time DefaultTemplate is read.
        /// </summary>
        private static ControlTemplate _DefaultTemplate;
        private ListItem source;
        private double itemOffset;
        private double markerOffset;
        private string markerText;
        private FontFamily markerFont;
        private double markerSize;
        /// <summary>
        /// Starts false and is set true by SetupMarker only when the list has a marker style;
        /// Harvest sets it false again on continuation copies.
        /// </summary>
        private bool showMarker;

        #endregion // Property Accessors

        /// <summary>
        /// Builds an item with no children: it sets the template and computes the marker from
        /// source. GetEmptyCopy uses this constructor, so every split piece gets the same marker as
        /// the original.
        /// </summary>
        protected ListItemElement(ListItem source)
        {
            Source = source;
            Template = DefaultTemplate;
            SetupMarker();
        }
        
        /// <summary>
        /// Adds one child per block of the source, in source order, each created by the factory.
        /// When source is non-null the factory must be non-null, even if the item has no blocks.
        /// </summary>
        public ListItemElement(ListItem source, IElementFactory factory)
            : this(source)
        {
            // Only if source is given
            if (source != null)
            {
                if (factory == null) throw new ArgumentNullException("factory");

                foreach (Block subsource in source.Blocks)
                {
                    UIElement child = factory.GetElementForContent(subsource);
                    Items.Add(child);
                }
            }
        }

        #region Public Properties

        public ListItem Source
        {
            get { return source; }
            private set { source = value; }
        }

        /// <summary>
        /// Casts every item, so enumerating throws InvalidCastException if an item added through
        /// AddChildElement does not implement IBlockElement.
        /// </summary>
        public IEnumerable<IBlockElement> Blocks
        {
            get { return Items.Cast<IBlockElement>(); }
        }

        public double ItemOffset
        {
            get { return this.itemOffset; }
            set { this.itemOffset = value; }
        }

        public double MarkerOffset
        {
            get { return this.markerOffset; }
            set { this.markerOffset = value; }
        }

        public string MarkerText
        {
            get { return this.markerText; }
            set { this.markerText = value; }
        }

        public FontFamily MarkerFont
        {
            get { return this.markerFont; }
            set { this.markerFont = value; }
        }

        public double MarkerSize
        {
            get { return this.markerSize; }
            set { this.markerSize = value; }
        }

        public bool ShowMarker
        {
            get { return this.showMarker; }
            set { this.showMarker = value; }
        }

        
        #endregion Public Properties

        /// <summary>
        /// Harvest calls this on its copies to append each piece in child order.
        /// </summary>
        public virtual void AddChildElement(UIElement child)
        {
            Items.Add(child);
        }

        /// <summary>
        /// The copy has the same Source, and therefore the same marker data, but no children;
        /// Harvest fills it with the pieces that fit on the page.
        /// </summary>
        public virtual IBlockElement GetEmptyCopy()
        {
            return new ListItemElement(Source);
        }

        /// <summary>
        /// Returns null for the first child. Throws if the block is not one of this item's
        /// children.
        /// </summary>
        public IBlockElement GetPreviousBlock(IBlockElement block)
        {
            int index = Items.IndexOf(block as UIElement);
            if (index < 0) throw new ArgumentException("The provided block is not a child of this BlockContainer.");
            if (index == 0) return null;
            return Items[index - 1] as IBlockElement;
        }

        /// <summary>
        /// Returns the height left after this item's contribution and sets harvestedElement to a
        /// copy holding the pieces that fit, or leaves it null when nothing fits. A child that fits
        /// only partly makes the method stop and return at once, so later children wait for the
        /// next call.
        /// </summary>
        public double Harvest(HarvestingContext context, double remainingHeight, IBlockElement previousElement, out IBlockElement harvestedElement)
        {
            // The top margin collapses with the previous block's bottom margin and is subtracted
            // before any child is measured; for example, a previous bottom of 10 against this
            // item's top of 0 costs 10.
            Thickness margin = GetAdjustedMargin(previousElement);
            remainingHeight -= margin.Top;

            harvestedElement = null;
            // Read before any child is harvested in this pass, so it reflects only earlier pages;
            // it decides whether the copy shows the marker.
            bool isPartiallyHarvested = context.IsPartiallyHarvested(this);

            // An item with no blocks is finished on its first visit and gives a copy with its
            // marker alone.
            if (Items.Count == 0)
            {
                // With no blocks, the copy holds only the marker; the loop below then does nothing
                // and the method returns the reduced height.
                harvestedElement = GetEmptyCopy();
                harvestedElement.Margin = margin;
                context.MarkAsFullyHarvested(this);
            }

            IBlockElement siblingElement = null;
            IBlockElement blockChild;
            IBlockElement subsetChild;

            // siblingElement starts null on each pass, so the first child harvested on this page
            // is given no previous block to collapse margins with.
            foreach (UIElement child in Items)
            {
                // Ignore already harvested blocks
                if (context.IsFullyHarvested(child)) continue;

                // Cast to IBlockElement
                blockChild = child as IBlockElement;

                // Harvest 
                remainingHeight = blockChild.Harvest(context, remainingHeight, siblingElement, out subsetChild);

                // No more elements fit 
                if (subsetChild == null)
                {
                    // harvestedElement may already hold pieces from earlier children. The item is
                    // not marked fully harvested, so the next page resumes at this child.
                    return remainingHeight;
                }

                // We harvested at least one element so we can create the copy.
                if (harvestedElement == null)
                {
                    // The copy is created only once a piece exists, so an item that contributes
                    // nothing to this page leaves harvestedElement null.
                    harvestedElement = GetEmptyCopy();

                    // adjust margin for subsets
                    harvestedElement.Margin = margin;

                    // Don't show marker for item is partially harvested
                    if (isPartiallyHarvested) ((ListItemElement)harvestedElement).ShowMarker = false;
                }

                harvestedElement.AddChildElement(subsetChild as UIElement);

                // The original child, not the piece, becomes the previous block for the next
                // child's margin collapse.
                siblingElement = blockChild;

                // mark parent block as fully harvested if this is the last UIElement child.
                if (Items.IndexOf(child) == Items.Count - 1)
                {
                    // The item is finished only when its last child is finished. If the last child
                    // was only partly harvested, the item stays open for the next page.
                    if (context.IsFullyHarvested(  child ))
                        context.MarkAsFullyHarvested(this);
                }
            }

            return remainingHeight;
        }
        
        /// <summary>
        /// Takes the larger of the previous block's bottom margin and this item's own top margin.
        /// With no previous element it takes the source's Top margin, and NaN becomes 0. Left and
        /// right come from the current Margin, and bottom is always 0.
        /// </summary>
        private Thickness GetAdjustedMargin(IBlockElement previousElement)
        {
            double? top = null;
            if (previousElement != null)
            {
                top = previousElement.CalculateBottomMargin();
                double topMargin = CalculateTopMargin();
                if (topMargin > top) top = topMargin;
            }
            else
            {
                if (Source != null && !double.IsNaN(Source.Margin.Top))
                    top = Source.Margin.Top;
            }

            return new Thickness(Margin.Left, top ?? 0.0, Margin.Right, 0.0);
        }
        
        /// <summary>
        /// Both margin calculations return 0, so in a collapse only the neighbour's margin counts:
        /// a previous bottom of 12 against this item's top of 0 gives 12.
        /// </summary>
        public virtual double CalculateBottomMargin()
        {
            return 0.0;
        }

        public virtual double CalculateTopMargin()
        {
            return 0.0;
        }

        /// <summary>
        /// An explicit Height wins; the default NaN falls back to the sum over the children.
        /// </summary>
        public double CalculateHeight()
        {
            if (!double.IsNaN(Height)) return Height;
            return CalculateContentHeight();
        }

        
        
        /// <summary>
        /// Adds each FrameworkElement child's top margin and ActualHeight, so the result depends on
        /// layout having run; other children and bottom margins add nothing.
        /// </summary>
        public double CalculateContentHeight()
        {
            var height = 0.0;
            foreach (object child in Items)
            {
                FrameworkElement childElement = child as FrameworkElement;
                if (childElement != null)
                {
                    height += childElement.Margin.Top + childElement.ActualHeight;
                }
            }
            return height;
        }
        
        /// <summary>
        /// Passes the question to the first child, so the item's minimum is whatever its first
        /// block needs; returns 0 when the item is empty or the first item is not an IBlockElement.
        /// </summary>
        public virtual double CalculateMinHeight()
        {
            if (Items.Count > 0)
            {
                IBlockElement firstChild = Items[0] as IBlockElement;

                if (firstChild != null)
                {
                    return firstChild.CalculateMinHeight();
                }
            }
            return 0.0;
        }

        /// <summary>
        /// Loaded from the assembly's XAML resource the first time it is read and reused by every
        /// later instance.
        /// </summary>
        public static ControlTemplate DefaultTemplate
        {
            get
            {
                if (_DefaultTemplate == null)
                {
                    Uri resource = new Uri("SmartPaginator;component/Resources/ListItemElementTemplate.xaml", UriKind.Relative);
                    StreamResourceInfo info = Application.GetResourceStream(resource);
                    var loader = new XamlReader();
                    _DefaultTemplate = (ControlTemplate)loader.LoadAsync(info.Stream);
                }
                return _DefaultTemplate;
            }
        }

        /// <summary>
        /// Starts from the item's own font and size with no marker, then applies the parent list's
        /// offsets and marker style.
        /// </summary>
        private void SetupMarker()
        {
            List list = Source.List;
            MarkerFont = Source.FontFamily;
            MarkerSize = Source.FontSize;
            ShowMarker = false;
            ItemOffset = list.GetItemOffset();

            if (!double.IsNaN(list.MarkerOffset))
            {
                MarkerOffset = list.MarkerOffset;
            }
            else
            {
                // With no explicit offset the marker sits half a line away; for example,
                // LineSpacing 1.2 at size 16 gives 9.6.
                MarkerOffset = this.markerFont.LineSpacing*markerSize/2;
            }

            if (list.MarkerStyle != TextMarkerStyle.None)
            {
                ShowMarker = true;
                // The item's 1-based position in its list, so the third item gets 3.
                int order = list.ListItems.ToList().IndexOf(Source) + 1;

                switch (list.MarkerStyle)
                {
                    // Bullet styles use a fixed character drawn in the Wingdings font instead of
                    // text in the item's font.
                    case TextMarkerStyle.Circle:
                        MarkerText = "¡";
                        MarkerFont = WINGDINGS;
                        break;

                    case TextMarkerStyle.Square:
                        MarkerText = "q";
                        MarkerFont = WINGDINGS;
                        break;

                    case TextMarkerStyle.Box:
                        MarkerText = "§";
                        MarkerFont = WINGDINGS;
                        break;

                    // For example, order 3 gives "3.".
                    case TextMarkerStyle.Decimal:
                        MarkerText = String.Format("{0}.", order);
                        break;

                    case TextMarkerStyle.LowerLatin:
                        MarkerText = GetLatinText(order);
                        break;

                    case TextMarkerStyle.UpperLatin:
                        MarkerText = GetLatinText(order).ToUpper();
                        break;

                    case TextMarkerStyle.LowerRoman:
                        MarkerText = GetRomanText(order);
                        break;

                    case TextMarkerStyle.UpperRoman:
                        MarkerText = GetRomanText(order).ToUpper();
                        break;

                    // Any other style except None falls back to a Wingdings character.
                    default:
                        MarkerText = "\x9F";
                        MarkerFont = WINGDINGS;
                        break;
                }
            }
        }

        private static string GetLatinText(int index)
        {
            return GetMarkerText(index, LATIN_SYMBOLS);
        }

        /// <summary>
        /// Counts in bijective base 26 with a trailing dot: 1 gives "a.", 26 gives "z.", 27 gives
        /// "aa.", 53 gives "ba.". The recursive call builds the higher digits and has its dot
        /// trimmed before the last letter is appended.
        /// </summary>
        private static string GetMarkerText(int index, string symbols)
        {
            // Shifts to 0-based so that 1 maps to the first symbol.
            index--;

            StringBuilder markerText = new StringBuilder();
            int nSymbols = symbols.Length;
            int symbolIndex = index;

            if (index >= nSymbols)
            {
                symbolIndex = index % nSymbols;
                // The recursive call receives index / nSymbols and decrements it again; for 27,
                // index 26 gives prefix "a" and symbol index 0, so the result is "aa.".
                markerText.Append(GetMarkerText((index / nSymbols), symbols).TrimEnd('.'));
            }

            markerText.Append(symbols[symbolIndex]);
            markerText.Append(".");
            return markerText.ToString();
        }

        /// <summary>
        /// Greedy subtraction takes the largest value that still fits: 14 becomes "x" then "iv",
        /// giving "xiv."; 1994 gives "mcmxciv.". Values outside 0 to 3999 throw, and 0 gives "N"
        /// without a dot.
        /// </summary>
        private static string GetRomanText(int index)
        {
            if (index < 0 || index > 3999) throw new ArgumentException("Value must be in the range 0 - 3,999.");
            if (index == 0) return "N"; // If zero then just display it.

            int[] numbers = new int[] { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
            string[] letters = new string[] { "m", "cm", "d", "cd", "c", "xc", "l", "xl", "x", "ix", "v", "iv", "i" };
            StringBuilder result = new StringBuilder();
            
            for (int i = 0; i < numbers.Length; i++)
            {
                while (index >= numbers[i])
                {
                    index -= numbers[i];
                    result.Append(letters[i]);
                }
            }

            result.Append(".");
            return result.ToString();
        }

        #region IBlockElement Members

        /// <summary>
        /// Maps the interface's Margin to FrameworkElement.Margin, so harvesting code can set
        /// margins on copies through IBlockElement.
        /// </summary>
        Thickness IBlockElement.Margin
        {
            get { return Margin; }
            set { Margin = value; }
        }

        #endregion IBlockElement Members

    }
}
