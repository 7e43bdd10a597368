/*
 * Draws the deposit wheel popup and animates its spin. Initialize fills each wheel section from
 * the intent's items by their one-based number. It then either shows the offer or, when already
 * spun, turns the wheel straight to the stored winning section. The controller drives a spin in
 * two calls. StartSpin hides the controls, plays reflections on gold sections and starts an open
 * rotation; StopSpin runs a stopping rotation aimed at the winning section while the arrow
 * wobbles, then shows the prize. Button clicks are passed on as CloseClicked and
 * MainButtonClicked, and SetHiddenContent blanks the popup while a payment flow runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.Core.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.UI;
using IxbeLor.DepositingCash.Data;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.Features.DepositWheelOffer.Data;
using IxbeLor.UserWallet.Data;
using IxbeLor.UserWallet.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace IxbeLor.DepositWheelOffer.Views
{
    public class DepositWheelOfferPopupView : NavView<DepositWheelOfferPopupViewIntent>
    {
        /// <summary>
        /// Shine clip on the main button, played only before the wheel is spun and stopped on
        /// close.
        /// </summary>
        private const string ButtonShineAnimationName = "ButtonShine";
        private const float WheelMaxDegrees = 360f;
        /// <summary>
        /// Multiplies every spin speed and stop angle, so the wheel turns in the negative
        /// direction.
        /// </summary>
        private const float SpinDirection = -1f;

        /// <summary>
        /// These tune the arrow wobble in StopSpinWheelAnimation. The first gap between pulses is
        /// total time / (10 × 5), and each finished pulse multiplies pulse speed by 0.98 and the
        /// gap by 1.2, so pulses thin out as the wheel stops.
        /// </summary>
        private const float ArrowCountOfScales = 5f;
        private const float ArrowStartScaleSpeed = 10f;
        private const float ArrowScaleSpeedFactor = 0.98f;
        private const float ArrowTimeBetweenScalingFactor = 1.2f;

        /// <summary>
        /// Progress per second for growing the winning prize text, so the growth takes about 1/5 s.
        /// </summary>
        private const float PrizeScaleSpeed = 5f;

        /// <summary>
        /// Peak scales: the prize text grows to 1.25, the arrow pulse peaks at 1.25, and the
        /// stop-time wobble swings between 1 and 1.1.
        /// </summary>
        private static readonly Vector3 PrizePrizeScaleSize = new Vector3(1.25f, 1.25f, 1f);
        private static readonly Vector3 ArrowScaleSize = new Vector3(1.25f, 1.25f, 1f);
        private static readonly Vector3 ArrowScaleDuringSpinSize = new Vector3(1.1f, 1.1f, 1f);

        [SerializeField]
        private GameObject content;

        [SerializeField]
        private GameObject background;

        [SerializeField]
        private Image title;

        [SerializeField]
        private Image buttonReflection;

        [SerializeField]
        private TimerView timerView;

        [SerializeField]
        private TextMeshProUGUI cashText;

        [SerializeField]
        private TextMeshProUGUI bonusCashText;

        [SerializeField]
        private TextMeshProUGUI descriptionText;

        [SerializeField]
        private TextMeshProUGUI mainButtonText;

        [SerializeField]
        private Button mainButton;

        [SerializeField]
        private Button closeButton;

        [SerializeField]
        private GameObject inputBlocker;

        [SerializeField]
        private GameObject prizeGlow;

        [SerializeField]
        private CurveObjectRotator spinningPart;

        [SerializeField]
        private GameObject arrowParent;

        [SerializeField]
        private GameObject stampsParent;

        /// <summary>
        /// One entry per wheel section, indexed from zero. An item with Number n fills entry n - 1,
        /// and Count sets the angle per section.
        /// </summary>
        [SerializeField]
        private List<DepositWheelPrizeSection> items;

        /// <summary>
        /// Color-to-sprite map. Every color used by the intent's items needs an entry, because
        /// Initialize looks it up with First, which throws when nothing matches.
        /// </summary>
        [SerializeField]
        private List<DepositWheelItemColor> colors;

        [Header("Animation")]
        [SerializeField]
        private ParticleSystem cashParticles;

        [SerializeField]
        private ParticleSystem starParticles;

        [SerializeField]
        private Animation mainButtonAnimation;

        /// <summary>
        /// Zero-based winning section. Initialize sets it when the wheel is already spun and
        /// StopSpin sets it after a spin; StartInitialSpin and ShowPrizeItemAnimation read it.
        /// </summary>
        private int _spinPrizeItemIndex;

        /// <summary>
        /// Each event starts with an empty handler, so Invoke never meets a null delegate.
        /// </summary>
        public event Action CloseClicked = () => { };
        public event Action MainButtonClicked = () => { };

        /// <summary>
        /// For example, 8 sections give 360 / 8 = 45 degrees each.
        /// </summary>
        private float SpinAnglePerItem => WheelMaxDegrees / items.Count;
        private float SpinRotateTotalTimeInSec => spinningPart.SpinRotateTotalTimeInSec;

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            closeButton.onClick.AddListener(OnCloseClicked);
            mainButton.onClick.AddListener(OnMainButtonClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            closeButton.onClick.RemoveListener(OnCloseClicked);
            mainButton.onClick.RemoveListener(OnMainButtonClicked);
        }

        /// <summary>
        /// Puts every element back to the pre-spin layout: controls visible, wheel rotation at
        /// identity, arrow and prize texts at scale one, particles stopped and texts blank.
        /// </summary>
        public override void ResetState()
        {
            base.ResetState();
            title.enabled = true;
            stampsParent.gameObject.SetActive(true);
            mainButton.gameObject.SetActive(true);
            closeButton.gameObject.SetActive(true);
            descriptionText.gameObject.SetActive(true);
            timerView.gameObject.SetActive(true);
            animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            arrowParent.transform.localScale = Vector3.one;
            starParticles.Stop();
            cashParticles.Stop();
            _spinPrizeItemIndex = 0;
            spinningPart.transform.rotation = new Quaternion();
            cashText.text = string.Empty;
            bonusCashText.text = string.Empty;
            mainButtonText.text = string.Empty;
            prizeGlow.SetActive(false);

            timerView.gameObject.SetActive(true);
            descriptionText.gameObject.SetActive(true);

            foreach (var item in items)
            {
                item.PrizeText.text = string.Empty;
                item.PrizeText.transform.localScale = Vector3.one;
            }
        }

        public override async Task CloseAsync()
        {
            // The shine is stopped only after the base close completes.
            await base.CloseAsync();
            mainButtonAnimation.Stop();
            buttonReflection.gameObject.SetActive(false);
        }

        public override async Task ShowAsync()
        {
            await base.ShowAsync();
            // The shine invites a spin, so it plays only while the wheel is unspun.
            if (!Intent.IsWheelSpined)
            {
                mainButtonAnimation.Play(ButtonShineAnimationName);
                buttonReflection.gameObject.SetActive(true);
            }
        }

        public override void Initialize()
        {
            // Max throws on an empty sequence, so the intent needs at least one wheel item.
            decimal maxPrice = Intent.DepositWheelItems.Max(bonus => bonus.BonusCashPrize);
            string maxPriceFormatted = CurrencyExtensions.GetHumanizedBalanceAmountText(CurrencyType.BonusCash, maxPrice);
            string cashAmountText = CurrencyExtensions.GetHumanizedBalanceAmountText(CurrencyType.Cash, Intent.CashAmount);
            if (Intent.IsWheelSpined)
            {
                // Set before StartInitialSpin, which reads it to aim the wheel.
                _spinPrizeItemIndex = Intent.WinItemIndex;
                StartInitialSpin();
                cashText.text = cashAmountText;
                mainButtonText.text = "Collect";
                bonusCashText.text = CurrencyExtensions.GetHumanizedBalanceAmountText(CurrencyType.BonusCash, Intent.RewardAmount);
            }
            else
            {
                cashText.text = cashAmountText;
                bonusCashText.text = "?";
                descriptionText.text = $"Deposit {cashAmountText} to spin the wheel and\nget up to {maxPriceFormatted} bonus cash!";
                mainButtonText.text = "Spin";
                closeButton.gameObject.SetActive(true);
                // The timer gets the end time and OnCloseClicked, which raises CloseClicked when
                // it is called.
                timerView.Init(Intent.EndAt, OnCloseClicked);
            }

            foreach (var item in Intent.DepositWheelItems)
            {
                DepositWheelItemColor itemColor = colors.First(color => color.PrizeColor == item.Color);
                // Number must lie between 1 and items.Count, or the indexer throws.
                items[item.Number - 1].BackgroundImage.sprite = itemColor.PrizeSprite;
                items[item.Number - 1].PrizeText.text = CurrencyExtensions.GetHumanizedBalanceAmountText(CurrencyType.BonusCash, item.BonusCashPrize);
            }
        }

        public void DisableMainButtonReflection()
        {
            buttonReflection.gameObject.SetActive(false);
        }

        private void StartInitialSpin()
        {
            animator.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
            // Points the wheel at the middle of the winning section. With 8 sections and index 2,
            // the angle is 2 × 45 + 22.5 = 112.5 degrees.
            float angle = _spinPrizeItemIndex * SpinAnglePerItem + SpinAnglePerItem / 2f;
            spinningPart.Rotate(angle);
            title.enabled = false;
            // After a spin the main button stays for Collect while the close button, description,
            // timer and stamps are hidden.
            mainButton.gameObject.SetActive(true);
            prizeGlow.gameObject.SetActive(true);
            closeButton.gameObject.SetActive(false);
            descriptionText.gameObject.SetActive(false);
            timerView.gameObject.SetActive(false);
            stampsParent.gameObject.SetActive(false);
        }

        public async Task StartSpin(int delay = 0)
        {
            // items.Count / 2 is integer division, and the division by time applies only to the
            // second term. With 8 sections and a 4 s total time: 360 × 4 + 4 × 45 / 4 = 1485,
            // which SpinDirection turns into -1485.
            var speed = WheelMaxDegrees * SpinRotateTotalTimeInSec + items.Count / 2 * SpinAnglePerItem / SpinRotateTotalTimeInSec;
            speed *= SpinDirection;
            await StartSpinWheelAnimation(speed, delay);
        }

        public async Task StopSpin(decimal prizeAmount, int itemIndex, int delay = 0)
        {
            // Delay is in milliseconds, awaited before the stop starts.
            await Task.Delay(delay);
            mainButtonText.text = "Collect";
            _spinPrizeItemIndex = itemIndex;
            // Target angle is whole turns for the spin time, minus the winning section's offset
            // and half a section, then negated. With 8 sections, a 4 s time and index 2: 1440 - 90
            // - 22.5 = 1327.5, giving -1327.5.
            float maxAngle = WheelMaxDegrees * SpinRotateTotalTimeInSec - _spinPrizeItemIndex * SpinAnglePerItem;
            maxAngle -= SpinAnglePerItem / 2f;
            maxAngle *= SpinDirection;
            await StopSpinWheelAnimation(SpinRotateTotalTimeInSec, maxAngle);
            bonusCashText.text = CurrencyExtensions.GetHumanizedBalanceAmountText(CurrencyType.BonusCash, prizeAmount);
        }

        private void OnMainButtonClicked()
        {
            MainButtonClicked.Invoke();
        }

        private void OnCloseClicked()
        {
            CloseClicked.Invoke();
        }

        private async Task StartSpinWheelAnimation(float speed, int delay)
        {
            // A call while the wheel is already rotating is ignored.
            if (spinningPart.IsRotating)
            {
                return;
            }
            animator.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
            title.enabled = false;
            mainButton.gameObject.SetActive(false);
            closeButton.gameObject.SetActive(false);
            descriptionText.gameObject.SetActive(false);
            timerView.gameObject.SetActive(false);
            stampsParent.gameObject.SetActive(false);
            var goldPrizesTasks = new List<Task>();
            // Gold sections are picked by their one-based Number, turned into list indices.
            var goldPrizesIndex = Intent.DepositWheelItems
                .Where(data => data.Color == DepositWheelSectionColor.Gold)
                .Select(data => data.Number-1);
            if (!items.IsNullOrEmpty())
            {
                foreach (var goldPrizeIndex in goldPrizesIndex)
                {
                    goldPrizesTasks.Add(items[goldPrizeIndex].PlayPrizeReflectionAnimation());
                }
            }
            // The reflections run from the moment they are added, so the rotation starts once both
            // the delay and the slowest reflection are done.
            await Task.Delay(delay);
            await Task.WhenAll(goldPrizesTasks);
            // The arrow pulse is not awaited; it runs alongside the rotation.
            ShowArrowScaleAnimation(12f).FireAndForget();
            starParticles.Play();
            spinningPart.StartRotateAnimation(speed);
        }

        private async Task StopSpinWheelAnimation(float totalTime, float maxAngle)
        {
            // Without a running rotation, the stop animation and end effects are skipped.
            if (!spinningPart.IsRotating)
            {
                return;
            }
            float arrowScaleProgress = 0f;
            float arrowTimeProgress = 0f;
            float arrowScaleSpeed = ArrowStartScaleSpeed;
            // With a 4 s total time, the first gap is 4 / 50 = 0.08 s.
            float arrowTimeBetweenScaling = totalTime / (arrowScaleSpeed * ArrowCountOfScales);
            Vector3 arrowStartScale = Vector3.one;
            Vector3 arrowEndScale = ArrowScaleDuringSpinSize;
            // The stop rotation runs unawaited; the loop polls its SpinCurrentTime once per
            // Task.Yield until the full time has passed.
            spinningPart.StopRotateAnimation(maxAngle).FireAndForget();
            while (spinningPart.SpinCurrentTime < totalTime)
            {
                arrowTimeProgress += Time.deltaTime;
                // The arrow wobbles only in the second half of the stop time, and only after the
                // current gap has elapsed.
                if (spinningPart.SpinCurrentTime >= totalTime / 2f
                    && arrowTimeProgress >= arrowTimeBetweenScaling)
                {
                    arrowParent.transform.localScale = Vector3.Lerp(arrowStartScale, arrowEndScale, arrowScaleProgress);
                    arrowScaleProgress += arrowScaleSpeed * Time.deltaTime;
                    if (arrowScaleProgress >= 1f)
                    {
                        (arrowEndScale, arrowStartScale) = (arrowStartScale, arrowEndScale);
                        arrowScaleSpeed *= ArrowScaleSpeedFactor;
                        arrowScaleProgress = 0f;
                        arrowTimeProgress = 0f;
                        arrowTimeBetweenScaling *= ArrowTimeBetweenScalingFactor;
                    }
                }
                await Task.Yield();
            }
            // End effects are not awaited, so StopSpin goes on to set the prize text while they
            // play.
            Task.WhenAll(ShowPrizeItemAnimation(_spinPrizeItemIndex), ShowArrowScaleAnimation(15f)).FireAndForget();
            cashParticles.Play();
            starParticles.Play();
            mainButton.gameObject.SetActive(true);
            // The close button stays hidden after the spin, leaving the main button as the way
            // out.
            closeButton.gameObject.SetActive(false);
            descriptionText.gameObject.SetActive(false);
            timerView.gameObject.SetActive(false);
        }

        private async Task ShowPrizeItemAnimation(int index)
        {
            prizeGlow.gameObject.SetActive(true);
            // The index must fall within items, or the indexer throws.
            DepositWheelPrizeSection prizeItem = items[index];
            float progress = 0f;
            Vector3 startScale = Vector3.one;
            Vector3 endScale = PrizePrizeScaleSize;
            // Grows the winning text from 1 to 1.25 over about 0.2 s; it stays enlarged until
            // ResetState.
            while (progress <= 1f)
            {
                prizeItem.PrizeText.transform.localScale = Vector3.Lerp(startScale, endScale, progress);
                progress += PrizeScaleSpeed * Time.deltaTime;
                await Task.Yield();
            }
        }

        private async Task ShowArrowScaleAnimation(float speed)
        {
            float progress = 0f;
            Vector3 startScale = Vector3.one;
            Vector3 endScale = ArrowScaleSize;
            // Progress per second is half the given speed: 12 gives about 1/6 s each way and 15
            // about 0.13 s.
            float saleSpeed = speed / 2;
            while (progress <= 1f)
            {
                arrowParent.transform.localScale = Vector3.Lerp(startScale, endScale, progress);
                progress += saleSpeed * Time.deltaTime;
                await Task.Yield();
            }
            progress = 0f;
            while (progress <= 1f)
            {
                arrowParent.transform.localScale = Vector3.Lerp(endScale, startScale, progress);
                progress += saleSpeed * Time.deltaTime;
                await Task.Yield();
            }
        }

        public void SetHiddenContent(bool hidden)
        {
            var active = !hidden;
            // While hidden the animator is disabled too, and the input blocker is the only part
            // left active.
            animator.enabled = active;
            content.gameObject.SetActive(active);
            background.gameObject.SetActive(active);
            inputBlocker.SetActive(!active);
        }

        [Serializable]
        private class DepositWheelPrizeSection
        {
            public const string ReflectionAnimationName = "PrizeReflection";

            public Image BackgroundImage => backgroundImage;
            public TextMeshProUGUI PrizeText => prizeText;
            public float Rotation => rotation;

            [SerializeField]
            private Image backgroundImage;

            [SerializeField]
            private Animation animation;

            [SerializeField]
            private TextMeshProUGUI prizeText;

            [SerializeField]
            private float rotation;

            public async Task PlayPrizeReflectionAnimation()
            {
                // Awaited, so StartSpinWheelAnimation can wait for every gold section's reflection
                // before rotating.
                await animation.PlayAsync(ReflectionAnimationName);
            }
        }

        [Serializable]
        private class DepositWheelItemColor
        {
            public DepositWheelSectionColor PrizeColor => prizeColor;
            public Sprite PrizeSprite => prizeSprite;

            [SerializeField]
            private DepositWheelSectionColor prizeColor;

            [SerializeField]
            private Sprite prizeSprite;
        }
    }
}
