/*
 * A header row in the results scroll list: it shows a section title and holds the DataIndex given
 * by the scroll rect.
 */
using IxbeLor.Core.UI.DynamicVerticalScrollRect;
using TMPro;
using UnityEngine;

namespace IxbeLor.HomeScreen.Results.UI
{
    public class ResultsSection : MonoBehaviour, IDynamicScrollRectItem
    {
        [SerializeField] private TextMeshProUGUI sectionTitle;
        
        private string _sectionTitle;
        
        public void Initialize(string title)
        {
            sectionTitle.text = _sectionTitle = title;
        }
        
        public int DataIndex { get; set; }
        public GameObject GameObject()
        {
            return gameObject;
        }

        public void ResetItem()
        {
            _sectionTitle = string.Empty;
            // -1 marks the item as not bound to any row.
            DataIndex = -1;
        }
    }
}
