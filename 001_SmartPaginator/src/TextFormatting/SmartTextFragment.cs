/*
 * Wraps one inline of a flow document, either a text run or an embedded UI container, as a
 * fragment that text formatting can measure and turn into TextRuns. Length counts a run's
 * characters and counts a container as one. GetTextRun returns characters from an offset, an
 * embedded object, or an end-of-line run for the shared LineBreak instance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.TextFormatting;

namespace SmartPaginator.TextFormatting
{
    public class SmartTextFragment
    {
        /// <summary>
        /// One shared instance, recognized by reference in GetTextRun; a separate fragment holding
        /// newline text is treated as ordinary characters.
        /// </summary>
        public static SmartTextFragment LineBreak = new SmartTextFragment(new Run(Environment.NewLine));

        private Inline source;

        public SmartTextFragment(Run source)
        {
            Source = source;
        }

        public SmartTextFragment(InlineUIContainer source)
        {
            Source = source;
        }

        public Inline Source
        {
            get { return source; }
            private set { source = value; }
        }

        public virtual Int32 Length
        {
            get
            {
                // 注意: 粗糙的实现
                if (Source == null) return 0;
                else
                {
                    Run run = Source as Run;
                    if (run != null) return run.Text.Length;
                    else
                    {
                        InlineUIContainer container = Source as InlineUIContainer;
                        if (container != null) return 1;
                        throw new NotSupportedException(String.Format("Type {0} s not supported by SmartTextFragment.", Source.GetType()));
                    }
                }
            }
        }

        //在指定的位置创建文本块
        public virtual TextRun GetTextRun(Int32 offset)
        {
            //换行符
            if (this == LineBreak) return new TextEndOfLine(this.Length);

            Run run = Source as Run;
            if (run != null)
            {
                SmartTextRunProperties properties = new SmartTextRunProperties(run);
                // Covers the characters from offset to the end: for "Hello" at offset 2 it gives
                // "llo" with length 3. Properties are taken from the Run, including background and
                // decorations inherited from enclosing inlines.
                return new TextCharacters(run.Text, offset, run.Text.Length - offset, properties);
            }
            else
            {
                InlineUIContainer container = Source as InlineUIContainer;
                if (container != null)
                {
                    // A container occupies one position, which matches the 1 that Length reports.
                    return new SmartTextEmbeddedObject(container);
                }
                else throw new NotSupportedException(String.Format("Type '{0}' is not supported by SmartTextSource.", Source.GetType()));
            }
        }
    }
}
