/*
 * Lays out a WPF Paragraph as a vertical stack of LineElements and splits it across pages. On
 * measure, CalculateLines feeds a SmartTextSource built from the paragraph's inlines to a
 * TextFormatter, records each formatted piece into an InlineElement and places it on the current
 * LineElement, starting a new one when it does not fit or the text breaks. Harvest copies lines
 * that fit in the remaining page height into an empty copy and marks them in the
 * HarvestingContext, so the next call resumes at the first line not yet taken. CalculateMinHeight
 * tells Harvest whether anything fits at all.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using SmartPaginator.Extensions;
using SmartPaginator.TextFormatting;

namespace SmartPaginator.Elements
{
    public class ParagraphElement : StackPanel, IBlockElement
    {
        private Paragraph _Source;
        private LineElement _CurrentLine;
        private SmartTextParagraphProperties _TextParagraphProperties;
        private bool _KeepTogether;
        private bool _BreakPageBefore;


        public ParagraphElement()
        {
        }

        /// <summary>
        /// Copies background, visual margin and page-break flags from the source; the parameterless
        /// constructor, used by GetEmptyCopy, leaves Source null so no lines are computed for
        /// copies.
        /// </summary>
        public ParagraphElement(Paragraph source)
        {
            Source = source;
            Background = source.Background;
            Margin = source.CalculateVisualMargin();
            KeepTogether = source.KeepTogether;
            BreakPageBefore = source.BreakPageBefore;
            TextParagraphProperties = new SmartTextParagraphProperties(source);
        }

        public Paragraph Source
        {
            get { return _Source; }
            private set { _Source = value; }
        }

        public LineElement CurrentLine
        {
            get { return _CurrentLine; }
            private set { _CurrentLine = value; }
        }

        public SmartTextParagraphProperties TextParagraphProperties
        {
            get { return _TextParagraphProperties; }
            private set { _TextParagraphProperties = value; }
        }

        public IBlockContainer ParentContainer
        {
            get { return Parent as IBlockContainer; }
        }

        public bool KeepTogether
        {
            get { return _KeepTogether; }
            private set { _KeepTogether = value; }
        }

        public bool BreakPageBefore
        {
            get { return _BreakPageBefore; }
            set { _BreakPageBefore = value; }
        }

        public IBlockElement GetEmptyCopy()
        {
            var copy = new ParagraphElement();
            copy.Background = Background;
            return copy;
        }

        public virtual void AddChildElement(UIElement child)
        {
            Children.Add(child);
        }

        public double Harvest(HarvestingContext context, double remainingHeight, IBlockElement previousElement, out IBlockElement harvestedElement)
        {
            // A page break before is honoured only for a direct child of the page; if something
            // already sits on the page, nothing is taken so the paragraph starts on the next one.
            if (BreakPageBefore && PageElement.IsDirectChild(this))
            {
                if (previousElement != null)
                {
                    harvestedElement = null;
                    return remainingHeight;
                }
            }

            var margin = BlockHelper.GetAdjustedMargin(previousElement, this, Source.Margin);
            remainingHeight -= margin.Top;

            // Break page avoid
            if (CalculateMinHeight() > remainingHeight)
            {
                harvestedElement = null;
                return remainingHeight;
            }

            harvestedElement = GetEmptyCopy();
            harvestedElement.Margin = margin;
            // The cast expects every child to be a LineElement, which is all CalculateLines adds.
            foreach (LineElement line in Children)
            {
                // Lines taken on an earlier page are skipped.
                if (context.IsFullyHarvested(line))
                    continue;

                // Split a paragraph line
                if (line.Height > remainingHeight)
                {
                    // The partial copy stays in harvestedElement and the paragraph is not marked
                    // finished, so the next page resumes at this line.
                    return remainingHeight;
                }


                var lineCopy = line.GetCopy();
                harvestedElement.AddChildElement(lineCopy);
                remainingHeight -= line.Height;
                context.MarkAsFullyHarvested(line);
            }

            // Every line has been taken, or there were none (an empty paragraph), so it is finished.
            context.MarkAsFullyHarvested(this);
            return remainingHeight;
        }

        public virtual double CalculateBottomMargin()
        {
            if (double.IsNaN(Source.Margin.Bottom))
                return Source.GetLineHeight();
            
            return Margin.Bottom;
        }

        public virtual double CalculateTopMargin()
        {
            if (double.IsNaN(Source.Margin.Top))
                return Source.GetLineHeight();

            return Margin.Top;
        }

        /// <summary>
        /// Lines are rebuilt for the constraint width on every measure; copies without a Source
        /// just measure the children they were given.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            if (Source != null)
            {
                CalculateLines(constraint.Width);
            }

            return base.MeasureOverride(constraint);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            return base.ArrangeOverride(arrangeBounds);
        }

        private void CalculateLines(double width)
        {
            Children.Clear();
            CurrentLine = null;
            width = CalculateMaxWidth(width);
            var source = new SmartTextSource(Source.Inlines);
            var formatter = TextFormatter.Create(TextFormattingMode.Ideal);
            for (var textSourceCharacterIndex = 0; textSourceCharacterIndex < source.Length;)
            {
                var remainingWidth = GetRemainingWidth(width);
                // A full current line: start a fresh one and retry the same index.
                if (remainingWidth == 0)
                {
                    CurrentLine = new LineElement();
                    continue;
                }

                // Each piece is formatted against the full paragraph width; AddInline then decides
                // whether it joins the current line or starts a new one.
                using (var line = formatter.FormatLine(source, textSourceCharacterIndex, width,
                    TextParagraphProperties, null))
                {
                    // A single character that is too wide for the line goes onto a new line
                    // instead, unless the line is still empty.
                    if (line.HasOverflowed && line.Length == 1 && remainingWidth < width)
                    {
                        CurrentLine = new LineElement();
                        continue;
                    }

                    var lineElement = new InlineElement(line.Width, line.Height);
                    AddInline(lineElement, width);
                    // Trailing whitespace is not part of the recorded InlineElement, so the
                    // insertion point is advanced past it; e.g. 52 including whitespace and 48
                    // without gives 4.
                    var offset = line.WidthIncludingTrailingWhitespace - line.Width;
                    CurrentLine.AdvanceInsertionPoint(offset);
                    using (var dc = lineElement.RenderOpen())
                    {
                        line.Draw(dc, new Point(0, 0), InvertAxes.None);
                    }

                    // A newline at the end of this piece makes the next piece start a new line.
                    if (line.NewlineLength > 0)
                    {
                        CurrentLine = new LineElement();
                    }
                    textSourceCharacterIndex += line.Length;
                }
            }
        }

        /// <summary>
        /// For an unbounded width (NaN or infinity), walks up the parents until one has a finite
        /// Width; if none does, the width stays unbounded. The result also becomes MaxWidth.
        /// </summary>
        private double CalculateMaxWidth(double width)
        {
            for (FrameworkElement container = this;
                container != null && (double.IsNaN(width) || double.IsInfinity(width));
                container = container.Parent as FrameworkElement)
            {
                if (!double.IsNaN(container.Width) && !double.IsInfinity(container.Width))
                    width = container.Width;
            }

            MaxWidth = width;
            return width;
        }

        private double GetRemainingWidth(double width)
        {
            if (CurrentLine == null)
                return width;
            return CurrentLine.GetRemainingWidth(width);
        }

        /// <summary>
        /// A new LineElement is started when there is none or the element is wider than what
        /// remains, beyond the tolerance of IsGreaterThan; each line is added to Children once.
        /// </summary>
        public void AddInline(InlineElement element, double width)
        {
            if (CurrentLine == null)
                CurrentLine = new LineElement();
            else if (VisualExtensions.IsGreaterThan(element.Width, CurrentLine.GetRemainingWidth(width)))
                CurrentLine = new LineElement();

            CurrentLine.AddInline(element);

            if (!Children.Contains(CurrentLine))
                Children.Add(CurrentLine);
        }

        /// <summary>
        /// Sums line heights only; non-line children add nothing.
        /// </summary>
        public double CalculateHeight()
        {
            var height = 0.0;
            foreach (var child in Children)
            {
                var lineElement = child as LineElement;
                if (lineElement != null)
                {
                    height += lineElement.Height;
                }
            }
            return height;
        }

        /// <summary>
        /// Zero for a paragraph without lines, so it always fits; otherwise the whole height with
        /// KeepTogether, else just the first line.
        /// </summary>
        public virtual double CalculateMinHeight()
        {
            if (Children.Count > 0)
            {
                if (KeepTogether)
                {
                    return CalculateHeight(); 
                }

                var lineElement = Children[0] as LineElement;
                if (lineElement != null)
                    return lineElement.Height;
            }

            return 0;
        }


        /// <summary>
        /// Forwards to FrameworkElement.Margin so Harvest can set the margin through IBlockElement.
        /// </summary>
        Thickness IBlockElement.Margin
        {
            get { return Margin; }
            set { Margin = value; }
        }
    }
}
