/*
 * Shows a short horizontal strip of leaderboard rows after a booster win and animates the user's
 * climb from their old place to their new one. Initialize works out the old and new indices,
 * builds row models with the user put back at the old place, and creates the rows. AnimateProgress
 * then counts the points up, scrolls the strip, slides the user's row past the players it
 * overtakes and plays a bounce. Rows are driven through three private events, and each overtaken
 * row raises RankChangedOnMove, which improves the user's shown rank. Initialize does not clear
 * earlier rows, so ResetState comes first when the view is reused.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.UI;
using IxbeLor.Core.Utils;
using IxbeLor.CurrencyAnimation.UI;
using IxbeLor.TrophyRoyale.Communication;
using IxbeLor.TrophyRoyale.Data;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Leaderboard.UI
{
    public class LeaderboardTRBooster : ApplyStepController
    {
        /// <summary>
        /// Fewer rows than OnScreenElementCount never scroll, and a user outside the top list gets
        /// exactly this many rows at index MaxTopCount - 1.
        /// </summary>
        private const int OnScreenElementCount = 5;
        private const int MaxTopCount = 100;

        [Header("Animation Settings")]
        [Range(0.1f, 0.5f)]
        [SerializeField] private float unitListMoveTime = 0.25f;

        [Range(0.1f, 0.5f)]
        [SerializeField] private float unitSelfMoveTime = 0.25f;
        
        /// <summary>
        /// Added once for each row past the fifth, up to four times, to the scroll time.
        /// </summary>
        [Range(0.05f, 0.5f)]
        [SerializeField] private float additionalUnitListMoveTime = 0.075f;
        
        /// <summary>
        /// Added once for each overtaken row to the user's slide time.
        /// </summary>
        [Range(0.05f, 0.5f)]
        [SerializeField] private float additionalSelfListMoveTime = 0.075f;
        
        /// <summary>
        /// Multiplied by the number of whole groups of five rows in the scroll time.
        /// </summary>
        [Range(0.05f, 0.25f)]
        [SerializeField] private float perScreenElementsLimitTime = 0.1f;

        [SerializeField]
        private TimerView timerView = null!;
        [SerializeField]
        private LeaderboardTRBoosterItem itemPrefab = null!;
        [SerializeField]
        private HorizontalLayoutGroup layoutGroup = null!;
        [SerializeField]
        private RectTransform layoutGroupRT = null!;
        [SerializeField]
        private LeaderboardTRBoosterPointsAnimation pointsAnimation = null!;

        /// <summary>
        /// _items is in the layout group's child order, and _selfItem is the user's row among them.
        /// </summary>
        private List<LeaderboardTRBoosterItem>? _items;
        private LeaderboardTRBoosterItem? _selfItem;

        private int _pointsToAdd = 0;
        private int _prevPoints = 0;
        /// <summary>
        /// _startIndex and _finalIndex are the user's old and new index in Top. _distanceToMove is
        /// first the total scroll and is then reused for the slide.
        /// </summary>
        private int _startIndex = 0;
        private int _finalIndex = 0;
        private int _itemsCount = 0;

        private bool _needToMove = false;
        private bool _needToMoveList = false;
        private bool _needToMoveUser = false;
        private bool _isOutsideTop = false;

        private float _unitMovementDistance = 0f;
        private float _distanceToMove = 0f;

        /// <summary>
        /// Starting each event with an empty handler lets it be raised without a null check.
        /// </summary>
        private event Action<float> ListPositionChanged = _ => { };
        private event Action ListMoveFinished = () => { };
        private event Action<float> SelfPositionChanged = _ => { };

        private void OnDisable()
        {
            DisableTimerView();
        }

        public void ResetState()
        {
            _pointsToAdd = 0;
            _prevPoints = 0;
            _startIndex = 0;
            _finalIndex = 0;
            _itemsCount = 0;

            _needToMove = false;
            _needToMoveList = false;
            _needToMoveUser = false;
            _isOutsideTop = false;

            _unitMovementDistance = 0f;
            _distanceToMove = 0f;

            pointsAnimation.ResetState();
            
            DisableTimerView();
            gameObject.SetActive(false);

            if (!_items.IsNullOrEmpty())
            {
                // The scroll moved the user's content out of its row, so it is put back first to
                // be destroyed with the row. Removing handlers that were never added has no
                // effect.
                _selfItem!.ContentParentRT.SetParent(_selfItem.transform);

                foreach (var item in _items!)
                {
                    ListPositionChanged -= item.OnListMove;
                    ListMoveFinished -= item.OnListMoveFinished;
                    SelfPositionChanged -= item.OnSelfMove;
                    item.RankChangedOnMove -= OnRankChangedOnMove;

                    Destroy(item.gameObject);
                }

                _items = null;
                _selfItem = null;

                // Undoes the scroll offset.
                layoutGroupRT.anchoredPosition = Vector2.zero;
            }
        }

        public void Initialize(TrophyRoyaleResultsResponse.CommonData trResultsData, DateTime endAt, int trPointsToAdd, bool startedWhileBooster, CancellationToken ct)
        {
            // Nothing is shown when the booster has already ended, unless the view was opened
            // while it was active. Nothing is shown either when there are no results.
            if (!startedWhileBooster && endAt <= DateTime.UtcNow)
            {
                return;
            }

            if (trResultsData == null)
            {
                return;
            }

            timerView.Init(endAt);

            _pointsToAdd = trPointsToAdd;
            // Self.Score already includes the win, so 140 with 25 added gives an old score of 115.
            _prevPoints = trResultsData.Self.Score - trPointsToAdd;

            // Item setup reads the indices, row count and flags computed here, so this call must
            // come first.
            CalculateListUpdateDataData(trResultsData);
            InitializeListItems(trResultsData, ct);

            gameObject.SetActive(true);
        }

        /// <summary>
        /// Cancellation is logged and swallowed, so awaiting callers finish normally.
        /// </summary>
        public async Task AnimateProgress(CancellationToken ct)
        {
            try
            {
                await AnimatePoints(ct);
                await AnimateTRResults(ct);
            }
            catch (OperationCanceledException exception)
            {
                Debug.Log($"LeaderboardTRBooster cancelled animation : {exception.Message}");
            }
        }

        private async Task AnimatePoints(CancellationToken ct)
        {
            if (_pointsToAdd > 0)
            {
                pointsAnimation.Initialize(this, _pointsToAdd);

                await pointsAnimation.ShowWinPointsAnimation(ct);
            }
        }

        private async Task AnimateTRResults(CancellationToken ct)
        {
            if (_needToMoveList)
            {
                // Under the layout group's parent the user's content stays still on screen while
                // the group scrolls underneath it.
                _selfItem!.ContentParentRT.SetParent(layoutGroup.transform.parent);

                // With 11 rows and the default settings: 11/5 is the integer 2, so the time is
                // 2*0.1 + 0.25 + clamp(5,0,4)*0.075 = 0.75 s.
                await TaskHelper.ProgressInTime(_itemsCount / 5 * perScreenElementsLimitTime + unitListMoveTime + Mathf.Clamp(_itemsCount - 1 - 5, 0, 4) * additionalUnitListMoveTime,
                    performTimeLimit =>
                    {
                        // The group moves left by the same value that each listening row compares
                        // against its own window.
                        float moveValue = _distanceToMove * performTimeLimit;

                        layoutGroupRT.anchoredPosition = new Vector2(-moveValue, 0f);

                        ListPositionChanged(moveValue);
                        _selfItem!.NotifySelf(moveValue);
                    }, true, ct);

                ListMoveFinished();
            }

            if (_needToMoveUser)
            {
                Vector2 selfStartPos = _selfItem!.ContentParentRT.anchoredPosition;

                // After the loop, itemsScrolled is one more than the number of overtaken rows.
                int itemsScrolled = 1;
                _distanceToMove = 0f;
                // After a scroll the user's row is treated as if its old index were 4, the last
                // slot on screen. Otherwise its real old index is used.
                int fromIndex = _needToMoveList ? 4 : _startIndex;

                // Without a scroll, the user's tilt follows the first unit of its slide. After a
                // scroll it keeps its earlier window and is not tilted here.
                if (!_needToMoveList)
                {
                    _selfItem.SetMoveLimitValues(selfStartPos.x + (itemsScrolled - 1) * _unitMovementDistance, selfStartPos.x + itemsScrolled * _unitMovementDistance);
                }

                // Overtaken rows sit from itemsCount - fromIndex to itemsCount - finalIndex - 1.
                // For example, with 5 rows, old index 3 and new index 1, rows 2 and 3 each get the
                // next unit-wide window of the slide.
                for (int i = _itemsCount - fromIndex; i < _itemsCount - _finalIndex; i++)
                {
                    _distanceToMove += _unitMovementDistance;

                    var currentItem = _items![i];
                    currentItem.SetMoveLimitValues(selfStartPos.x + (itemsScrolled - 1) * _unitMovementDistance, selfStartPos.x + itemsScrolled * _unitMovementDistance);
                    currentItem.RankChangedOnMove += OnRankChangedOnMove;
                    SelfPositionChanged += currentItem.OnSelfMove;

                    itemsScrolled++;
                }

                // Two overtaken rows give 0.25 + 2*0.075 = 0.4 s with the defaults.
                await TaskHelper.ProgressInTime(unitSelfMoveTime + (itemsScrolled - 1) * additionalSelfListMoveTime,
                    performTimeLimit =>
                    {
                        var currentListMoveValue = selfStartPos.x + _distanceToMove * performTimeLimit;

                        _selfItem.ContentParentRT.anchoredPosition = new Vector2(currentListMoveValue, selfStartPos.y);

                        SelfPositionChanged(currentListMoveValue);
                        if (!_needToMoveList)
                        {
                            _selfItem.NotifySelf(currentListMoveValue);
                        }
                    }, true, ct);
            }

            if (_needToMove)
            {
                await _selfItem!.PlayBounceAnimation();
            }
        }

        /// <summary>
        /// Scores 50, 40, 30, 20, 10 with the user at index 1 on 40 after gaining 25 give an old
        /// score of 15. The old index is 3, the first row from the bottom with at least 15, so the
        /// count is 3 - 1 + 1 + 1 = 4, raised to 5: the list does not scroll but the user slides.
        /// </summary>
        private void CalculateListUpdateDataData(TrophyRoyaleResultsResponse.CommonData trResultsData)
        {
            _finalIndex = trResultsData.Top.FindIndex(t => t.User.UserId == trResultsData.Self.User.UserId);

            if (_finalIndex < 0)
            {
                _isOutsideTop = true;

                _finalIndex = _startIndex = MaxTopCount - 1;
                _itemsCount = OnScreenElementCount;
            }
            else
            {
                _startIndex = _finalIndex;

                // Scanning from the end finds the lowest place still holding at least the old
                // score, so ties put the user below equal scores.
                for (int i = trResultsData.Top.Count - 1; i >= 0; i--)
                {
                    if (trResultsData.Top[i].Score >= _prevPoints)
                    {
                        _startIndex = i;
                        break;
                    }
                }

                // The count covers the old to new index plus up to four rows above the new one.
                // Counts under five are padded to five, or to Top's length if shorter; new 0 and
                // old 10 give 11.
                _itemsCount = _startIndex - _finalIndex + Mathf.Min(_finalIndex, OnScreenElementCount - 1) + 1;
                _itemsCount = _itemsCount < OnScreenElementCount ? Mathf.Min(OnScreenElementCount, trResultsData.Top.Count) : _itemsCount;
            }

            _needToMove = _startIndex != _finalIndex;
            // The strip scrolls only with more rows than fit, and the user's row slides only when
            // its new index is among the first four.
            _needToMoveList = _needToMove && _itemsCount > OnScreenElementCount;
            _needToMoveUser = _needToMove && _finalIndex < OnScreenElementCount - 1;
        }

        private void InitializeListItems(TrophyRoyaleResultsResponse.CommonData trResultsData, CancellationToken ct)
        {
            // Rows are taken from the higher index downwards, so child order runs from lower
            // places to higher ones. With a scroll, the first row is the user's old slot.
            int trResultsIterationIndex = _needToMoveList ? _startIndex : Mathf.Max(_startIndex, _itemsCount - 1);
            // Rows 1 to maxItemIndexOnList are carried past by the scroll, for example 6 rows when
            // there are 11.
            int maxItemIndexOnList = _needToMoveList ? (_itemsCount - OnScreenElementCount) : 0;

            var models = CreateModels(trResultsData);
            _items = new List<LeaderboardTRBoosterItem>(_itemsCount);

            for (int i = 0; i < _itemsCount; i++)
            {
                var item = Instantiate(itemPrefab, layoutGroup.transform);

                var model = models[trResultsIterationIndex];
                trResultsIterationIndex--;

                item.Initialize(model, ct);

                _items.Add(item);

                if (_needToMove)
                {
                    // This is set after the first row exists and before any SetMoveLimitValues
                    // call here, so a user row at index 0 gets the real width. Spacing 10 and
                    // width 150 give 160.
                    _unitMovementDistance = layoutGroup.spacing + _items[0].ItemRT.sizeDelta.x;
                }

                if (model.IsSelf)
                {
                    _selfItem = item;
                    // _distanceToMove is still 0 here, because the user's row is either first or
                    // no row has added to it.
                    _selfItem.SetMoveLimitValues(_distanceToMove, _unitMovementDistance);
                }
                else if (_needToMoveList && i <= maxItemIndexOnList)
                {
                    // Each carried row animates between the previous row's distance and its own:
                    // row 2 with a unit of 160 moves while the scroll goes from 160 to 320. The
                    // last row leaves the full scroll length in _distanceToMove.
                    float currentMovementDistance = _unitMovementDistance * i;

                    item.SetMoveLimitValues(_distanceToMove, currentMovementDistance);

                    ListPositionChanged += item.OnListMove;
                    ListMoveFinished += item.OnListMoveFinished;
                    item.RankChangedOnMove += OnRankChangedOnMove;

                    _distanceToMove = currentMovementDistance;
                }
            }
        }

        private List<TRBoosterPlayerModel> CreateModels(TrophyRoyaleResultsResponse.CommonData trResultsData)
        {
            var result = new List<TRBoosterPlayerModel>(trResultsData.Top.Count);

            // Outside the top, Top's first entry is dropped and the user is appended with the old
            // score, so the model count stays equal to Top's.
            if (_isOutsideTop)
            {
                for (int i = 1; i < trResultsData.Top.Count; i++)
                {
                    var participant = trResultsData.Top[i];
                    result.Add(new TRBoosterPlayerModel(participant, false));
                }

                result.Add(new TRBoosterPlayerModel(trResultsData.Self, true)
                {
                    Score = _prevPoints
                });
            }
            else
            {
                for (int i = 0; i < trResultsData.Top.Count; i++)
                {
                    var participant = trResultsData.Top[i];
                    result.Add(new TRBoosterPlayerModel(participant, participant.User.UserId == trResultsData.Self.User.UserId));
                }

                var selfModel = result[_finalIndex];
                selfModel.Score = _prevPoints;
                if (_needToMove)
                {
                    // With ranks 1 to 5, the user at index 1 and old index 3, the user takes rank
                    // 4 and moves to index 3. The rows now at indices 1 and 2 go from 3 and 4 to 2
                    // and 3, the places they held before being overtaken.
                    selfModel.Rank = result[_startIndex].Rank;
                    result.RemoveAt(_finalIndex);
                    result.Insert(_startIndex, selfModel);

                    for (int i = 0; i < _startIndex; i++)
                    {
                        if (i >= _finalIndex)
                        {
                            result[i].Rank--;
                        }
                    }
                }
            }

            return result;
        }

        private void OnRankChangedOnMove()
        {
            _selfItem!.DecreaseRank();
        }

        public void DisableTimerView()
        {
            timerView.DisableTimerView();
        }

        public override void ApplyStepAmount(int stepNumber, bool withPopAnimation = false)
        {
            // Steps show rounded shares of the points, and the last step is set to the exact
            // total. For example, 10 points over 3 steps give +3, +7, then +10.
            int newPoints = _prevPoints + Mathf.RoundToInt((float)_pointsToAdd / pointsAnimation.ElementsCount * stepNumber);

            if (stepNumber == pointsAnimation.ElementsCount)
            {
                newPoints = _prevPoints + _pointsToAdd;
            }

            // Particles start on the first step only.
            if (stepNumber == 1)
            {
                _selfItem!.StartParticles();
            }

            _selfItem!.SetPointsValue(newPoints);
        }

        public override RectTransform TargetRect => _selfItem!.PlayerAvatarRT;
    }
}
