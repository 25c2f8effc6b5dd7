/*
 * Turns a flow-document Section into a block container whose BreakPageBefore is forced to true,
 * whatever the source says. Its empty copies keep the same Section, so every split piece shares
 * the source margins.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SmartPaginator.Elements
{
    public class SectionElement : BlockContainerElement
    {
        #region Constructors

        protected SectionElement(Section source)
            : base(source)
        {
            BreakPageBefore = true;
        }

        public SectionElement(Section source, IElementFactory factory)
            : base(source, source.Blocks, factory)
        {
            BreakPageBefore = true;
        }

        #endregion

        private Section Section
        {
            get { return Source as Section; }
        }

        public override IBlockElement GetEmptyCopy()
        {
            return new SectionElement(Section);
        }
    }
}
