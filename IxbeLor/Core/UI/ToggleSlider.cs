/*
 * Turns a slider into a tap toggle: a press and release flips the value to one minus its current
 * value. A drag that changes the value itself does not also flip it. Every value change, whether
 * from dragging or flipping, is reported through ValueChanged.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace IxbeLor.Core.UI
{
    public class ToggleSlider : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        private const float InteractionTimeOffset = 0.1f;

        [SerializeField] private Slider interactionSlider;
        [SerializeField] private float interactionTimeOffset = InteractionTimeOffset;

        public event Action<float> ValueChanged = _ => { };

        private float _changesDetectedTime;
        private bool _shouldUpdateValue;

        private void OnEnable()
        {
            interactionSlider.onValueChanged.AddListener(OnSliderValueChanged);
        }

        private void OnDisable()
        {
            interactionSlider.onValueChanged.RemoveListener(OnSliderValueChanged);
        }

        private void OnSliderValueChanged(float sliderValue)
        {
            _changesDetectedTime = Time.realtimeSinceStartup;
            // Cancels a pending flip, so a press that turned into a drag does not toggle again on
            // release.
            _shouldUpdateValue = false;

            ValueChanged(interactionSlider.value);
        }

        public void SetValueWithoutNotify(float sliderValue)
        {
            interactionSlider.SetValueWithoutNotify(sliderValue);
        }

        #region Pointer
        public void OnPointerDown(PointerEventData eventData)
        {
            // A press that comes within the offset after a value change is ignored. The offset is
            // 0.1 s by default.
            if (_changesDetectedTime + interactionTimeOffset > Time.realtimeSinceStartup)
                return;

            _shouldUpdateValue = true;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (_shouldUpdateValue)
            {
                if (interactionSlider.interactable)
                    interactionSlider.value = 1f - interactionSlider.value;
            }

            _shouldUpdateValue = false;
        }
        #endregion
    }
}
