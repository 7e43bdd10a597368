/*
 * Displays one tournament result row in a recycled vertical list. Initialize copies a view model's
 * name, player count, time-since-finish status, place badge, prize and optional background image
 * into the UI. It also remembers the element index, section name and finish time. ReInitialize and
 * UpdatePlayersCount apply only when their index and section match that remembered pair, so a row
 * reused for other data ignores updates aimed at its former contents. Button handlers raise events
 * carrying the remembered index and the DataIndex set by the list, and a present finish time is
 * what marks the tournament as completed.
 */
using IxbeLor.Core.UI;
using IxbeLor.HomeScreen.Results.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Tournaments.Communication;
using IxbeLor.Tournaments.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DynamicVerticalScrollRect = IxbeLor.Core.UI.DynamicVerticalScrollRect;

namespace IxbeLor.HomeScreen.Results.UI
{
    /// <summary>
    /// Implements the scroll rect's item interface so the list can fetch the GameObject and reset
    /// the row; DataIndex is assigned from outside.
    /// </summary>
    public class ResultElement : MonoBehaviour, DynamicVerticalScrollRect.IDynamicScrollRectItem
    {
        private const string StatusOngoing = "Ongoing";
        /// <summary>
        /// Each {0} receives a single TimeSpan component such as Minutes or Hours, not a total.
        /// </summary>
        private const string StatusMinutes = "{0}m ago";
        private const string StatusHours = "{0}h ago";
        private const string StatusDays = "{0}d ago";
        private const string StatusPlayersCompleted = "{0} Players";
        private const string StatusPlayersOngoing = "{0}/{1} Players";
        private const string StatusPlayersUnlimited = "{0} Players";

        /// <summary>
        /// Positions in textColours, so the array must hold at least four gradients in this order
        /// (white, gold, silver, bronze), or GetGradientForRank indexes past its end.
        /// </summary>
        private const int WhiteGradientIndex = 0;
        private const int GoldGradientIndex = 1;
        private const int SilverGradientIndex = 2;
        private const int BronzeGradientIndex = 3;
        /// <summary>
        /// A max-player value that GetPlayersText treats as having no cap.
        /// </summary>
        private const int InfiniteNumbersOfPlayersValue = -1;

        [Header("Main view")]
        [SerializeField] private TextMeshProUGUI titleText;
        [SerializeField] private TextMeshProUGUI playersText;
        [SerializeField] private TextMeshProUGUI statusText;
        [SerializeField] private Button leaderboardButton;
        [SerializeField] private ResultElementPlaceView placeView;
        [SerializeField] private ResultElementPrizeView prizeView;
        [Header("Place background image (optional)")]
        [SerializeField] private WebImageComponent placeBackgroundImage;
        [Header("Text Colours")]
        [SerializeField] private TMPro.TMP_ColorGradient[] textColours;

        /// <summary>
        /// Identity of the row's current content, compared against incoming calls in
        /// UpdatePlayersCount and ReInitialize.
        /// </summary>
        private int _elementIndex;
        private string _sectionName;
        /// <summary>
        /// Null while the tournament is running; kept so UpdatePlayersCount picks the same
        /// player-count format as Initialize did.
        /// </summary>
        private System.DateTime? _finishedAt;

        public int DataIndex { get; set; }

        /// <summary>
        /// Both events start with an empty handler, so they can be invoked without a null check;
        /// their arguments are the element index and DataIndex.
        /// </summary>
        public event System.Action<int, int> LeaderboardButtonClicked = (a, b) => { };
        public event System.Action<int, int> CollectButtonClicked = (a, b) => { };

        public void UpdatePlayersCount(int elementIndex, int currentPlayerAmount, int maxPlayersAmount,
            string sectionName)
        {
            // A pooled row may now show another entry, so an update for a different index or
            // section is dropped.
            if (_elementIndex != elementIndex || _sectionName != sectionName)
            {
                return;
            }

            playersText.text = GetPlayersText(maxPlayersAmount, currentPlayerAmount, _finishedAt);
        }

