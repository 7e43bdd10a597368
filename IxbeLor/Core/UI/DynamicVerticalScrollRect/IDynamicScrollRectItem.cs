/*
 * A list row that keeps its DataIndex, exposes its GameObject and can reset itself.
 */
using UnityEngine;

namespace IxbeLor.Core.UI.DynamicVerticalScrollRect
{
    public interface IDynamicScrollRectItem
    {
        int DataIndex { get; set; }
        
        GameObject GameObject();

        void ResetItem();
    }
}
