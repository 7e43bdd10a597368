/*
 * Keeps a static instance whose SetActive turns a serialized blocker object on or off.
 */
using UnityEngine;

namespace IxbeLor.Core.Navigation
{
    public class ScreenInputBlocker : MonoBehaviour
    {
        public static ScreenInputBlocker Instance { get; private set; }
       
        [SerializeField] private GameObject view;

        private void Awake()
        {
            // Later instances do not replace the first one.
            if (Instance == null)
            {
                Instance = this;
            }
        }
        
        public void SetActive(bool active)
        {
            view.SetActive(active);
        }          
    }
}
