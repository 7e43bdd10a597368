/*
 * Forwards left clicks on TextMeshPro link tags to onUrlClick, passing the clicked link's ID;
 * clicks outside any link, or with other buttons, do nothing.
 */
namespace IxbeLor.Core.UI {
    using TMPro;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.Events;
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class ClickableLinkTextMeshPro : MonoBehaviour, IPointerClickHandler {
        public StringEvent onUrlClick;
        public void OnPointerClick(PointerEventData eventData) {
            var textMesh = GetComponent<TextMeshProUGUI>();
            if (eventData.button == PointerEventData.InputButton.Left) {
                // Hit-tests Input.mousePosition against Camera.main instead of using the event's
                // own position; a result of -1 means no link lies under the pointer.
                var linkIndex = TMP_TextUtilities.FindIntersectingLink(textMesh, Input.mousePosition, Camera.main);
                if (linkIndex > -1) {
                    var linkID = textMesh.textInfo.linkInfo[linkIndex].GetLinkID();
                    onUrlClick.Invoke(linkID);
                }
            }
        }
        [System.Serializable]
        public class StringEvent : UnityEvent<string> {
        }
    }
}
