/*
 * Exposes a container's child blocks and finds the block that comes before a given child.
 */
using System.Collections.Generic;
using System.Windows;

namespace SmartPaginator.Elements
{
    public interface IBlockContainer
    {
        IEnumerable<IBlockElement> Blocks { get; }

        IBlockElement GetPreviousBlock(IBlockElement block);
    }
}
