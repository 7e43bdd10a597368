/*
 * Small overlay that explains how quest points are earned. Show fills the currency icons and the
 * three point values, activates the object and starts listening to the background button. Hide
 * removes that listener and deactivates the object. A background click is forwarded as TipClicked.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Quests.Views
{
    public class HowToWinQuestTipView : MonoBehaviour
    {
        [SerializeField] private Image[] questCurrencyImages;
        [SerializeField] private TextMeshProUGUI pointsForFirstPlaceText;
        [SerializeField] private TextMeshProUGUI pointForScoreText;
        [SerializeField] private TextMeshProUGUI pointForCashTournamentText;
        [SerializeField] private Sprite stagedQuestCurrencySprite;
        [SerializeField] private Button backgroundButton;
        
        /// <summary>
        /// The event starts with an empty delegate, so Invoke never needs a null check.
        /// </summary>
        public event Action TipClicked = () => { };

        public void Show(bool isStaged,
            Sprite currencySprite,
            int firstPlacePoints,
            int pointsForScore,
            int pointsForCash)
        {
            foreach (var image in questCurrencyImages)
            {
                // Staged quests use the serialized sprite. The passed currencySprite is used only
                // for non-staged quests.
                image.sprite = isStaged ? stagedQuestCurrencySprite : currencySprite;
            }

            pointsForFirstPlaceText.text = firstPlacePoints.ToString();
            pointForScoreText.text = pointsForScore.ToString();
            pointForCashTournamentText.text = pointsForCash.ToString();
            gameObject.SetActive(true);

            backgroundButton.onClick.AddListener(OnBackgroundButtonClicked);
        }

        public void Hide()
        {
            backgroundButton.onClick.RemoveListener(OnBackgroundButtonClicked);
            gameObject.SetActive(false);
        }

        private void OnBackgroundButtonClicked()
        {
            TipClicked.Invoke();
        }
    }
}
