/*
 * Adds a fixed padding to the top or bottom edge of a RectTransform, and the context menu applies
 * it to every such component in the scene at once.
 */
using System;
using System.Linq;
using UnityEngine;

namespace IxbeLor.Core.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class SafeAreaIPhoneCheck : MonoBehaviour
    {
        [SerializeField] private SafeArea safeArea = SafeArea.Top;
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private float padding;
        
        private void Start()
        {
        }

        [ContextMenu("Force Apply")]
        public void ForceApply()
        {
            // Applies to every active instance found in the scene, not only this one.
            var all = FindObjectsOfType<SafeAreaIPhoneCheck>().ToList();
            foreach (var safeAreaPadding in all)
                safeAreaPadding.UpdatePadding();
        }

        private void UpdatePadding()
        {
            switch (safeArea)
            {
                case SafeArea.Top:
                    // Adds to the current offset rather than setting it, so each call grows the
                    // edge by the padding again. For Top with padding 20, offsetMax.y goes from
                    // -10 to 10.
                    rectTransform.offsetMax = new Vector2(rectTransform.offsetMax.x, rectTransform.offsetMax.y + padding);
                    break;
                case SafeArea.Bottom:
                    rectTransform.offsetMin = new Vector2(rectTransform.offsetMin.x, rectTransform.offsetMin.y + padding);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        private enum SafeArea
        {
            Top = 1,
            Bottom,
        }
    }
}
