/*
 * Mirrors the required Toggle's state onto selectedState; the listener is added in Start, so only
 * changes after that are shown.
 */
using UnityEngine;
using UnityEngine.UI;
namespace IxbeLor.Core.UI
{
    [RequireComponent(typeof(Toggle))]
    public class CustomCheckmarkObjectToggle : MonoBehaviour
    {
        [SerializeField] private GameObject selectedState;
        private Toggle _toggle;

        private void Awake() => _toggle = GetComponent<Toggle>();
        private void Start() => _toggle.onValueChanged.AddListener(OnSwitch);
        private void OnSwitch(bool isOn) => selectedState.SetActive(isOn);
    }
}
