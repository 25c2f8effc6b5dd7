/*
 * Holds pre-recorded drawing content at a fixed size. Callers record into the private
 * DrawingVisual through RenderOpen, MeasureCore reports the size passed to the constructor, and
 * OnRender replays the recorded Drawing. GetCopy builds a new element of the same size and replays
 * the drawing into it, so the copy has its own visual.
 */
using System.Windows;
using System.Windows.Media;

namespace SmartPaginator.Elements
{
    public class InlineElement : UIElement
    {
        private double _Width;
        private double _Height;
        private DrawingVisual _DrawingVisual;

        /// <summary>
        /// Without a size both dimensions are NaN, and MeasureCore reports NaN as the desired size.
        /// </summary>
        public InlineElement() : this(double.NaN, double.NaN)
        {
        }

        public InlineElement(double width, double height)
        {
            Width = width;
            Height = height;
            DrawingVisual = new DrawingVisual();
        }

        public double Width
        {
            get { return _Width; }
            private set { _Width = value; }
        }

        public double Height
        {
            get { return _Height; }
            private set { _Height = value; }
        }

        protected DrawingVisual DrawingVisual
        {
            get { return _DrawingVisual; }
            private set { _DrawingVisual = value; }
        }

        public DrawingContext RenderOpen()
        {
            return DrawingVisual.RenderOpen();
        }

        protected override Size MeasureCore(Size availableSize)
        {
            return new Size(Width, Height);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Replays whatever was last recorded through RenderOpen; the element draws nothing of
            // its own.
            drawingContext.DrawDrawing(DrawingVisual.Drawing);
        }

        public InlineElement GetCopy()
        {
            var copy = new InlineElement(Width, Height);
            using (var drawingContext = copy.RenderOpen())
            {
                drawingContext.DrawDrawing(DrawingVisual.Drawing);
            }
            return copy;
        }
    }
}
