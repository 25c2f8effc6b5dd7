/*
 * Maps one flow-document content object to the UIElement that lays it out.
 */
using System.Windows;

namespace SmartPaginator.Elements
{
    public interface IElementFactory
    {
        UIElement GetElementForContent(object content);
    }
}
