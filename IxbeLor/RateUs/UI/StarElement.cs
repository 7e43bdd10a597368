/*
 * One star button in the rating row: a click raises StarClicked with the index set by Initialize,
 * and SetSelectedState shows or hides its highlight. The click listener is attached only while the
 * object is enabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.RateUs.UI
{
    public class StarElement : MonoBehaviour
    {
        public event Action<int> StarClicked = _ => { };
        
        [SerializeField] private GameObject selectedGameObject; 
        [SerializeField] private Button button;
        
        private int _starIndex;
        
        private void OnEnable()
        {
            button.onClick.AddListener(OnStarClicked);
        }

        private void OnDisable()
        {
            button.onClick.RemoveListener(OnStarClicked);
        }

        public void Initialize(int index)
        {
            _starIndex = index;
        }
        
        public void SetSelectedState(bool selected)
        {
            selectedGameObject.SetActive(selected);
        }

        private void OnStarClicked()
        {
            StarClicked.Invoke(_starIndex);
        }
    }
}
