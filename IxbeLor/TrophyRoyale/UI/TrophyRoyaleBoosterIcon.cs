/*
 * Shows a booster icon with a countdown timer and forwards its button clicks to listeners.
 * Initialize stores the end time, starts the timer and shows the icon, and ResetState stops the
 * timer at once and hides it. The click listener is attached only while the object is enabled.
 * HandleClick lifts the icon's canvas above others while an awaited caller action runs.
 */
using System;
using System.Threading.Tasks;
using IxbeLor.Core.UI;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.TrophyRoyale.UI
{
    public class TrophyRoyaleBoosterIcon : MonoBehaviour
    {
        /// <summary>
        /// Starts as an empty delegate, so Invoke works even when nobody subscribed.
        /// </summary>
        public event Action ButtonClicked = () => { };
        
        [SerializeField] 
        private TimerView timerView;
        [SerializeField] 
        private Button iconButton;
        
        private DateTime _endTime;

        private void OnEnable()
        {
            SubscribeToUiEvents();
        }
        
        private void OnDisable()
        {
            UnsubscribeFromUiEvents();
        }
        
        private void SubscribeToUiEvents()
        {
            iconButton.onClick.AddListener(OnIconButtonClicked);
        }

        private void UnsubscribeFromUiEvents()
        {
            iconButton.onClick.RemoveListener(OnIconButtonClicked);
        }

        public void ResetState()
        {
            timerView.DisableTimerViewImmediate();
            gameObject.SetActive(false);
        }
        
        public void Initialize(DateTime endTime, Action OnTimerEnd)
        {
            _endTime = endTime;
            timerView.Init(_endTime, OnTimerEnd);
            gameObject.SetActive(true);
        }

        private void OnIconButtonClicked()
        {
            ButtonClicked.Invoke();
        }

        /// <summary>
        /// Needs a Canvas on this same object. Sorting override is on only while the callback's
        /// task is pending, so the icon draws above other canvases during that action. The callback
        /// receives the stored end time and the icon's world position.
        /// </summary>
        public async Task HandleClick(Func<DateTime, Vector3, Task> onClick)
        {
            gameObject.GetComponent<Canvas>().overrideSorting = true;
            await onClick.Invoke(_endTime, gameObject.transform.position);
            gameObject.GetComponent<Canvas>().overrideSorting = false;
        }
    }
}
