/*
 * Builds and lays out a vertical list from an IDynamicScrollRectDataSource. ReloadData destroys
 * the current items and creates one object per index from the prefab that carries the requested
 * component type. It lets the data source fill each object, then positions them all. Layout stacks
 * the items top-down by the heights the data source reports, plus spacing and padding, and sizes
 * the content to fit. Scrolling to an element turns its stacked offset into a normalized position
 * and lerps there by coroutine, returning a task.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Core.UI.DynamicVerticalScrollRect
{
    /// <summary>
    /// A vertical list on a ScrollRect whose items come from a data source: one item object per data index,
    /// made from the prefab whose component is the type the data source names, stacked by the heights it gives.
    /// </summary>
    public class DynamicVerticalScrollRect : MonoBehaviour, IDynamicVerticalScrollRect
    {
        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private List<GameObject> itemPrefabs = new List<GameObject>();
        [SerializeField] private float spacing;

        public RectOffset padding = new RectOffset();

        public ScrollRect ScrollRect => scrollRect;

        public IDynamicScrollRectDataSource DataSource { get; set; }

        private readonly List<IDynamicScrollRectItem> _items = new List<IDynamicScrollRectItem>();

        /// <summary>
        /// Falls back to this object's own transform when no ScrollRect or content is set, so
        /// layout and item creation still have a parent.
        /// </summary>
        private RectTransform Content => scrollRect != null && scrollRect.content != null
            ? scrollRect.content
            : (RectTransform)transform;

        public void ReloadData()
        {
            ClearItems();

            if (DataSource == null)
            {
                return;
            }

            var count = DataSource.GetCountOfItems();
            for (var index = 0; index < count; index++)
            {
                // An index whose type matches no prefab and is not a component is skipped. The
                // list can then hold fewer entries than the count, so DataIndex, not list
                // position, ties an item to its data.
                var item = CreateItem(DataSource.GetTypeForItem(index));
                if (item == null)
                {
                    continue;
                }

                item.DataIndex = index;
                _items.Add(item);
                // DataIndex is set before OnUpdateDisplay, so the data source can read it while
                // filling the item.
                DataSource.OnUpdateDisplay(item, index);
            }

            UpdateContentSize();
        }

        public void UpdateContentSize()
        {
            // Positions run downward from padding.top. With padding 10, spacing 5 and heights 100
            // and 50, the items sit at y -10 and -115, and the content is 165 plus the bottom
            // padding tall.
            float y = padding.top;
            foreach (var item in _items)
            {
                // Without a data source, every height counts as zero and only padding and spacing
                // remain.
                var height = DataSource?.GetHeightForItem(item.DataIndex) ?? 0f;
                var itemTransform = item.GameObject().transform as RectTransform;
                if (itemTransform != null)
                {
                    itemTransform.anchoredPosition = new Vector2(itemTransform.anchoredPosition.x, -y);
                }

                y += height + spacing;
            }

            if (_items.Count > 0)
            {
                // Removes the spacing added after the last item, so spacing appears only between
                // items.
                y -= spacing;
            }

            var content = Content;
            content.sizeDelta = new Vector2(content.sizeDelta.x, y + padding.bottom);
        }

        public List<T> VisibleItems<T>() where T : IDynamicScrollRectItem
        {
            // Returns every created item of type T ordered by data index; items of other types are
            // filtered out.
            return _items.OfType<T>().OrderBy(item => item.DataIndex).ToList();
        }

        public void SetVerticalNormalizedPosition(float value)
        {
            if (scrollRect != null)
            {
                scrollRect.verticalNormalizedPosition = value;
            }
        }

        public Task ScrollContentDown(int dataIndex, float duration)
        {
            return ScrollContentDownToElement(dataIndex, duration);
        }

        /// <summary>Scrolls (over the duration, in seconds) until the element with this data index is at the top.</summary>
        public Task ScrollContentDownToElement(int dataIndex, float duration)
        {
            var tcs = new TaskCompletionSource<bool>();
            if (scrollRect == null || !isActiveAndEnabled)
            {
                tcs.TrySetResult(false);
                return tcs.Task;
            }

            // The target position is computed once at the start, so layout changes during the
            // scroll are not followed.
            StartCoroutine(ScrollRoutine(GetNormalizedPositionOf(dataIndex), duration, tcs));
            return tcs.Task;
        }

        private IEnumerator ScrollRoutine(float target, float duration, TaskCompletionSource<bool> tcs)
        {
            var start = scrollRect.verticalNormalizedPosition;
            var elapsed = 0f;
            // A zero or negative duration skips the loop, and the position jumps straight to the
            // target.
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                scrollRect.verticalNormalizedPosition = Mathf.Lerp(start, target, Mathf.Clamp01(elapsed / duration));
                yield return null;
            }

            scrollRect.verticalNormalizedPosition = target;
            tcs.TrySetResult(true);
        }

        private float GetNormalizedPositionOf(int dataIndex)
        {
            // Adds up the heights and spacing of all earlier items, the same stacking that
            // UpdateContentSize uses, to get the element's top offset in the content.
            float offset = padding.top;
            for (var index = 0; index < dataIndex; index++)
            {
                offset += (DataSource?.GetHeightForItem(index) ?? 0f) + spacing;
            }

            var viewport = scrollRect.viewport != null ? scrollRect.viewport : (RectTransform)scrollRect.transform;
            var scrollableHeight = Content.sizeDelta.y - viewport.rect.height;
            // In a Unity ScrollRect, a normalized position of 1 is the top, so the offset is
            // inverted. Content 1000 tall in a 400-high viewport with offset 300 gives 1 - 300/600
            // = 0.5. Content that fits inside the viewport cannot scroll and yields the top.
            return scrollableHeight <= 0f ? 1f : Mathf.Clamp01(1f - offset / scrollableHeight);
        }

        private IDynamicScrollRectItem CreateItem(Type itemType)
        {
            // The first prefab with a component of the requested type is used, so list order
            // decides between prefabs that share a type.
            var prefab = itemPrefabs.FirstOrDefault(p => p != null && itemType != null && p.GetComponent(itemType) != null);
            GameObject itemObject;
            if (prefab != null)
            {
                itemObject = Instantiate(prefab, Content);
            }
            else if (itemType != null && typeof(Component).IsAssignableFrom(itemType))
            {
                // When no prefab matches, any Component type is built on a bare RectTransform
                // object under the content.
                itemObject = new GameObject(itemType.Name, typeof(RectTransform));
                itemObject.transform.SetParent(Content, false);
                itemObject.AddComponent(itemType);
            }
            else
            {
                Debug.LogError($"DynamicVerticalScrollRect: no item prefab for {itemType}");
                return null;
            }

            // Activating the object makes the new item show even when its prefab is stored
            // inactive.
            itemObject.SetActive(true);
            // Returns null when the component does not implement IDynamicScrollRectItem, and
            // ReloadData then skips that index.
            return itemObject.GetComponent(itemType) as IDynamicScrollRectItem;
        }

        private void ClearItems()
        {
            foreach (var item in _items)
            {
                // The data source is told about each item before the item's object is destroyed.
                DataSource?.OnDestroyItem(item);
                var itemObject = item.GameObject();
                if (itemObject != null)
                {
                    Destroy(itemObject);
                }
            }

            _items.Clear();
        }
    }
}
