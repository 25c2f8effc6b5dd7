/*
 * Supplies the paragraph settings the text formatter reads when it lays out a block or a whole
 * flow document. Flow direction and alignment come from the source, and default run properties are
 * built from the same source. Indent, line height, marker and wrapping are constants.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media.TextFormatting;

namespace SmartPaginator.TextFormatting
{
    public class SmartTextParagraphProperties : TextParagraphProperties
    {
        private TextRunProperties _DefaultTextRunProperties;
        private bool _FirstLineInParagraph;
        private FlowDirection _FlowDirection;
        private double _LineHeight;
        private TextAlignment _TextAlignment;
        
        public SmartTextParagraphProperties(Block element)
        {
            // Check arg
            if (element == null) throw new ArgumentNullException("element");

            // Initialize
            _DefaultTextRunProperties = new SmartTextRunProperties(element);
            _FlowDirection = element.FlowDirection;
            // Every instance passes a line height of 0 to the formatter.
            _LineHeight = 0.0;
            _TextAlignment = element.TextAlignment;
            // Every line is reported as not being the first line of its paragraph.
            _FirstLineInParagraph = false;
        }

        public SmartTextParagraphProperties(FlowDocument document)
        {
            // Check arg
            if (document == null) throw new ArgumentNullException("document");

            // Initialize
            _DefaultTextRunProperties = new SmartTextRunProperties(document);
            // Unlike the Block overload, this overload uses LeftToRight whatever the document's
            // FlowDirection is.
            _FlowDirection = FlowDirection.LeftToRight;
            _LineHeight = 0.0;
            _TextAlignment = document.TextAlignment;
            _FirstLineInParagraph = false;
        }

        public override TextRunProperties DefaultTextRunProperties
        {
            get { return _DefaultTextRunProperties; }
        }

        public override bool FirstLineInParagraph
        {
            get { return _FirstLineInParagraph; }
        }

        public override FlowDirection FlowDirection
        {
            get { return _FlowDirection; }
        }

        public override double Indent
        {
            get { return 0.0; }
        }

        public override double LineHeight
        {
            get { return _LineHeight; }
        }

        public override TextAlignment TextAlignment
        {
            get { return _TextAlignment; }
        }

        public override TextMarkerProperties TextMarkerProperties
        {
            // No marker is passed to the formatter; list markers are held in ListItemElement's
            // marker properties instead.
            get { return null; }
        }

        public override TextWrapping TextWrapping
        {
            // Always wraps, so text breaks at whatever width the formatter is given.
            get { return TextWrapping.Wrap; }
        }
    }
}