        public void Initialize(int elementIndex, string sectionName, ResultElementViewModel vm)
        {
            _elementIndex = elementIndex;
            _sectionName = sectionName;
            _finishedAt = vm.FinishedAt;
            
            titleText.text = vm.Name;
            playersText.text = GetPlayersText(vm.PlayersAmount, vm.CurrentPlayersAmount, _finishedAt);
            statusText.text = GetStatusText(vm.GetTimeSinceFinish);
            // Whether a finish time exists is passed as the completed flag, and GetGradientForRank
            // is handed over so the place view can colour the rank.
            placeView.Initialize(vm.UserTiedRank, vm.FinishedAt.HasValue, GetGradientForRank);
            prizeView.Initialize(vm);
            
            if (placeBackgroundImage != null)
            {
                // The image load is not awaited, so Initialize returns before the picture arrives.
                placeBackgroundImage.SetWebImageAsync(vm.BackgroundImage).FireAndForget();
            }
        }

        public void ReInitialize(int elementIndex, string sectionName, ResultElementViewModel vm)
        {
            if (_elementIndex == elementIndex && _sectionName == sectionName)
            {
                Initialize(elementIndex, sectionName, vm);
            }
        }

        public void OnLeaderboardButtonClicked()
        {
            LeaderboardButtonClicked.Invoke(_elementIndex, DataIndex);
        }

        public void OnCollectButtonClicked()
        {
            CollectButtonClicked.Invoke(_elementIndex, DataIndex);
        }

        public GameObject GameObject()
        {
            return gameObject;
        }

        public void ResetItem()
        {
            // Only DataIndex is cleared to -1; the remembered index and section stay until the
            // next Initialize.
            DataIndex = -1;
        }

        private TMPro.TMP_ColorGradient GetGradientForRank(int userRank, bool tournamentCompleted)
        {
            // Before completion every rank is white. Examples: rank 1 while running is white, rank
            // 1 finished is gold, and rank 7 finished is white.
            if (!tournamentCompleted)
            {
                return textColours[WhiteGradientIndex];
            }

            return userRank switch
            {
                1 => textColours[GoldGradientIndex],
                2 => textColours[SilverGradientIndex],
                3 => textColours[BronzeGradientIndex],
                _ => textColours[WhiteGradientIndex]
            };
        }

        private string GetStatusText(System.TimeSpan? timeSinceFinish)
        {
            if (!timeSinceFinish.HasValue)
            {
                return StatusOngoing;
            }

            var ts = timeSinceFinish.Value;
            // Cases follow the total duration. Twenty seconds gives Minutes 0, clamped to "1m
            // ago"; 5h30m gives "5h ago"; 3 days 4 hours gives "3d ago".
            if (ts.TotalHours < 1)
            {
                return string.Format(StatusMinutes,
                    UnityEngine.Mathf.Clamp(ts.Minutes, 1, 59)); // Clamp because "m" means minutes.
            }

            if (ts.TotalDays < 1)
            {
                return string.Format(StatusHours, ts.Hours);
            }

            return string.Format(StatusDays, ts.Days);
        }

        private string GetPlayersText(int playersAmount, int currentPlayerAmount, System.DateTime? finishedAt)
        {
            // Examples: a max of -1 with 37 current players gives "37 Players". A finished
            // tournament with a max of 50 gives "50 Players" whatever the current count. A running
            // one with 12 of 50 gives "12/50 Players".
            if (playersAmount == InfiniteNumbersOfPlayersValue)
            {
                // If numbers of possible players are infinite we show only current amount of players.

                return string.Format(StatusPlayersUnlimited, currentPlayerAmount);
            }

            if (finishedAt.HasValue)
            {
                return string.Format(StatusPlayersCompleted, playersAmount);
            }

            return string.Format(StatusPlayersOngoing, currentPlayerAmount, playersAmount);
        }
    }
}
