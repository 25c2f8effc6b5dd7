/*
 * Takes a snapshot of text run formatting from a flow document or text element for the text
 * formatter to read. Values are read once in the constructor, and the getters never consult the
 * source again. For inlines, the background comes from the nearest inline ancestor that has one,
 * and decorations are merged from the inline and all its inline ancestors. The culture, hinting
 * size, number substitution and typography do not come from the source.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;

namespace SmartPaginator.TextFormatting
{
    public class SmartTextRunProperties : TextRunProperties
    {
        private Brush _BackgroundBrush;
        private BaselineAlignment _BaselineAlignment;
        private CultureInfo _CultureInfo;
        private double _FontHintingEmSize;
        private double _FontRenderingEmSize;
        private Brush _ForegroundBrush;
        private NumberSubstitution _NumberSubstitution;
        private TextDecorationCollection _TextDecorations;
        private TextEffectCollection _TextEffects;
        private Typeface _Typeface;
        private TextRunTypographyProperties _TypographyProperties;

        public SmartTextRunProperties(FlowDocument document)
        {
            if (document == null) throw new ArgumentNullException("document");

            _BackgroundBrush = document.Background;
            _BaselineAlignment = BaselineAlignment.Baseline;
            // Culture comes from the current UI culture, not from the source's Language.
            _CultureInfo = CultureInfo.CurrentUICulture;
            // Hinting size is fixed at 12 whatever the font size; only the rendering size follows
            // FontSize.
            _FontHintingEmSize = 12.0;
            _FontRenderingEmSize = document.FontSize;
            _ForegroundBrush = document.Foreground;
            _NumberSubstitution = null;
            _TextDecorations = null;
            _TextEffects = document.TextEffects;
            _Typeface = new Typeface(document.FontFamily, document.FontStyle, document.FontWeight, document.FontStretch);
            _TypographyProperties = null;
        }

        public SmartTextRunProperties(TextElement element)
        {
            if (element == null) throw new ArgumentNullException("source");

            _BackgroundBrush = element.Background;
            _BaselineAlignment = BaselineAlignment.Baseline;
            _CultureInfo = CultureInfo.CurrentUICulture;
            _FontHintingEmSize = 12.0;
            _FontRenderingEmSize = element.FontSize;
            _ForegroundBrush = element.Foreground;
            _NumberSubstitution = null;
            _TextDecorations = null;
            _TextEffects = element.TextEffects;
            _Typeface = new Typeface(element.FontFamily, element.FontStyle, element.FontWeight, element.FontStretch);
            _TypographyProperties = null;
        }

        /// <summary>
        /// The cast selects the TextElement overload, so the shared values are set first; the three
        /// inline-specific values then overwrite them.
        /// </summary>
        public SmartTextRunProperties(Inline element) : this((TextElement)element)
        {
            _BaselineAlignment = element.BaselineAlignment;
            _BackgroundBrush = CalculateBackground(element);
            _TextDecorations = CalculateTextDecorations(element);
        }

        /// <summary>
        /// A Run with no background inside a Span with a yellow background gets yellow. The walk
        /// stops at the first parent that is not an Inline, such as a Paragraph, and returns null
        /// even if that parent has a background.
        /// </summary>
        private Brush CalculateBackground(Inline element)
        {
            while (element != null)
            {
                if (element.Background != null) return element.Background;
                element = element.Parent as Inline;
            }
            return null;
        }

        /// <summary>
        /// Always returns a new collection, empty when nothing is decorated; an underlined Span
        /// around a struck-through Run gives both decorations.
        /// </summary>
        private TextDecorationCollection CalculateTextDecorations(Inline element)
        {
            var decorations = new TextDecorationCollection();
            while (element != null)
            {
                decorations.Add(element.TextDecorations);
                element = element.Parent as Inline;
            }
            return decorations;
        }

        public override Brush BackgroundBrush
        {
            get { return _BackgroundBrush; }
        }

        public override BaselineAlignment BaselineAlignment
        {
            get { return _BaselineAlignment; }
        }

        public override CultureInfo CultureInfo
        {
            get { return _CultureInfo; }
        }

        public override double FontHintingEmSize
        {
            get { return _FontHintingEmSize; }
        }

        public override double FontRenderingEmSize
        {
            get { return _FontRenderingEmSize; }
        }

        public override Brush ForegroundBrush
        {
            get { return _ForegroundBrush; }
        }

        public override NumberSubstitution NumberSubstitution
        {
            get { return _NumberSubstitution; }
        }

        public override TextDecorationCollection TextDecorations
        {
            get { return _TextDecorations; }
        }

        public override TextEffectCollection TextEffects
        {
            get { return _TextEffects; }
        }

        public override Typeface Typeface
        {
            get { return _Typeface; }
        }

        public override TextRunTypographyProperties TypographyProperties
        {
            get { return _TypographyProperties; }
        }
    }
}
