/*
 * Drives one on-screen currency entry made of an icon, a glow faded through a CanvasGroup, an
 * amount label animated by TextSlideIn, and a particle system. ResetState hides and zeroes
 * everything. SetValues stores the amount text, applies the colors and activates the object.
 * ShowWithAnimation or ShowWithoutAnimation then reveals it, and HideWithAnimation reverses the
 * reveal. The amount reaches the label only through the show methods, so SetValues must run before
 * them.
 */
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Utils;
using IxbeLor.Core.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.CurrencyAnimation.UI
{
    public class CurrencyItemView : MonoBehaviour
    {
        [SerializeField]
        private RectTransform rectTransform;
        public RectTransform RectTransform => rectTransform;

        [SerializeField]
        private Image iconImage;
        [SerializeField]
        private Image glowImage;
        [SerializeField]
        private CanvasGroup glowCg;

        [SerializeField]
        private TextSlideIn amountText;

        [SerializeField]
        private ParticleSystem particles;
        [SerializeField]
        private GameObject particlesParent;

        /// <summary>
        /// Amount text kept between SetValues and the show methods.
        /// </summary>
        private string _amount;

        public void ResetState()
        {
            _amount = string.Empty;
            amountText.SetText(_amount);
            glowCg.alpha = 0;
            // Zero scale is the starting pose that ShowWithAnimation grows from.
            glowImage.gameObject.transform.localScale = Vector3.zero;
            iconImage.gameObject.transform.localScale = Vector3.zero;
            amountText.gameObject.SetActive(false);
            glowImage.gameObject.SetActive(false);
            iconImage.gameObject.SetActive(false);
            SetActiveParticles(false);
        }

        public void SetValues(string amount, Color glowColor, TMP_ColorGradient textColorPreset, Sprite iconSprite = null)
        {
            // A null sprite keeps whatever sprite the icon already has.
            if (iconSprite != null)
            {
                iconImage.sprite = iconSprite;
            }
            glowImage.color = glowColor;
            _amount = amount;
            amountText.SetColorPreset(textColorPreset);

            var particleMain = particles.main;
            particleMain.startColor = new ParticleSystem.MinMaxGradient(glowColor);

            var particlesColorOverLifetime = particles.colorOverLifetime;
            var colorGradient = new Gradient();
            // Keeps the glow color across the particle lifetime while alpha fades from 1 at birth
            // to 0 at death.
            colorGradient.SetKeys(
                new GradientColorKey[]
                {
                    new(glowColor, 0),
                    new(glowColor, 1)
                },
                new GradientAlphaKey[]
                {
                    new(1, 0),
                    new(0, 1)
                });
            particlesColorOverLifetime.color = colorGradient;


            // Activation is needed because both show methods return immediately when the object is
            // inactive.
            gameObject.SetActive(true);
        }

        public async Task ShowWithAnimation(CancellationToken cancellationToken)
        {
            if (!gameObject.activeSelf)
            {
                return;
            }

            glowImage.gameObject.transform.localScale = Vector3.zero;
            iconImage.gameObject.transform.localScale = Vector3.zero;
            glowImage.gameObject.SetActive(true);
            iconImage.gameObject.SetActive(true);
            // Each tick lerps from the current value toward the target by tValue, not from a fixed
            // start, so the motion eases out. The icon overshoots to 1.1 scale.
            await TaskHelper.ProgressInTime(.2f, tValue =>
            {
                glowCg.alpha = Mathf.Lerp(glowCg.alpha, 1, tValue);
                glowImage.gameObject.transform.localScale = Vector3.Lerp(glowImage.gameObject.transform.localScale, Vector3.one, tValue);
                iconImage.gameObject.transform.localScale = Vector3.Lerp(iconImage.gameObject.transform.localScale, new Vector3(1.1f, 1.1f, 1.1f), tValue);
            }, true, cancellationToken);
            // The label appears only after the 0.2 s grow has finished.
            amountText.gameObject.SetActive(true);
            amountText.ShowTextWithAnim(_amount);
            // This is not awaited, so the icon settles from 1.1 back to 1 over 0.1 s after the
            // method has returned.
            TaskHelper.ProgressInTime(.1f, tValue =>
            {
                iconImage.gameObject.transform.localScale = Vector3.Lerp(iconImage.gameObject.transform.localScale, Vector3.one, tValue);
            }, true, cancellationToken).FireAndForget();
        }

        public async Task ShowWithoutAnimation()
        {
            if (!gameObject.activeSelf)
            {
                return;
            }

            glowImage.gameObject.transform.localScale = Vector3.one;
            iconImage.gameObject.transform.localScale = Vector3.one;
            glowImage.gameObject.SetActive(true);
            iconImage.gameObject.SetActive(true);
            glowCg.alpha = 1;
            amountText.gameObject.SetActive(true);
            amountText.SetText(_amount);
            // Waits 100 ms after the instant reveal before completing.
            await Task.Delay(100);
        }

        public async Task HideWithAnimation(CancellationToken cancellationToken)   
        {
            // HideTextWithAnim is async void, so the text hides alongside the 0.2 s fade and
            // shrink rather than before it.
            amountText.HideTextWithAnim();
            await TaskHelper.ProgressInTime(.2f, tValue =>
            {
                glowCg.alpha = Mathf.Lerp(glowCg.alpha, 0, tValue);
                glowImage.gameObject.transform.localScale = Vector3.Lerp(glowImage.gameObject.transform.localScale, Vector3.zero, tValue);
                iconImage.gameObject.transform.localScale = Vector3.Lerp(iconImage.gameObject.transform.localScale, Vector3.zero, tValue);
            }, true, cancellationToken);
        }

        public void SetActiveParticles(bool active)
        {
            // Returns early when the parent already matches, so repeated calls don't restart the
            // particles.
            if (active == particlesParent.activeSelf)
            {
                return;
            }
            // Stops first so that turning the particles on always begins with a fresh Play.
            particles.Stop();
            particlesParent.gameObject.SetActive(active);
            if (active)
            {
                particles.Play();
            }
        }
    }
}
