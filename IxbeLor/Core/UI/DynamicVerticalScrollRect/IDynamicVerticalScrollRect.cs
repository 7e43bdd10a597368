/*
 * Scroll view contract: resize content, reload all data, and return visible items as a List<T> of
 * a given item type.
 */
using System.Collections.Generic;

namespace IxbeLor.Core.UI.DynamicVerticalScrollRect
{
    public interface IDynamicVerticalScrollRect
    {
        void UpdateContentSize();

        void ReloadData();

        List<T> VisibleItems<T>() where T : IDynamicScrollRectItem;
    }
}
