/*
 * Two-panel rate-us popup view: a stars panel where the player picks a rating and a review panel
 * with a text field, reported to the controller through four events. Each enable resets to a blank
 * stars panel and wires the star elements with their 0-based positions, and star clicks become a
 * 1-based rating. The controller switches panels by calling ShowReviewPopup.
 */
using System;
using IxbeLor.Core.Navigation;
using IxbeLor.RateUs.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.RateUs.Views
{
    public class RateUsPopupView : NavView<EmptyIntent>
    {
        /// <summary>
        /// Events start with no-op handlers so Invoke needs no null check.
        /// </summary>
        public event Action CloseButtonClicked = () => { };
        public event Action<int> StarsClicked = _ => { };
        public event Action StarsSendButtonClicked = () => { };
        public event Action<string> ReviewSendButtonClicked = _ => { };

        [Header("Start popup")]
        [SerializeField] private GameObject starsPopup;
        [SerializeField] private StarElement[] stars; 
        [SerializeField] private TextMeshProUGUI tapText;
        [SerializeField] private TextMeshProUGUI shareYourLoveText;
        [SerializeField] private Button starsSendButton;
        [SerializeField] private Button starsCloeButton;
        
        [Header("Review popup")]
        [SerializeField] private GameObject reviewPopupPopup;
        [SerializeField] private TMP_InputField suggestionInputField;
        [SerializeField] private Button reviewSendButton;
        [SerializeField] private Button reviewCloeButton;
        
        private void OnEnable()
        {
            suggestionInputField.text = string.Empty;
            // Index -1 clears every star, since no position satisfies i <= -1.
            EnableStarsToIndex(-1);
            ShowStarsPopup();
            
            // Stars are subscribed on each enable and unsubscribed in OnDisable, so handlers do
            // not pile up across reopenings.
            for (int i = 0; i < stars.Length; i++)
            {
                stars[i].Initialize(i);
                stars[i].StarClicked += OnStarClicked;   
            }
        }
        
        private void OnDisable()
        { 
            foreach (StarElement star in stars)
            {
                star.StarClicked -= OnStarClicked;
            }         
        }
        
        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            
            starsSendButton.onClick.AddListener(OnStarsSendButtonClicked);
            reviewSendButton.onClick.AddListener(OnReviewSendButtonClicked);
            starsCloeButton.onClick.AddListener(OnCloseButtonClicked);
            // Both close buttons raise the same CloseButtonClicked, so closing from either panel
            // takes one path in the controller.
            reviewCloeButton.onClick.AddListener(OnCloseButtonClicked);
        }
        
        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            
            starsSendButton.onClick.RemoveListener(OnStarsSendButtonClicked);
            reviewSendButton.onClick.RemoveListener(OnReviewSendButtonClicked);
            starsCloeButton.onClick.RemoveListener(OnCloseButtonClicked);
            reviewCloeButton.onClick.RemoveListener(OnCloseButtonClicked);
        }

        private void ShowStarsPopup()
        {
            // The send button stays off until a star is clicked, which turns it back on.
            starsSendButton.enabled = false;
            starsPopup.SetActive(true);
            reviewPopupPopup.SetActive(false);
            tapText.gameObject.SetActive(true);
            shareYourLoveText.gameObject.SetActive(false);
        }
        
        public void ShowReviewPopup()
        {
            starsPopup.SetActive(false);
            reviewPopupPopup.SetActive(true);
        }

        private void OnStarClicked(int starIndex)
        {
            EnableStarsToIndex(starIndex);
            starsSendButton.enabled = true;
            tapText.gameObject.SetActive(false);
            shareYourLoveText.gameObject.SetActive(true);
            // Converts the 0-based index to a rating: the third star, index 2, gives 3.
            StarsClicked.Invoke(starIndex+1);
        }

        private void EnableStarsToIndex(int starIndex)
        {
            for (int i = 0; i < stars.Length; i++)
            {
                // Highlights every star up to and including the clicked one; index 2 selects stars
                // 0, 1 and 2.
                stars[i].SetSelectedState(i <= starIndex);
            }
        }

        private void OnStarsSendButtonClicked()
        {
            StarsSendButtonClicked.Invoke();
        }
        
        private void OnReviewSendButtonClicked()
        {
            // Passes the field text as typed, including an empty string if nothing was entered.
            ReviewSendButtonClicked.Invoke(suggestionInputField.text);
        }

        private void OnCloseButtonClicked()
        {
            CloseButtonClicked.Invoke();
        }
    }
}
