/*
 * Supplies a dynamic vertical list with its item count and each index's height and Type, plus
 * hooks to update, reset-update or destroy an item.
 */
using System;

namespace IxbeLor.Core.UI.DynamicVerticalScrollRect
{
    public interface IDynamicScrollRectDataSource
    {
        int GetCountOfItems();

        void OnUpdateDisplay(IDynamicScrollRectItem item, int index);

        void OnResetUpdateDisplay(IDynamicScrollRectItem item, int index);

        void OnDestroyItem(IDynamicScrollRectItem item);

        float GetHeightForItem(int index);

        Type GetTypeForItem(int index);
    }
}
