/*
 * Builds a scrollable leaderboard of participant rows for several popups, plus a pinned row for
 * the current user that appears only when the user's own row is out of view. Initialize
 * instantiates one row per ordered participant, matches each to a reward by rank or falls back to
 * the consolation reward, and sets up the pinned row. InitializeSelfElement must run after
 * Initialize: it forces a layout pass, measures the row height and the user's row position, then
 * freezes the layout. ShowTooltip shows a row's tooltip for four seconds behind an input blocker.
 * ResetState destroys the rows and unfreezes the layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Navigation;
using IxbeLor.TrophyRoyale.Communication;
using IxbeLor.TrophyRoyale.UI;
using IxbeLor.Tournaments.Data;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.TrophyRoyale.Views
{
    public class TrophyRoyalePopupsBaseView<TViewIntent> : NavView<TViewIntent> where TViewIntent : TrophyRoyaleBaseViewIntent, new()
    {
        public event Action InputBlockerClicked = () => { };

        /// <summary>
        /// When the top list has more rows than this, pinned-row checks run wherever the user's row
        /// sits.
        /// </summary>
        private const int CountOfDisplayedItemsAtOnce = 5;

        [Header("ScrollView")]
        [SerializeField]
        private ScrollRect scrollRect;

        [SerializeField]
        private VerticalLayoutGroup layoutGroup;

        [SerializeField]
        private ContentSizeFitter contentSizeFitter;

        [SerializeField]
        private global::IxbeLor.TrophyRoyale.UI.TrophyRoyaleItem currentUserItem;
        
        [SerializeField]
        private global::IxbeLor.TrophyRoyale.UI.TrophyRoyaleItem trophyRoyaleItemPrefab;

        [SerializeField]
        private Button inputBlockerButton;
        
        /// <summary>
        /// Holds the rows in creation order followed by currentUserItem. ShowTooltip indexes this
        /// list by item id.
        /// </summary>
        private List<global::IxbeLor.TrophyRoyale.UI.TrophyRoyaleItem> _trophyRoyaleItems = new List<global::IxbeLor.TrophyRoyale.UI.TrophyRoyaleItem>();

        /// <summary>
        /// Set by CalculatePositions and read on every scroll change.
        /// </summary>
        private float _elementHeight;
        private float _elementTopPos;
        private bool _shouldCheckScrollPosition;

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            scrollRect.onValueChanged.AddListener(ScrollRectOnValueChanged);
            inputBlockerButton.onClick.AddListener(OnInputBlockerButtonCliсked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            scrollRect.onValueChanged.RemoveListener(ScrollRectOnValueChanged);
            inputBlockerButton.onClick.RemoveListener(OnInputBlockerButtonCliсked);
        }

        public override void ResetState()
        {
            layoutGroup.enabled = true;
            contentSizeFitter.enabled = true;
            currentUserItem.ResetState();

            _trophyRoyaleItems.Clear();
            // A value of 1 returns the content to its top.
            scrollRect.verticalNormalizedPosition = 1;

            // Children are deactivated first because Destroy takes effect only at the end of the
            // frame, and this makes them vanish immediately.
            foreach (Transform child in scrollRect.content)
            {
                var go = child.gameObject;
                go.SetActive(false);
                Destroy(go);
            }
        }

        public override void Initialize()
        {
            var isSelfInTop = false;
            for (var rank = 0; rank < Intent.Top.Count; rank++)
            {
                if (Intent.Top.Count <= rank)
                {
                    continue;
                }

                foreach (var participant in Intent.OrderedParticipants)
                {
                    // Rows are parented to the scroll content so the vertical layout group stacks
                    // them.
                    var trophyRoyaleItem = Instantiate(trophyRoyaleItemPrefab, scrollRect.content);
                    trophyRoyaleItem.gameObject.SetActive(true);
                    // Matches by user id, so the self row is found whatever its rank.
                    var isSelf = participant.User.UserId == Intent.Self.User.UserId;
                    // A participant whose rank has no entry in Settings.Rewards gets the
                    // consolation reward and is flagged as a consolation prize.
                    var reward =
                        Intent.Settings.Rewards.FirstOrDefault(r => r.Rank == participant.Rank);
                    var isConsolationPrize = reward == null;
                    if (isConsolationPrize)
                    {
                        reward = Intent.ConsolationReward;
                    }

                    trophyRoyaleItem.Initialize(participant, reward, isSelf, isConsolationPrize, rank,
                        Intent.CancellationToken);
                    if (isSelf)
                    {
                        isSelfInTop = true;
                        // The pinned row copies the self row's data and takes Top.Count as its id.
                        // That id is its index in _trophyRoyaleItems when one row was created per
                        // top entry.
                        SetupCurrentUserItem(participant, reward, isConsolationPrize, Intent.Top.Count);
                    }

                    _trophyRoyaleItems.Add(trophyRoyaleItem);
                    // Within a pass, rank advances with each created row, so each row's id matches
                    // its index in _trophyRoyaleItems.
                    rank++;
                }
            }

            if (!isSelfInTop)
            {
                // A user matched by no listed participant is shown in the pinned row with the
                // consolation reward.
                SetupCurrentUserItem(Intent.Self, Intent.ConsolationReward, true, Intent.Top.Count);
            }

            _trophyRoyaleItems.Add(currentUserItem);
        }

        public void InitializeSelfElement()
        {
            // Forces a layout pass so the content and viewport rects hold real sizes before they
            // are measured.
            Canvas.ForceUpdateCanvases();
            CalculatePositions();
            ScrollRectOnValueChanged(Vector2.zero);
            // Disabling the layout group and size fitter freezes row positions; ResetState turns
            // both back on.
            layoutGroup.enabled = false;
            contentSizeFitter.enabled = false;
        }

        private void CalculatePositions()
        {
            var top = Intent.Top.Count;
            var playerRank = Intent.Self.Rank - 1;

            // For example, with 10 rows, spacing 10, padding 20 top and bottom, and content height
            // 1030, the non-row space is 9*10 + 40 = 130, so each row is (1030 - 130) / 10 = 90
            // tall.
            var spacing = (top - 1) * layoutGroup.spacing + layoutGroup.padding.top + layoutGroup.padding.bottom;
            _elementHeight = (scrollRect.content.rect.height - spacing) / top;
            // Continuing the example, Self.Rank 7 gives playerRank 6 and a row top of 20 + 6*90 +
            // 6*10 = 620.
            _elementTopPos = layoutGroup.padding.top + playerRank * _elementHeight + playerRank * layoutGroup.spacing;
            var isSelfBelowViewport = scrollRect.viewport.rect.height < _elementTopPos;
            // With a viewport 500 tall, 620 lies below it, so the checks are enabled.
            _shouldCheckScrollPosition = isSelfBelowViewport || top > CountOfDisplayedItemsAtOnce;
        }

        private void ScrollRectOnValueChanged(Vector2 pos)
        {
            if (!_shouldCheckScrollPosition)
            {
                return;
            }

            // The offset between the current scroll position and the user's row top; pos is
            // ignored.
            var normalizedValue = scrollRect.content.anchoredPosition.y - _elementTopPos;
            // With a row top of 620 and a row height of 90: at offset 0 the distance of 620
            // exceeds 500, so the pinned row shows. At 300 the pinned row hides. Past 710 the
            // user's row has been scrolled beyond, so the pinned row shows again.
            var needToActivateCurrentScrollElement = scrollRect.viewport.rect.height < Mathf.Abs(normalizedValue) ||
                                                     scrollRect.content.anchoredPosition.y >
                                                     _elementHeight + _elementTopPos;
            currentUserItem.gameObject.SetActive(needToActivateCurrentScrollElement);
        }
        
        private void OnInputBlockerButtonCliсked()
        {
            // Toggles the blocker rather than only hiding it, then raises InputBlockerClicked.
            inputBlockerButton.gameObject.SetActive(!inputBlockerButton.gameObject.activeSelf);
            InputBlockerClicked();
        }

        public async void ShowTooltip(CancellationToken ct, int itemId)
        {
            try
            {
                // The blocker stays up for as long as the tooltip is visible.
                inputBlockerButton.gameObject.SetActive(true);
                _trophyRoyaleItems[itemId].ChangeTooltipState();
                // Waits four seconds. Cancelling ct throws out of the delay and into the
                // cancellation handler.
                await Task.Delay(4000, ct);
                if (!ct.IsCancellationRequested)
                {
                    inputBlockerButton.gameObject.SetActive(false);
                    _trophyRoyaleItems[itemId].ChangeTooltipState();
                }
            }
            catch (OperationCanceledException e)
            {
                // On cancellation the blocker is hidden and ChangeTooltipState is called a second
                // time, as on the normal path.
                inputBlockerButton.gameObject.SetActive(false);
                _trophyRoyaleItems[itemId].ChangeTooltipState();
                if (!Application.isPlaying)
                {
                    Debug.LogError($"Trying to hide input blocked in dead application {e.Message}");
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                // Other errors are logged and rethrown. Because the method is async void, they
                // surface on the calling context.
                throw;
            }
        }

        private void SetupCurrentUserItem(TrophyRoyaleResultsResponse.TrophyRoyaleParticipantData userData,
            TrophyRoyaleResultsResponse.RewardData reward,
            bool isConsolationPrize, int itemId)
        {
            currentUserItem.Initialize(userData, reward, true, isConsolationPrize,
                itemId, Intent.CancellationToken);
        }
    }

    /// <summary>
    /// Closes the generic type over TrophyRoyaleBaseViewIntent so popups can derive from it without
    /// a type argument.
    /// </summary>
    public class TrophyRoyalePopupsBaseView : TrophyRoyalePopupsBaseView<TrophyRoyaleBaseViewIntent>
    {
    }
}
