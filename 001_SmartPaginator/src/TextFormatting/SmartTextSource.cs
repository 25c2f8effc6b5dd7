/*
 * Flattens a WPF InlineCollection into fragments and serves them to the TextFormatter by character
 * index. Spans are expanded recursively; each run, UI container and line break becomes one
 * fragment, and Length is the sum of fragment lengths. GetTextRun locates the fragment holding an
 * index and asks it for a run at the offset inside, returning an end of paragraph past the last
 * character. FullText mirrors the fragments as a string for GetPrecedingText, and any other inline
 * type throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Documents;
using System.Windows.Media.TextFormatting;

namespace SmartPaginator.TextFormatting
{
    public class SmartTextSource : TextSource
    {
        private int _Length;
        private InlineCollection _Source;
        private List<SmartTextFragment> _Fragments;
        private CultureInfo _CultureInfo;
        private string _FullText;

        public SmartTextSource(InlineCollection source)
        {
            if (source == null) throw new ArgumentNullException("source");
            Source = source;
            CultureInfo = CultureInfo.CurrentUICulture;
            Length = 0;
            Fragments = new List<SmartTextFragment>();
            ExtractFragments(source);
        }

        /// <summary>
        /// Also reached for each nested span, so FullText is rebuilt from all fragments so far at
        /// every level; the outermost call finishes last and leaves the complete text.
        /// </summary>
        private void ExtractFragments(InlineCollection inlines)
        {
            foreach (var inline in inlines)
                ExtractFragments(inline);

            // FullText holds the Run text and an object replacement character for each embedded
            // UI container, so its indexes match the source indexes.
            var sb = new StringBuilder();
            
            // Line break fragments are not Runs either, so they too become replacement characters
            // of their length.
            foreach (var fragment in Fragments)
                if (fragment.Source is Run)
                    sb.Append(((Run)fragment.Source).Text);
                else
                    sb.Append('\uFFFC', fragment.Length);

            FullText = sb.ToString();
        }

        private void ExtractFragments(Inline inline)
        {
            // Span is checked first, so subclasses such as Bold, Italic and Hyperlink are
            // flattened into their inlines.
            var span = inline as Span;
            if (span != null)
            {
                ExtractFragments(span.Inlines);
                return;
            }

            var container = inline as InlineUIContainer;
            if (container != null)
            {
                AddFragment(new SmartTextFragment(container));
                return;
            }

            var run = inline as Run;
            if (run != null)
            {
                AddFragment(new SmartTextFragment(run));
                return;
            }

            var lineBreak = inline as LineBreak;
            if (lineBreak != null)
            {
                AddFragment(SmartTextFragment.LineBreak);
                return;
            }

            throw new NotSupportedException(string.Format("Type '{0}' is not supported by SmartTextSource.",
                inline.GetType()));
        }

        private void AddFragment(SmartTextFragment fragment)
        {
            Fragments.Add(fragment);
            // Keeps Length equal to the summed fragment lengths that GetFragmentAtIndex walks.
            Length += fragment.Length;
        }

        public int Length
        {
            get { return _Length; }
            private set { _Length = value; }
        }
        
        protected InlineCollection Source
        {
            get { return _Source; }
            private set { _Source = value; }
        }
        
        protected List<SmartTextFragment> Fragments
        {
            get { return _Fragments; }
            private set { _Fragments = value; }
        }
        
        public CultureInfo CultureInfo
        {
            get { return _CultureInfo; }
            set { _CultureInfo = value; }
        }
        
        public string FullText
        {
            get { return _FullText; }
            private set { _FullText = value; }
        }

        public override TextSpan<CultureSpecificCharacterBufferRange> GetPrecedingText(
            int textSourceCharacterIndexLimit)
        {
            // FullText is as long as the source, so a limit within the source is within FullText.
            var bufferRange = new CharacterBufferRange(FullText, 0, textSourceCharacterIndexLimit);                              
            return new TextSpan<CultureSpecificCharacterBufferRange>(
                textSourceCharacterIndexLimit,
                new CultureSpecificCharacterBufferRange(CultureInfo, bufferRange));
        }

        public override TextRun GetTextRun(int textSourceCharacterIndex)
        {
            if(textSourceCharacterIndex < 0)
                throw new ArgumentOutOfRangeException("textSourceCharacterIndex", "Value must be greater than 0.");

            // Past the last character the formatter gets a one-character end of paragraph, which
            // ends the line; negative indexes throw.
            if (textSourceCharacterIndex >= Length)
            {
                return new TextEndOfParagraph(1);
            }

            int offset = 0;
            var fragment = GetFragmentAtIndex(textSourceCharacterIndex, out offset);
            return fragment.GetTextRun(offset);
        }

        /// <summary>
        /// Walks cumulative lengths: with fragments of 5, 1 and 3 characters, index 5 gives the
        /// second fragment at offset 0 and index 6 the third at offset 0. Past the end it returns
        /// null, which GetTextRun avoids by checking Length first.
        /// </summary>
        private SmartTextFragment GetFragmentAtIndex(int textSourceCharacterIndex, out int offset)
        {
            int lastIndex = 0;
            foreach (var fragment in Fragments)
            {
                if (textSourceCharacterIndex < fragment.Length + lastIndex)
                {
                    offset = textSourceCharacterIndex - lastIndex;
                    return fragment;
                }
                lastIndex += fragment.Length;
            }

            offset = 0;
            return null;
        }

        /// <summary>
        /// Text effects are not supported; this always throws.
        /// </summary>
        public override int GetTextEffectCharacterIndexFromTextSourceCharacterIndex(int textSourceCharacterIndex)
        {
            throw new NotSupportedException("This method is not supported");
        }

    }
}
