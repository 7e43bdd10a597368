/*
 * Fills in and shows, or clears and hides, a floating challenge icon with a background sprite, a
 * progress slider and an "x/y" progress label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Tournaments.UI
{
    public class TournamentChallengeFloatingIcon : MonoBehaviour
    {
        [SerializeField] 
        private Image background;

        [SerializeField] 
        private Slider progressSlider;

        [SerializeField] 
        private TextMeshProUGUI progressAmount;

        public void Initialize(Sprite floatingIconBackground, float currentProgress, float toNextProgress)
        {
            background.sprite = floatingIconBackground;
            // Zero progress maps to 0 without dividing. Otherwise the slider gets the fraction of
            // the target reached, so 3 toward 5 gives 0.6.
            progressSlider.value = currentProgress == 0 ? 0 : currentProgress / toNextProgress;
            progressAmount.text = $"{currentProgress}/{toNextProgress}";
            // The slider object is switched back on here because ResetState turns it off.
            progressSlider.gameObject.SetActive(true);
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Undoes Initialize: clears the sprite, zeroes and hides the slider, then hides the whole
        /// icon, leaving the progress label text unchanged.
        /// </summary>
        public void ResetState()
        {
            background.sprite = null;
            progressSlider.value = 0f;
            progressSlider.gameObject.SetActive(false);
            gameObject.SetActive(false);
        }
    }
}
