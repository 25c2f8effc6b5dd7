/*
 * Presents the child of an InlineUIContainer to the WPF text formatter as a one-character embedded
 * object. Format measures and arranges the child within its container size, clamped to the width
 * left in the paragraph, and reports its size and baseline; ComputeBoundingBox and Draw then use
 * the child's DesiredSize and drawings. Breaking is allowed on both sides, so the formatter can
 * wrap before or after it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using SmartPaginator.Extensions;

namespace SmartPaginator.TextFormatting
{
    public class SmartTextEmbeddedObject : TextEmbeddedObject
    {
        private TextRunProperties _Properties;
        private InlineUIContainer _Source;
        private Size _RenderSize;

        public SmartTextEmbeddedObject(InlineUIContainer source)
        {
            Source = source;
            _Properties = new SmartTextRunProperties(source);
        }

        public InlineUIContainer Source
        {
            get { return _Source; }
            private set { _Source = value; }
        }

        protected Size RenderSize
        {
            get { return _RenderSize; }
            private set { _RenderSize = value; }
        }

        public override LineBreakCondition BreakAfter
        {
            get { return LineBreakCondition.BreakPossible; }
        }

        public override LineBreakCondition BreakBefore
        {
            get { return LineBreakCondition.BreakPossible; }
        }

        public override TextRunProperties Properties
        {
            get { return _Properties; }
        }

        /// <summary>
        /// The box lies above the baseline (top at -height); when the child has a BaselineOffset
        /// that value gives the height. Sideways swaps width and height.
        /// </summary>
        public override Rect ComputeBoundingBox(bool rightToLeft, bool sideways)
        {            
            var desiredSize = Source.Child.DesiredSize;
            var height = sideways ? desiredSize.Width : desiredSize.Height;
            var width = sideways ? desiredSize.Height : desiredSize.Width;
            var baseline = (double)Source.Child.GetValue(TextBlock.BaselineOffsetProperty);
            if (!sideways && !double.IsNaN(baseline))
                height = baseline;
            
            return new Rect(0, -height, width, height);
        }

        public override void Draw(DrawingContext drawingContext, Point origin, bool rightToLeft, bool sideways)
        {
            // Only the horizontal origin is applied; the child's subtree is replayed through
            // VisualExtensions.Draw.
            var transform = new TranslateTransform(origin.X, 0);
            drawingContext.PushTransform(transform);
            Source.Child.Draw(drawingContext);
            drawingContext.Pop();
        }

        public override TextEmbeddedObjectMetrics Format(double remainingParagraphWidth)
        {
            var child = Source.Child;
            // Available size: a NaN height becomes unbounded, a NaN width or one wider than the
            // paragraph remainder becomes that remainder, and negatives become 0; e.g. width 300
            // with 200 remaining measures at 200.
            var availableSize = SmartDocumentPaginator.GetContainerSize(Source);
            if (double.IsNaN(availableSize.Height))
                availableSize.Height = double.PositiveInfinity;
            if (availableSize.Height < 0)
                availableSize.Height = 0;
            if (double.IsNaN(availableSize.Width))
                availableSize.Width = remainingParagraphWidth;
            if (availableSize.Width > remainingParagraphWidth)
                availableSize.Width = remainingParagraphWidth;
            if (availableSize.Width < 0)
                availableSize.Width = 0;


            RenderSize = Arrange(child, availableSize);
            // The baseline defaults to the child's bottom unless TextBlock.BaselineOffset is set
            // on it.
            var baselineOffset = RenderSize.Height;
            var baseline = (double)Source.Child.GetValue(TextBlock.BaselineOffsetProperty);
            if (!double.IsNaN(baseline))
                baselineOffset = baseline;
            
            return new TextEmbeddedObjectMetrics(RenderSize.Width, RenderSize.Height, baselineOffset);
        }

        public override bool HasFixedSize
        {
            get { return true; }
        }

        public override CharacterBufferReference CharacterBufferReference
        {
            get { return new CharacterBufferReference(string.Empty, 0); }
        }

        /// <summary>
        /// Occupies one character position in the text source.
        /// </summary>
        public override int Length
        {
            get { return 1; }
        }

        /// <summary>
        /// Arranges at the desired size so the child's layout is current before it is drawn.
        /// </summary>
        private static Size Arrange(UIElement element, Size availableSize)
        {
            element.Measure(availableSize);
            element.Arrange(new Rect(element.DesiredSize));
            return element.DesiredSize;
        }
    }
}
