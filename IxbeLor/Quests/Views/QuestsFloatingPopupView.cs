/*
 * Quest summary popup, opened through navigation with a QuestsFloatingPopupViewIntent. Initialize
 * reads the intent to set the background, the grand-prize amount and colour, the per-action point
 * values, the progress bar and the countdown timer. For staged quests, the serialized
 * StagedQuestSpritesData replaces the intent's background, currency icon and grand-prize sprites.
 * Button listeners are added in SubscribeToUiEvents, removed in UnsubscribeFromUiEvents and
 * exposed as CloseClicked and PlayNowClicked. The timer is disabled both by ResetState and when
 * the object is disabled.
 */
using System;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.UI;
using IxbeLor.Quests.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Quests.Views
{
    /// <summary>
    /// Plain data handed to the popup. Initialize reads every field, but ignores the three sprites
    /// when IsStaged is true.
    /// </summary>
    public class QuestsFloatingPopupViewIntent
    {
        public Sprite PopupBackground;
        public Sprite IconSprite;
        public Sprite GrandPrizeSprite;
        public decimal GrandPrizeAmount;
        public Tournaments.Data.RewardType GrandPrizeRewardType;
        public int AmountOfPointsForCurrentQuest;
        public int CurrentAmountOfPointsForCurrentQuest;
        public decimal PrizeAmountForCurrentQuest;
        public Tournaments.Data.RewardType RewardTypeForCurrentQuest;
        public bool IsCompleted;
        public DateTime TimerEndDate;
        public Action TimerEndedAction;
        public bool IsStaged;
        public int PointsForFirstPlace;
        public int PointForScore;
        public int PointForCashTournament;
    }
    
    public class QuestsFloatingPopupView: NavView<QuestsFloatingPopupViewIntent>
    {
        [SerializeField] private Image popupBackground;
        
        [SerializeField] private TimerView timerView;
        [SerializeField] private QuestsProgressBarView progressBarView;
        [SerializeField] private TextMeshProUGUI collectTitleLeftText;
        [SerializeField] private GameObject collectConditionContainer;

        [Space]
        [Header("Prizes")]
        [SerializeField] private Image[] questCurrencyImages;
        [SerializeField] private TextMeshProUGUI pointsForFirstPlaceText;
        [SerializeField] private TextMeshProUGUI pointForScoreText;
        [SerializeField] private TextMeshProUGUI pointForCashTournamentText;
        
        [Space]
        [Header("GrandPrize")]
        [SerializeField] private TextMeshProUGUI grandPrizeAmount;
        [SerializeField] private Image grandPrizeBackground;
        
        [Space]
        [Header("Buttons")]
        [SerializeField] private Button closeButton;
        [SerializeField] private Button playNowButton;
        [SerializeField] private TMP_ColorGradient defaultColorGradient;
        [SerializeField] private TMP_ColorGradient cashColorGradient;
        
        [Space]
        [Header("StagedQuestData")]
        [SerializeField] private StagedQuestSpritesData stagedQuestSpritesData;
        
        /// <summary>
        /// Empty default handlers let the click methods invoke these events without null checks.
        /// </summary>
        public event Action CloseClicked = () => { };
        public event Action PlayNowClicked = () => { };

        /// <summary>
        /// The timer is disabled whenever the object is disabled, not only in ResetState, so it
        /// stops however the popup gets hidden.
        /// </summary>
        private void OnDisable()
        {
            timerView.DisableTimerView();
        }

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            
            closeButton.onClick.AddListener(OnCloseClicked);
            playNowButton.onClick.AddListener(OnPlayNowClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            
            closeButton.onClick.RemoveListener(OnCloseClicked);
            playNowButton.onClick.RemoveListener(OnPlayNowClicked);
        }

        public override void ResetState()
        {
            timerView.DisableTimerView();
        }

        public override void Initialize()
        {
            popupBackground.sprite = Intent.IsStaged ? stagedQuestSpritesData.popupBackground : Intent.PopupBackground;
            // The text is the reward type's icon followed by the humanized amount, which is
            // requested without its own icon so only one icon appears.
            grandPrizeAmount.text = Intent.GrandPrizeRewardType.GetBalanceIcon(0)
                                    + Intent.GrandPrizeRewardType.GetHumanizedBalanceAmountText(Intent.GrandPrizeAmount, isIconNeed: false);
            collectTitleLeftText.text = $"Collect {Intent.AmountOfPointsForCurrentQuest}";
            
            // The same currency sprite goes to every point icon and to the progress bar, keeping
            // them consistent.
            var currencySprite = Intent.IsStaged ? stagedQuestSpritesData.iconSprite : Intent.IconSprite;
            foreach (var image in questCurrencyImages)
            {
                image.sprite = currencySprite;
            }
            pointsForFirstPlaceText.text = Intent.PointsForFirstPlace.ToString();
            pointForScoreText.text = Intent.PointForScore.ToString();
            pointForCashTournamentText.text = Intent.PointForCashTournament.ToString();
            
            progressBarView.InitProgressBar(currencySprite, Intent.RewardTypeForCurrentQuest, Intent.PrizeAmountForCurrentQuest);
            // The bar is set without animation, so it shows current points against the target, for
            // example 3 of 10, as soon as the popup opens.
            progressBarView.SetValueWithoutAnim(Intent.CurrentAmountOfPointsForCurrentQuest, Intent.AmountOfPointsForCurrentQuest);

            // For a completed quest, the collect prompt is hidden and the bar is switched to its
            // completed state. For an uncompleted quest neither is touched, so the container keeps
            // whatever active state it had.
            if (Intent.IsCompleted)
            {
                collectConditionContainer.SetActive(!Intent.IsCompleted);
                progressBarView.SetCompletedState();
            }

            // Cash and BonusCash grand prizes get the cash text gradient. Every other reward type
            // gets the default gradient.
            switch (Intent.GrandPrizeRewardType)
            {
                case Tournaments.Data.RewardType.Cash:
                case Tournaments.Data.RewardType.BonusCash:
                    grandPrizeAmount.colorGradientPreset = cashColorGradient;
                    break;
                default:
                    grandPrizeAmount.colorGradientPreset = defaultColorGradient;
                    break;
            }
            
            grandPrizeBackground.sprite =
                Intent.IsStaged ? stagedQuestSpritesData.grandPrize : Intent.GrandPrizeSprite;
            // The timer starts last, after all visuals are set, with the end action taken from the
            // intent.
            timerView.Init(Intent.TimerEndDate, Intent.TimerEndedAction);
        }
        
        private void OnCloseClicked()
        {
            CloseClicked.Invoke();
        }

        private void OnPlayNowClicked()
        {
            PlayNowClicked.Invoke();
        }

        [Serializable]
        private class StagedQuestSpritesData
        {
            [SerializeField] public Sprite iconSprite;
            [SerializeField] public Sprite grandPrize;
            [SerializeField] public Sprite popupBackground;
            [SerializeField] public Sprite itemLockedBackground;
        }
    }
}
