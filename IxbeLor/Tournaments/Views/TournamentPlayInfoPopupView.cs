/*
 * Builds the tournament info popup from TournamentPlayInfoViewIntent. It shows the prize places,
 * player count, entry fee (with optional sale pricing), how-to-play steps, an optional countdown,
 * challenge progress and replay status. The first three prizes fill fixed place objects, and later
 * prizes become rows instantiated into a scroll list. ResetState undoes what Initialize builds: it
 * destroys those rows and restores the default layout toggles. OnEnable waits until the places
 * container is active, then fixes the horizontal layout in place. Buttons raise events, and the
 * how-to-play panel opens and closes through animations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using IxbeLor.Challenges.Data;
using IxbeLor.Challenges.Managers;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.UI;
using IxbeLor.Tournaments.Data;
using IxbeLor.Tournaments.UI;
using IxbeLor.UserWallet.Data;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace IxbeLor.Tournaments.Views
{
    /// <summary>
    /// Initialize requires WinAmounts to be non-empty and EntryFees to have at least one entry.
    /// WinAmounts is read in place order: index 0 is shown as first place, and index 3 onward are
    /// listed from place 4.
    /// </summary>
    public class TournamentPlayInfoViewIntent
    {
        public string TournamentName;
        public string TournamentId;
        /// <summary>
        /// The value -1 is shown as the infinity sign.
        /// </summary>
        public int PlayersAmount;
        /// <summary>
        /// Interpolated directly into the second how-to-play step; 60 becomes "60sec".
        /// </summary>
        public double DurationInSec;
        public List<UserWalletDto> EntryFees;
        public List<UserWalletDto> SaleEntryFees;
        public bool IsSaleAvailable;
        public List<TournamentPlayInfoPopupView.WinAmount> WinAmounts;
        public bool IsTimerNeeded;
        public ReplayDto ReplayData;
        public DateTime TimerEndDate;
    }
    
    public class TournamentPlayInfoPopupView : NavView<TournamentPlayInfoViewIntent>
    {
        public class WinAmount
        {
            public RewardType RewardType { get; set; }
            public decimal RewardAmount { get; set; }

            public WinAmount (RewardType rewardType, decimal rewardAmount)
            {
                RewardType = rewardType;
                RewardAmount = rewardAmount;
            }
        }
        
        public event Action PlayButtonClicked = delegate { };
        public event Action CloseButtonClicked = delegate { };
        public event Action InfoButtonClicked = delegate { };

        [SerializeField] private TextMeshProUGUI titleText;
        /// <summary>
        /// placesGameObjects and amountsText are indexed in parallel with the first three
        /// WinAmounts.
        /// </summary>
        [SerializeField] private List<GameObject> placesGameObjects;
        [SerializeField] private List<TextMeshProUGUI> amountsText;
        /// <summary>
        /// Index 0 is used for virtual currency and index 1 for cash and bonus cash.
        /// </summary>
        [SerializeField] private List<TMP_ColorGradient> colorsForAmounts;
        [SerializeField] private TextMeshProUGUI playersAmountText;
        [SerializeField] private TextMeshProUGUI entryFeeAmountText;
        [SerializeField] private TextMeshProUGUI howToPlayFirstStep;
        [SerializeField] private TextMeshProUGUI howToPlaySecondStep;
        [SerializeField] private EntryFeeSaleTextView entryFeeSaleText;
        [SerializeField] private Button closeButton;
        [SerializeField] private Button playButton;
        [SerializeField] private Image playButtonImage;
        [SerializeField] private Button infoButton;
        [SerializeField] private GameObject howToPlayContent;
        [SerializeField] private Animator howToPlayContentAnimator;
        [SerializeField] private Button closeHowToPlayButton;
        [SerializeField] private Button continueHowToPlayButton;
        /// <summary>
        /// Index 1 is used when the first entry fee is Cash or BonusCash; index 0 is used for the
        /// other handled types.
        /// </summary>
        [SerializeField] private List<Sprite> playButtonSprites;

        /// <summary>
        /// Their sibling order is changed by SetupPlacesView and UpdateLayoutAsync.
        /// </summary>
        [SerializeField] private GameObject firstPlace;
        [SerializeField] private GameObject secondPlace;
        [SerializeField] private GameObject thirdPlace;
        [SerializeField] private HorizontalLayoutGroup placesContainerLayoutGroup;
        [SerializeField] private VerticalLayoutGroup verticalLayoutGroup;
        [SerializeField] private ContentSizeFitter contentSizeFitter;
        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private GameObject scrollBarSlider;
        [SerializeField] private AdditionalPrizePlaceItem additionalPrizePlaceItemPrefab;
        [SerializeField] private TournamentChallengeFloatingIcon tournamentChallengeFloatingIcon;
        [SerializeField] private GameObject saleParent;
        [SerializeField] private TextMeshProUGUI saleText;
        [SerializeField] private TimerView timerView;
        
        [Header("Replay")]
        [SerializeField] private GameObject replayTitleInfo;
        [SerializeField] private GameObject replayBottomInfo;
        [SerializeField] private ReplayCounter replayCounter;
        
        private const int CountOfMainPrizes = 3;
        private const int InfiniteNumbersOfPlayersValue = -1;
        private const string InfinityCharacter = "∞";

        /// <summary>
        /// Holds the rows created by SetAdditionalPlaces so that ResetState can destroy them.
        /// </summary>
        private readonly List<GameObject> _additionalPrizePlaces = new List<GameObject>();

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            closeButton.onClick.AddListener(OnCloseButtonClicked);
            playButton.onClick.AddListener(OnPlayButtonClicked);
            infoButton.onClick.AddListener(OnInfoButtonClicked);
            closeHowToPlayButton.onClick.AddListener(OnCloseHowToPlayButtonClicked);
            continueHowToPlayButton.onClick.AddListener(OnCloseHowToPlayButtonClicked);
            scrollRect.onValueChanged.AddListener(OnScrollRectOnValueChanged);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            closeButton.onClick.RemoveListener(OnCloseButtonClicked);
            playButton.onClick.RemoveListener(OnPlayButtonClicked);
            infoButton.onClick.RemoveListener(OnInfoButtonClicked);
            closeHowToPlayButton.onClick.RemoveListener(OnCloseHowToPlayButtonClicked);
            continueHowToPlayButton.onClick.RemoveListener(OnCloseHowToPlayButtonClicked);
            scrollRect.onValueChanged.RemoveListener(OnScrollRectOnValueChanged);
            // Also turns off the countdown that Initialize may have started.
            timerView.DisableTimerView();
        }

        public override void ResetState()
        {
            foreach (var placesGameObject in placesGameObjects)
            {
                placesGameObject.SetActive(false);
            }
            
            foreach (var amountText in amountsText)
            {
                amountText.text = "";
            }
            
            // The list is cleared only after this loop, so it is not modified while being
            // iterated.
            foreach (var additionalPrize in _additionalPrizePlaces)
            {
                Object.Destroy(additionalPrize);
            }
            
            // Restores the defaults that Initialize changes: vertical growth off, horizontal
            // layout on, scroll reset to the top and disabled, scrollbar hidden.
            verticalLayoutGroup.enabled = false;
            placesContainerLayoutGroup.enabled = true;
            contentSizeFitter.enabled = false;
            scrollRect.verticalNormalizedPosition = 1;
            scrollRect.enabled = false;
            scrollBarSlider.SetActive(false);
            
            _additionalPrizePlaces.Clear();
            tournamentChallengeFloatingIcon.ResetState();
            
        }

        public override void Initialize()
        {
            titleText.text = Intent.TournamentName ?? "";
            howToPlaySecondStep.text = $"2. You have {Intent.DurationInSec}sec to win as";
            SetPlayersAmount(Intent.PlayersAmount);

            if (Intent.IsTimerNeeded)
            {
                // When the countdown ends, the popup closes and the timer view is disabled.
                timerView.Init(Intent.TimerEndDate, () =>
                {
                    Close();
                    timerView.DisableTimerView();
                });
            }

            // Title, player count and timer are already set when this throws; the prize places are
            // not.
            if (Intent.WinAmounts.Count == 0)
            {
                throw new ArgumentException("winAmounts can't be 0");
            }

            // With 4 or more prizes, the vertical group and size fitter let the content grow.
            // Scrolling is enabled only above 4, so 4 prizes grow without scrolling and 6 prizes
            // scroll.
            if (Intent.WinAmounts.Count >= 4)
            {
                verticalLayoutGroup.enabled = true;
                contentSizeFitter.enabled = true;

                if (Intent.WinAmounts.Count > 4)
                {
                    scrollRect.enabled = true;
                }
            }
            
            // The result is not used; when the tournament is not a challenge, the icon is simply
            // left uninitialized.
            TryInitChallengeFloatingIcon();

            SetupPlacesView(Intent.WinAmounts.Count);
            
            InitReplay(Intent.ReplayData);

            // Indices 0 to 2 fill the fixed texts. At index 3, the whole list is passed to
            // SetAdditionalPlaces and the loop stops, so that method runs at most once.
            for (var i = 0; i < Intent.WinAmounts.Count; i++)
            {
                if(i < CountOfMainPrizes)
                {
                    amountsText[i].text = Intent.WinAmounts[i].RewardType.GetHumanizedBalanceAmountText(Intent.WinAmounts[i].RewardAmount, Intent.WinAmounts[i].RewardType == RewardType.VirtualCurrency, 0f, true);
                    SetPrizeColor(Intent.WinAmounts[i].RewardType, amountsText[i]);
                }
                else
                {
                    SetAdditionalPlaces(Intent.WinAmounts);
                    break;
                }
            }

            // Only a Cash or BonusCash fee counts for the sale display. Sale pricing shows only
            // when the flag is set and both lists contain such a fee; otherwise every fee is
            // listed normally.
            var entryFee = Intent.EntryFees.FirstOrDefault(dto => dto.CurrencyType is CurrencyType.Cash or CurrencyType.BonusCash);
            var saleEntryFee = Intent.SaleEntryFees.FirstOrDefault(dto => dto.CurrencyType is CurrencyType.Cash or CurrencyType.BonusCash);
            var isSale = Intent.IsSaleAvailable && entryFee != null && saleEntryFee != null;

            entryFeeAmountText.gameObject.SetActive(!isSale);
            entryFeeSaleText.gameObject.SetActive(isSale);
            saleParent.gameObject.SetActive(isSale);
            
            if (isSale)
            {
                entryFeeSaleText.SetEntryFeeSaleAmount(entryFee, saleEntryFee);
                saleText.text = entryFeeSaleText.GetSalePercent(entryFee, saleEntryFee);
            }
            else
            {
                entryFeeAmountText.text = GetEntryFeeText();
            }
            
            // Only the first fee's currency decides the step text and the button sprite. A
            // currency type not listed here leaves both unchanged from their previous values.
            switch (Intent.EntryFees[0].CurrencyType)
            {
                case CurrencyType.Cash:
                case CurrencyType.BonusCash:
                    howToPlayFirstStep.text = $"1. Use {GetEntryFeeText()} to enter.";
                    playButtonImage.sprite = playButtonSprites[1];
                    break;
                case CurrencyType.VirtualCurrency:
                    howToPlayFirstStep.text = $"1. Use {GetEntryFeeText()} to enter.";
                    playButtonImage.sprite = playButtonSprites[0];
                    break;
                case CurrencyType.Nothing:
                    howToPlayFirstStep.text = "1. Free to enter.";
                    playButtonImage.sprite = playButtonSprites[0];
                    break;
                case CurrencyType.Ad:
                    howToPlayFirstStep.text = "1. Watch an Ad to enter.";
                    playButtonImage.sprite = playButtonSprites[0];
                    break;
            }
        }

        /// <summary>
        /// Takes the prizes from index 3 on and groups them by amount alone, keeping the order in
        /// which each amount first appears. Each group becomes one row that uses the reward type of
        /// its first member. For example, tail amounts [10,10,10,5,2] start at place 4: the group
        /// of 3 gives the range 4–6 and startIndex becomes 6, then increments to 7, then rows for 7
        /// and 8 follow. Equal amounts that are not adjacent still share one row.
        /// </summary>
        private void SetAdditionalPlaces(List<WinAmount> winAmounts)
        {
            var groups = winAmounts.GetRange(CountOfMainPrizes, winAmounts.Count - CountOfMainPrizes).GroupBy(x => x.RewardAmount)
                .Select(x => new {Count = x.Count(), WinAmount = x.Key, RewardType = x.First().RewardType});

            var startIndex = CountOfMainPrizes + 1;

            foreach (var group in groups)
            {
                // Rows are parented under the scroll content and recorded for later destruction.
                var amountPlace = Instantiate(additionalPrizePlaceItemPrefab, scrollRect.content);
                _additionalPrizePlaces.Add(amountPlace.gameObject);
                amountPlace.gameObject.SetActive(true);
                amountPlace.PrizeAmountText.text =
                    group.RewardType.GetHumanizedBalanceAmountText(group.WinAmount, group.RewardType == RewardType.VirtualCurrency, 0f, true);

                if (group.Count > 1)
                {
                    var endIndex = startIndex + group.Count - 1;
                    amountPlace.PlaceText.text = startIndex.DisplayWithSuffix() + " - " + endIndex.DisplayWithSuffix();
                    startIndex = endIndex;
                }
                else
                {
                    amountPlace.PlaceText.text = startIndex.DisplayWithSuffix();
                }
                
                SetPrizeColor(group.RewardType, amountPlace.PrizeAmountText);
                startIndex++;
            }
        }
        
        /// <summary>
        /// Asks ChallengesManager whether this tournament belongs to a challenge. WinXCash compares
        /// Amount fields, and other challenge types compare AmountOfTimes. The icon is initialized
        /// only when both the progress and the target are non-null, and the result reports whether
        /// that happened.
        /// </summary>
        private bool TryInitChallengeFloatingIcon()
        {
            if (LazySingleton<ChallengesManager>.Instance.IsChallengeTournament(Intent.TournamentId, out DynamicChallengeData challengeData))
            {
                var userProgress = challengeData.Type == ChallengeType.WinXCash
                    ? challengeData.UserProgressMetagame.Amount
                    : challengeData.UserProgressMetagame.AmountOfTimes;
                
                var needAmount = challengeData.Type == ChallengeType.WinXCash
                    ? challengeData.Metagame.Amount
                    : challengeData.Metagame.AmountOfTimes;

                if(userProgress != null && needAmount != null)
                {
                    tournamentChallengeFloatingIcon.Initialize(challengeData.FloatingSprite, (float)userProgress, (float)needAmount);
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Joins every fee with "+", for example two fees give "A+B"; an empty list gives "".
        /// </summary>
        private string GetEntryFeeText()
        {
            var text = "";
            for (var i = 0; i < Intent.EntryFees.Count; i++)
            {
                text += Intent.EntryFees[i].CurrencyType.GetHumanizedBalanceAmountText(Intent.EntryFees[i].Balance, true, 0f);

                if (i < Intent.EntryFees.Count - 1)
                {
                    text += "+";
                }
            }

            return text;
        }

        /// <summary>
        /// Reward types other than those listed keep their existing gradient.
        /// </summary>
        private void SetPrizeColor(RewardType rewardType, TMP_Text amountText)
        {
            switch (rewardType)
            {
                case RewardType.Cash:
                case RewardType.BonusCash:
                    amountText.colorGradientPreset = colorsForAmounts[1];
                    break;
                case RewardType.VirtualCurrency:
                    amountText.colorGradientPreset = colorsForAmounts[0];
                    break;
            }
        }

        private void SetPlayersAmount(int amount)
        {
            // Only -1 becomes "∞"; 0 and other values print as numbers.
            playersAmountText.text = amount == InfiniteNumbersOfPlayersValue ? InfinityCharacter : amount.ToString();
        }

        /// <summary>
        /// Resets the reverse arrangement and padding, then arranges the places by count. With
        /// exactly 2 places, first and second take siblings 0 and 1 and the order is reversed, with
        /// 65 right padding. With 3 or more, second place is moved in front of first place.
        /// </summary>
        private void SetupPlacesView(int placesCount)
        {
            placesContainerLayoutGroup.reverseArrangement = false;
            placesContainerLayoutGroup.padding.right = 0;
            placesContainerLayoutGroup.enabled = true;

            if (placesCount == 2)
            {
                firstPlace.transform.SetSiblingIndex(0);
                secondPlace.transform.SetSiblingIndex(1);
                placesContainerLayoutGroup.reverseArrangement = true;
                placesContainerLayoutGroup.padding.right = 65;
            }
            else if (placesCount >= 3)
            {
                firstPlace.transform.SetSiblingIndex(1);
                secondPlace.transform.SetSiblingIndex(0);
            }

            // With 1 place only first place shows, and with 2 places first and second show.
            firstPlace.SetActive(placesCount > 0);
            secondPlace.SetActive(placesCount > 1);
            thirdPlace.SetActive(placesCount > 2);
        }

        /// <summary>
        /// Null replay data hides both info objects and the counter, but the counter still receives
        /// Init with null.
        /// </summary>
        private void InitReplay(ReplayDto replayData)
        {
            replayTitleInfo.SetActive(replayData?.IsReplayAvailable ?? false);
            replayBottomInfo.SetActive(replayData?.IsReplayAvailable ?? false);
            replayCounter.Init(replayData);
            replayCounter.gameObject.SetActive(replayData?.IsReplayInProgress ?? false);
        }

        /// <summary>
        /// Runs only when there are at least 3 prizes. Errors are logged and then rethrown.
        /// </summary>
        private async void OnEnable()
        {
            try
            {
                if(Intent.WinAmounts.Count >= CountOfMainPrizes)
                    await UpdateLayoutAsync();
            }
            catch (Exception e)
            {
                Debug.LogError("TournamentPlayInfoPopupView OnEnable issue : " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Yields until the places container is active in the hierarchy, then forces a canvas
        /// rebuild so the horizontal group positions its children. Disabling the group afterwards
        /// keeps those positions, so moving secondPlace to index 1 changes only its draw order.
        /// </summary>
        private async Task UpdateLayoutAsync()
        {
            await Task.Yield();

            while (!placesContainerLayoutGroup.gameObject.activeInHierarchy)
            {
                await Task.Yield();
            }

            Canvas.ForceUpdateCanvases();
            placesContainerLayoutGroup.enabled = false;
            secondPlace.transform.SetSiblingIndex(1);
        }
        
        private void OnPlayButtonClicked()
        {
            PlayButtonClicked();
        }

        private void OnCloseButtonClicked()
        {
            CloseButtonClicked();
        }

        private void OnInfoButtonClicked()
        {
            InfoButtonClicked();
        }

        private void OnCloseHowToPlayButtonClicked()
        {
            // Not awaited; the close animation runs while the click handler returns.
            CloseHowToPlay().FireAndForget();
        }
        
        /// <summary>
        /// The panel is activated before the show animation starts. CloseHowToPlay hides the panel
        /// only after its animation completes.
        /// </summary>
        public async Task OpenHowToPlay()
        {
            howToPlayContent.SetActive(true);
            await howToPlayContentAnimator.ShowAnimation();
        }

        public async Task CloseHowToPlay()
        {
            await howToPlayContentAnimator.CloseAnimation();
            howToPlayContent.SetActive(false);
        }

        private void OnScrollRectOnValueChanged(Vector2 pos)
        {
            // A normalized position of 1 is the top. The scrollbar appears once the list is
            // scrolled more than 5% down, so 0.97 stays hidden and 0.9 shows it.
            scrollBarSlider.SetActive(scrollRect.verticalNormalizedPosition < 0.95f);
        }
    }
}
