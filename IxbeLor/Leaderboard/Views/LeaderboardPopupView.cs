/*
 * Renders a tournament leaderboard popup from its navigation intent and reports button presses
 * through events. ResetState clears the previous content, then Initialize sets button visibility,
 * title, event id, entry fee or sale price, and the replay, booster and streak widgets. It then
 * builds one row per listed user plus "searching" placeholders for empty seats. Once layout has
 * run, InitializeSelfElement measures where the player's row sits, so the scroll handler can show
 * a pinned copy of that row when it is scrolled out of view.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Leaderboard.Controllers;
using IxbeLor.Leaderboard.UI;
using IxbeLor.Streaks.UI;
using IxbeLor.Tournaments.Communication;
using IxbeLor.Tournaments.Data;
using IxbeLor.Tournaments.UI;
using IxbeLor.UserWallet.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Leaderboard.Views
{
    public class LeaderboardPopupView : NavView<LeaderboardViewIntent>
    {
        private const string EventId = "Event ID: {0}";
        private const int EventIdDisplayLength = 8;
        private const int InfiniteNumbersOfPlayersValue = -1;
        
        /// <summary>
        /// Each event starts with an empty handler, so the button callbacks can raise it without a
        /// null check when nothing has subscribed.
        /// </summary>
        public event Action ContinueClicked = () => { };
        public event Action CloseClicked = () => { };
        public event Action PlayAgainClicked = () => { };
        public event Action CollectClicked = () => { };
        public event Action InfoClicked = () => { };
        public event Action ReplayClicked = () => { };
        /// <summary>
        /// Added to defaultScrollTopOffset for the viewport's top edge when replay is available;
        /// see Initialize.
        /// </summary>
        [SerializeField] private float replayScrollTopOffset = -150f;

        #region SerializedFields

        [Header("Text Fields")]
        [SerializeField]
        private TextMeshProUGUI eventTitle;

        [SerializeField] protected TextMeshProUGUI eventIdText;
        [SerializeField] protected GameObject entryFee;
        [SerializeField] protected TextMeshProUGUI entryFeeText;
        [SerializeField] protected TextMeshProUGUI waitingText;
        [SerializeField] protected GameObject pendingSubTitle;
        [SerializeField] protected GameObject timer;
        [SerializeField] protected TextMeshProUGUI timerText;
        [SerializeField] private GameObject entryFeeSaleTextParent;
        [SerializeField] private EntryFeeSaleTextView entryFeeSaleText;

        [Header("ScrollView")]
        [SerializeField]
        protected ScrollRect scrollRect;

        [SerializeField] private float defaultScrollTopOffset;
        [SerializeField] protected VerticalLayoutGroup layoutGroup;
        [SerializeField] protected ContentSizeFitter contentSizeFitter;

        [Header("Buttons")]
        [SerializeField]
        protected Button continueButton;

        [SerializeField] protected Button collectButton;
        [SerializeField] protected Button playAgainButton;
        [SerializeField] protected Button replayButton;
        [SerializeField] protected Button infoButton;
        [SerializeField] protected Button closeButton;

        [Header("Current leaderboard item (optional)")]
        [SerializeField]
        protected LeaderboardItem currentUserItem;

        [Header("Prefabs")]
        [SerializeField]
        protected LeaderboardItem leaderboardItemPrefab;

        [SerializeField] protected GameObject leaderboardItemSearchingPrefab;

        [Header("StreakBonus")]
        [SerializeField]
        protected StreakBonusProgressItem streakBonusProgressItem;

        [Header("Replay")]
        [SerializeField]
        protected ReplayCounter replayCounter;

        [SerializeField] protected GameObject replayBanner;

        [Header("TRBooster")]
        [SerializeField]
        protected LeaderboardTRBooster trBooster;

        [Header ("Sale")]
        [SerializeField]
        private GameObject saleParent;
        [SerializeField] private TextMeshProUGUI saleText;
        #endregion

        /// <summary>
        /// Distance from the content's top to the top of the player's row, set by
        /// CalculatePositions.
        /// </summary>
        private float _elementTopPos;
        /// <summary>
        /// True only when that row starts below the first viewport height; otherwise the scroll
        /// handler leaves the pinned item alone.
        /// </summary>
        private bool _shouldCheckScrollPosition;
        /// <summary>
        /// Lazy ordering over data.Top built in Initialize and enumerated again by
        /// CalculatePositions; stays null if Initialize never reaches a non-empty Top.
        /// </summary>
        private IOrderedEnumerable<TournamentUser> _orderedUsers;

        #region Init

        /// <summary>
        /// UnsubscribeFromUiEvents removes these same listeners; the scroll listener drives the
        /// pinned player row.
        /// </summary>
        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            scrollRect.onValueChanged.AddListener(ScrollRectOnValueChanged);
            continueButton.onClick.AddListener(OnContinueClicked);
            collectButton.onClick.AddListener(OnCollectClicked);
            infoButton.onClick.AddListener(OnInfoClicked);
            playAgainButton.onClick.AddListener(OnPlayAgainClicked);
            closeButton.onClick.AddListener(OnCloseClicked);
            replayButton.onClick.AddListener(OnReplayClicked);
        }
        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            scrollRect.onValueChanged.RemoveListener(ScrollRectOnValueChanged);
            continueButton.onClick.RemoveListener(OnContinueClicked);
            collectButton.onClick.RemoveListener(OnCollectClicked);
            infoButton.onClick.RemoveListener(OnInfoClicked);
            playAgainButton.onClick.RemoveListener(OnPlayAgainClicked);
            closeButton.onClick.RemoveListener(OnCloseClicked);
            replayButton.onClick.RemoveListener(OnReplayClicked);
        }

        public override void ResetState()
        {
            entryFeeText.autoSizeTextContainer = false;

            layoutGroup.enabled = true;
            contentSizeFitter.enabled = true;
            currentUserItem.gameObject.SetActive(false);
            replayButton.gameObject.SetActive(false);
            continueButton.gameObject.SetActive(false);
            collectButton.gameObject.SetActive(false);
            playAgainButton.gameObject.SetActive(false);
            closeButton.gameObject.SetActive(false);
            entryFee.SetActive(false);
            eventIdText.gameObject.SetActive(false);
            trBooster.ResetState();
            timer.SetActive(false);
            timerText.text = string.Empty;

            // 1 is the top of a vertical ScrollRect.
            scrollRect.verticalNormalizedPosition = 1f;
            ResetStreakBonusProgressItem();
            // SetActive(false) takes each row out of the layout at once, because Destroy only
            // removes the object at the end of the frame; that deferral also lets the loop keep
            // iterating the children.
            foreach (Transform child in scrollRect.content)
            {
                var childGo = child.gameObject;
                childGo.SetActive(false);
                Destroy(childGo);
            }
        }

        public override void Initialize()
        {
            replayButton.gameObject.SetActive(Intent.EnableReplay);
            continueButton.gameObject.SetActive(Intent.EnableContinue);
            collectButton.gameObject.SetActive(Intent.EnableCollect);
            playAgainButton.gameObject.SetActive(Intent.EnablePlayAgain);
            closeButton.gameObject.SetActive(Intent.EnableClose);

            var data = Intent.Data;
            eventTitle.text = data.Settings.Name;
            pendingSubTitle.SetActive(!Intent.InitAsCompleted);
            waitingText.gameObject.SetActive(!Intent.InitAsCompleted);
            eventIdText.text = GetFormattedTournamentId(data.TournamentId);
            // The id is shown when there is no template, or when play-again data is present.
            eventIdText.gameObject.SetActive(Intent.TournamentTemplate == null || Intent.PlayAgainData != null);

            replayCounter.Init(Intent.ReplayData);
            // A null ReplayData counts as no replay for both the banner and the viewport offset.
            replayBanner.SetActive(Intent.ReplayData?.IsReplayAvailable ?? false);
            scrollRect.viewport.offsetMax = new Vector2(scrollRect.viewport.offsetMax.x,
                Intent.ReplayData?.IsReplayAvailable ?? false ? defaultScrollTopOffset + replayScrollTopOffset : defaultScrollTopOffset);

            // Ad tournaments skip booster setup, so trBooster keeps the state ResetState gave it.
            if (!Intent.IsAdTournament)
            {
                trBooster.Initialize(Intent.TRResultsData,
                    Intent.TRBoosterEndAt,
                    Intent.TRPoints,
                    Intent.StartedWhileBooster,
                    Intent.CancellationToken);
            }

            // Only the first Cash or BonusCash entry of each list is compared.
            var entryFeeCash = Intent.TournamentTemplate?.EntryFees?.FirstOrDefault(dto =>
                dto.CurrencyType is CurrencyType.Cash or CurrencyType.BonusCash);
            var saleEntryFeeCash = Intent.TournamentTemplate?.SaleEntryFees?.FirstOrDefault(dto =>
                dto.CurrencyType is CurrencyType.Cash or CurrencyType.BonusCash);
            // The sale price needs a sale-enabled template and a cash entry in both the regular
            // and the sale fee lists; otherwise the plain fee text is used.
            var showSaleEntryFee =
                Intent.TournamentTemplate is { IsSaleAvailable: true } &&
                entryFeeCash != null &&
                saleEntryFeeCash != null;
            
            entryFeeText.gameObject.SetActive(!showSaleEntryFee);
            entryFeeSaleTextParent.gameObject.SetActive(showSaleEntryFee);
            
            saleParent.gameObject.SetActive(showSaleEntryFee);
            
            if (showSaleEntryFee)
            {
                entryFeeSaleText.SetEntryFeeSaleAmount(entryFeeCash, saleEntryFeeCash, "Entry Fee");
                saleText.text = entryFeeSaleText.GetSalePercent(entryFeeCash, saleEntryFeeCash);
            }
            else
            {
                var entryFees = Intent.TournamentTemplate?.EntryFees;
                // Replay fees replace the template's fees only when replay is enabled and replay
                // data exists.
                if (Intent.ReplayData != null && Intent.EnableReplay)
                {
                    entryFees = Intent.ReplayData.EntryFees.ToList();
                }
                
                // With no fees the entryFee object stays hidden from ResetState. Example: two fees
                // give "Entry Fee A + B", each part formatted for its currency.
                if (!entryFees.IsNullOrEmpty())
                {
                    entryFeeText.autoSizeTextContainer = true;
                    entryFeeText.text = "Entry Fee " + string.Join(" + ",
                        entryFees!.Select(dto => dto.CurrencyType.GetHumanizedBalanceAmountText(dto.Balance)));

                    entryFee.SetActive(true);
                }
            }

            // Only the first play-again reward is passed to the streak item.
            if (Intent.PlayAgainData != null && !Intent.IsAdTournament && !Intent.EnableContinue)
            {
                streakBonusProgressItem.Initialize(Intent.PlayAgainData.Rewards.FirstOrDefault(),
                    Intent.PlayAgainData.ProgressCountGames, Intent.PlayAgainData.CountGames);
            }

            // -1 participants means unlimited, so the row count follows Top; e.g. 3 users give 3
            // rows.
            var numberOfElements = data.Settings.NumberOfParticipants == InfiniteNumbersOfPlayersValue
                ? data.Top.Count
                : data.Settings.NumberOfParticipants;

            var selfElementSet = false;
            // The first pass (i = 0, when Top is non-empty) adds every ordered user and advances i
            // once per user inside the body; later passes add only searching placeholders.
            // Example: 5 participants and 3 users give 3 rows with i = 3, then placeholders at i =
            // 3 and 4, for 5 rows in all. With -1 participants the break below fires right after
            // the users, so no placeholders appear.
            for (var i = 0; i < numberOfElements; i++)
            {
                if (data.Top.Count > i)
                {
                    // Completed boards sort by Rank; pending ones put users whose session is not
                    // InProgress first, since false sorts before true, and OrderBy's stability
                    // keeps the incoming order within each group.
                    _orderedUsers = Intent.InitAsCompleted
                        ? data.Top.OrderBy(tu => tu.Rank)
                        : data.Top.OrderBy(tu => tu.GameSessionStatus == GameSessionStatus.InProgress);

                    foreach (var tournamentUser in _orderedUsers)
                    {
                        // Setup elements
                        var element = Instantiate(leaderboardItemPrefab, scrollRect.content);
                        element.gameObject.SetActive(true);

                        // The player is matched by UserId, not by rank.
                        var isSelf = tournamentUser.User.UserId == data.Self.User.UserId;
                        // Null when no reward is defined for this rank.
                        var reward = data.Settings.Rewards.FirstOrDefault(r => r.Rank == tournamentUser.Rank);
                        // A rank counts as tied when more than one user in Top shares the same
                        // TiedRank.
                        var isTiedRank = data.Top.FindAll(r => r.TiedRank == tournamentUser.TiedRank).Count > 1;

                        element.Initialize(tournamentUser, reward, isSelf, Intent.InitAsCompleted,
                            Intent.IsUnlimitedTournament, isTiedRank, Intent.CancellationToken);

                        if (isSelf)
                        {
                            selfElementSet = true;
                            SetupCurrentUserItem(tournamentUser, reward, isTiedRank);
                        }

                        i++;
                    }
                }

                // Comparing with NumberOfParticipants rather than numberOfElements is what stops
                // the -1 case here.
                if (i >= data.Settings.NumberOfParticipants)
                {
                    break;
                }

                Instantiate(leaderboardItemSearchingPrefab, scrollRect.content);
            }

            // When the player is not in Top, their row is appended after all others, placeholders
            // included, and still feeds the pinned item.
            if (!selfElementSet)
            {
                var element = Instantiate(leaderboardItemPrefab, scrollRect.content);
                element.gameObject.SetActive(true);

                var reward = data.Settings.Rewards.FirstOrDefault(r => r.Rank == data.Self.Rank);
                var isTiedRank = data.Top.FindAll(r => r.TiedRank == data.Self.TiedRank).Count > 1;
                element.Initialize(data.Self, reward, true, Intent.InitAsCompleted,
                    Intent.IsUnlimitedTournament, isTiedRank, Intent.CancellationToken);

                SetupCurrentUserItem(data.Self, reward, isTiedRank);
            }
        }

        public void AnimateBooster(CancellationToken ct)
        {
            // The returned task is not awaited here; cancellation goes through ct.
            trBooster.AnimateProgress(ct).FireAndForget();
        }
        
        protected string GetFormattedTournamentId(string eventId)
        {
            // Keeps the first 8 characters, so the id must be at least that long or Substring
            // throws ArgumentOutOfRangeException. Example: "abcdef123456" gives "Event ID:
            // abcdef12".
            eventId = eventId.Substring(0, EventIdDisplayLength);
            return (string.Format(EventId, eventId));
        }
        #endregion

        #region Animations

        public void InitializeSelfElement()
        {
            // Forces a layout pass so content.rect.height includes the rows instantiated in
            // Initialize before CalculatePositions reads it.
            Canvas.ForceUpdateCanvases();
            CalculatePositions();
            // Sets the pinned item's visibility for the current scroll position without waiting
            // for a scroll.
            ScrollRectOnValueChanged(Vector2.zero);
            // Layout is switched off after measuring; ResetState turns it back on for the next
            // use.
            layoutGroup.enabled = false;
            contentSizeFitter.enabled = false;
        }


        public async Task ShowStreaksSliderAnimation()
        {
            await streakBonusProgressItem.AnimateSlider();
        }

        public void OnStreakCompleted(bool isStreakActive)
        {
            // An active streak only clears the progress; an ended one resets the whole item.
            if (isStreakActive)
            {
                streakBonusProgressItem.ClearProgress();
            }
            else
            {
                streakBonusProgressItem.ResetState();
            }
        }

        public void ResetStreakBonusProgressItem()
        {
            streakBonusProgressItem.ResetState();
        }
        #endregion

        public void UpdateTimerText(string timerText)
        {
            // The timer stays hidden from ResetState until the first update arrives.
            timer.SetActive(true);
            this.timerText.text = timerText;
        }

        private void CalculatePositions()
        {
            // Same row count rule as Initialize, including the -1 case.
            var numberOfElements = Intent.Data.Settings.NumberOfParticipants == InfiniteNumbersOfPlayersValue
                ? Intent.Data.Top.Count
                : Intent.Data.Settings.NumberOfParticipants;

            int playerLeaderboardPosition;
            // If the player ranks below the last ordered user, the index falls back to that user's
            // row. Example: Top ranks 1 to 10 and self rank 25 give index 9; self rank 4 gives
            // index 3.
            if (_orderedUsers != null && _orderedUsers.Any() && Intent.Data.Self.Rank > _orderedUsers.Last().Rank)
            {
                playerLeaderboardPosition = _orderedUsers.Last().Rank - 1;
            }
            else
            {
                playerLeaderboardPosition = Intent.Data.Self.Rank - 1;
            }

            // Example: 5 rows, spacing 10, padding 20 top and 20 bottom give 40 + 20 + 20 = 80.
            var paddingHeight = (numberOfElements - 1) *
                                layoutGroup.spacing +
                                layoutGroup.padding.top +
                                layoutGroup.padding.bottom;
            // Assumes all rows share one height; with content height 1000 and the example above,
            // (1000 - 80) / 5 = 184.
            var elementHeight = (scrollRect.content.rect.height - paddingHeight) / numberOfElements;

            // Continuing the example, index 3 gives 20 + 3 * 184 + 3 * 10 = 602.
            _elementTopPos = layoutGroup.padding.top
                             + playerLeaderboardPosition * elementHeight
                             + playerLeaderboardPosition * layoutGroup.spacing;

            // A row whose top lies within the first viewport height is visible at the starting
            // scroll, so no checking is needed.
            _shouldCheckScrollPosition = scrollRect.viewport.rect.height < _elementTopPos;
        }

        #region Events

        private void ScrollRectOnValueChanged(Vector2 pos)
        {
            if (_shouldCheckScrollPosition)
            {
                // For content anchored at the top, this y grows as the list scrolls down.
                var scrollPos = scrollRect.content.anchoredPosition.y;
                var distanceBetweenTopEdgeToLastElement = scrollPos - _elementTopPos;

                // Example with viewport 500 and row top 602: scroll 0 gives 602, so the item is
                // shown; scroll 200 gives 402, hidden; scroll 1200 gives 598, shown again once the
                // row has passed above.
                var isSelfElementOutOfView = scrollRect.viewport.rect.height < Mathf.Abs(distanceBetweenTopEdgeToLastElement);

                currentUserItem.gameObject.SetActive(isSelfElementOutOfView);
            }
        }

        private void SetupCurrentUserItem(TournamentUser userData, Reward reward, bool isTiedRank)
        {
            // The pinned item always marks its row as the player's own.
            currentUserItem.Initialize(userData, reward, true, Intent.InitAsCompleted, Intent.IsUnlimitedTournament,
                isTiedRank, Intent.CancellationToken);
        }

        #region Buttons

        /// <summary>
        /// Each button handler only raises its matching event; subscribers decide what happens.
        /// </summary>
        private void OnCloseClicked()
        {
            CloseClicked();
        }

        private void OnContinueClicked()
        {
            ContinueClicked();
        }

        private void OnCollectClicked()
        {
            CollectClicked();
        }

        private void OnPlayAgainClicked()
        {
            PlayAgainClicked();
        }

        private void OnInfoClicked()
        {
            InfoClicked();
        }

        private void OnReplayClicked()
        {
            ReplayClicked();
        }

        #endregion

        #endregion
    }
}
