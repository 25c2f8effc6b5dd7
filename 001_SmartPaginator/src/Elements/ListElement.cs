/*
 * Block container for a WPF List: the public constructor builds children from the list's ListItems
 * through the factory, while the protected one, used by GetEmptyCopy, keeps the source without
 * children.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using SmartPaginator.Extensions;

namespace SmartPaginator.Elements
{
    public class ListElement : BlockContainerElement
    {
        protected ListElement(List source) : base(source)
        {
        }

        public ListElement(List source, IElementFactory factory) : base(source, source.ListItems, factory)
        {
        }

        private List List
        {
            get { return Source as List; }
        }

        public override IBlockElement GetEmptyCopy()
        {
            return new ListElement(List);
        }

        /// <summary>
        /// A NaN (auto) margin on the source List becomes one line height of its font; otherwise
        /// the element's own Margin is used.
        /// </summary>
        public override double CalculateBottomMargin()
        {
            if (double.IsNaN(Source.Margin.Bottom))
                return Source.GetLineHeight();

            return Margin.Bottom;
        }

        public override double CalculateTopMargin()
        {
            if (double.IsNaN(Source.Margin.Top))
                return Source.GetLineHeight();
            
            return Margin.Top;
        }
    }
}
