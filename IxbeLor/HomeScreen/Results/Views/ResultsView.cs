/*
 * Renders the results tab as one flat, virtualized list in which each non-empty section adds a
 * header row followed by its result rows. ResultsViewIntent carries the sections and the
 * collect-all flag. ResultsView is the DynamicVerticalScrollRect data source: Initialize computes
 * the header positions and the row count, and the scroll rect then asks for types, heights and
 * display updates by row index. Row clicks go back out as an element index plus a section title,
 * and pulling the list down past the reload element raises ReloadRequested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLor.Core.UI;
using IxbeLor.Core.UI.DynamicVerticalScrollRect;
using IxbeLor.HomeScreen.Naviagtion;
using IxbeLor.HomeScreen.Results.Data;
using IxbeLor.HomeScreen.Results.UI;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.HomeScreen.Results.Views
{
    public class ResultsViewIntent : BaseTabViewIntent
    {
        public List<(string, List<ResultElementViewModel>)> Sections;
        public bool EnableCollectButton;
        
        /// <summary>
        /// Two intents are equal when their collect flags, titles and counts match and each element
        /// agrees on name, id, rank, claim flag, background image and player count. Other element
        /// fields, such as FinishedAt or Rewards, are not compared.
        /// </summary>
        public override bool IsEqual(BaseTabViewIntent viewIntent)
        {
            if (viewIntent is not ResultsViewIntent other) return false;
            
            if (other.EnableCollectButton != EnableCollectButton) return false;
            
            if (other.Sections.Count != Sections.Count) return false;

            for (int i = 0; i < other.Sections.Count; i++)
            {
                if (other.Sections[i].Item1 != Sections[i].Item1) return false;
                
                if (other.Sections[i].Item2.Count  != Sections[i].Item2.Count) return false;

                if (other.Sections[i].Item2.Where((t, j) =>
                        t.Name != Sections[i].Item2[j].Name ||
                        t.TournamentId != Sections[i].Item2[j].TournamentId ||
                        t.UserRank != Sections[i].Item2[j].UserRank ||
                        t.NeedToClaimReward != Sections[i].Item2[j].NeedToClaimReward ||
                        t.BackgroundImage != Sections[i].Item2[j].BackgroundImage ||
                        t.CurrentPlayersAmount != Sections[i].Item2[j].CurrentPlayersAmount).Any())
                    
                {
                    return false;
                }
            }
            
            return true;
        }
    }
    
    public class ResultsView : HomeScreenTabNavView<ResultsViewIntent>, IDynamicScrollRectDataSource
    {
        [SerializeField] private Button collectAllButton;
        [SerializeField] private DynamicVerticalScrollRect dynamicVerticalScrollRect;
        [SerializeField] private ScrollRect innerScrollRect;
        [SerializeField] private RectTransform reloadElementRectT;
        [SerializeField] private ObjectRotator reloadElementLoading;

        /// <summary>
        /// Total number of rows, including one header for each non-empty section.
        /// </summary>
        private int _itemsCountWithSections;
        /// <summary>
        /// Row indexes that hold section headers. Initialize appends to this list and only
        /// ResetState clears it.
        /// </summary>
        private readonly List<int> _sectionIndexes = new List<int>();
        /// <summary>
        /// Arms the pull-to-reload, so that one pull raises ReloadRequested once and no more until
        /// the content scrolls back near its rest position.
        /// </summary>
        private bool _scrollReloadRequestAvailable = true;

        private const float ResultItemHeight = 300.0f;
        private const float ResultSectionTitleItemHeight = 127.0f;
        
        /// <summary>
        /// The events start with empty handlers so they can be raised without a null check.
        /// </summary>
        public event Action<int, string> LeaderboardButtonClicked = (_, _) => { };
        public event Action<int, string> CollectButtonClicked = (_, _) => { };
        public event Action CollectAllButtonClicked = () => { };
        public event Action ReloadRequested = () => { };

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            collectAllButton.onClick.AddListener(OnCollectAllClicked);
            innerScrollRect.onValueChanged.AddListener(OnScrollValueChanged);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            collectAllButton.onClick.RemoveListener(OnCollectAllClicked);
            innerScrollRect.onValueChanged.RemoveListener(OnScrollValueChanged);
        }

        public override void ResetState()
        {
            reloadElementLoading.StopRotation();
            _scrollReloadRequestAvailable = true;
            // With the count at zero, ReloadData shows no rows until Initialize runs again.
            EnableCollectAllButton(false);
            _itemsCountWithSections = 0;
            _sectionIndexes.Clear();
            dynamicVerticalScrollRect.DataSource = this;
            dynamicVerticalScrollRect.ReloadData();
        }

        public override void Initialize()
        {
            dynamicVerticalScrollRect.DataSource = this;
            EnableCollectAllButton(Intent.EnableCollectButton);
            
            var sections = GetFilteredSections();
            // The number of header rows: one for each non-empty section.
            int totalItemsCount = sections?.Count(section => section.Item2?.Count > 0) ?? 0;
            int count = 0;
            // Example with sections of 3 and 2 results: the headers go at rows 0 and 4, count ends
            // at 5, and the total is 7 rows (header 0, items 1-3, header 4, items 5-6).
            sections?.ForEach(section =>
            {
                if (count == 0)
                {
                    _sectionIndexes.Add(count);
                }
                else
                {
                    _sectionIndexes.Add(count + 1);
                }
                
                count += section.Item2?.Count ?? 0;
            });

            _itemsCountWithSections = count + totalItemsCount;

            dynamicVerticalScrollRect.ReloadData();
        }

        public void StopScroll()
        {
            dynamicVerticalScrollRect.ScrollRect.velocity = Vector2.zero;
        }

        public void ResetScrollPosition()
        {
            dynamicVerticalScrollRect.ScrollRect.normalizedPosition = Vector2.up;
        }

        public void EnableCollectAllButton(bool enable)
        {
            collectAllButton.gameObject.SetActive(enable);
            // The larger bottom padding keeps the last rows clear of the collect-all button. The
            // content size is recomputed so the new padding takes effect.
            dynamicVerticalScrollRect.padding.bottom = enable ? 255 : 80;
            dynamicVerticalScrollRect.UpdateContentSize();
        }

        public void SetScrollReloadAnimationState(bool enableAnimation)
        {
            if (enableAnimation) reloadElementLoading.StartRotation();
            else reloadElementLoading.StopRotation();
        }
        
        private void OnScrollValueChanged(Vector2 scrollPos)
        {
            FireReloadRequest();
            ResetReloadAbility();
        }

        private void FireReloadRequest()
        {
            // Fires once the content is pulled down past the reload element's height; for a height
            // of 200, that is any y below -200.
            if (!_scrollReloadRequestAvailable || innerScrollRect.content.anchoredPosition.y >=
                -reloadElementRectT.sizeDelta.y) return;
            
            _scrollReloadRequestAvailable = false;
            ReloadRequested();
        }
        
        private void ResetReloadAbility()
        {
            // Re-arms only once the content is back above a fifth of that height (-40 for a height
            // of 200), so small bounces do not fire repeated reloads.
            if (!_scrollReloadRequestAvailable && innerScrollRect.content.anchoredPosition.y >
                -reloadElementRectT.sizeDelta.y / 5) _scrollReloadRequestAvailable = true;
        }

        private void OnCollectAllClicked()
        {
            CollectAllButtonClicked();
        }

        private void OnLeaderboardButtonClicked(int elementIndex, int dataItemIndex)
        {
            // The second argument is treated as a row index to find the section whose title is
            // reported with the element index.
            var sectionIndex = SectionForItemIndex(dataItemIndex);
            var sectionTitle = Intent.Sections[sectionIndex].Item1;
            LeaderboardButtonClicked(elementIndex, sectionTitle);
        }
        
        private void OnCollectButtonClicked(int elementIndex, int dataItemIndex)
        {
            var sectionIndex = SectionForItemIndex(dataItemIndex);
            var sectionTitle = Intent.Sections[sectionIndex].Item1;
            CollectButtonClicked(elementIndex, sectionTitle);
        }

        /// <summary>
        /// Maps a row index to a position in Intent.Sections by skipping each section's header and
        /// items in turn. With sections of 3 and 2, row 5 gives a count of 4, which passes the
        /// first section (4-3-1=0) and returns 1. Header row 4 also returns 1.
        /// </summary>
        private int SectionForItemIndex(int itemIndex)
        {
            var count = itemIndex - 1;
            if (count < 0) count = 0;
            int prevCount = 0;
            
            foreach (var (section, innerList) in Intent.Sections)
            {
                if (count >= innerList.Count)
                {
                    count = count - innerList.Count - 1;
                    if (count < 0) count = 0;
                    prevCount++;
                }
                else
                {
                    return prevCount;
                }
            }

            return prevCount;
        }

        private List<(string, List<ResultElementViewModel>)> GetFilteredSections()
        {
            // Drops sections that are null or empty, along with their headers. Returns null when
            // Intent.Sections is null.
            return Intent.Sections?.Where(section => section.Item2?.Count > 0).ToList();
        }
        
        public int GetCountOfItems()
        {
            return _itemsCountWithSections;
        }

        public void UpdateScrollElements()
        {
            dynamicVerticalScrollRect.ReloadData();
        }

        public void OnUpdateDisplay(IDynamicScrollRectItem item, int index)
        {
            if (_sectionIndexes.Contains(index))
            {
                if (item is ResultsSection resultsSection)
                {
                    var sectionIndex = SectionForItemIndex(index);
                    var sectionTitle = Intent.Sections[sectionIndex].Item1;
                    resultsSection.Initialize(sectionTitle);
                }
            }
            else
            {
                if (item is ResultElement resultElement)
                {
                    // The first header is discounted here and each later header in the loop. For
                    // example, row 5 becomes 4, then 4-3-1=0 after a 3-item section, so it shows
                    // the second section's first result.
                    var localIndex = index - 1; // minus item
                    
                    // Removing the handlers before adding them keeps recycled items, which pass
                    // through here many times, at one subscription from this view.
                    resultElement.LeaderboardButtonClicked -= OnLeaderboardButtonClicked;
                    resultElement.CollectButtonClicked -= OnCollectButtonClicked;
                    resultElement.LeaderboardButtonClicked += OnLeaderboardButtonClicked;
                    resultElement.CollectButtonClicked += OnCollectButtonClicked;
                    
                    foreach (var (section, innerList) in GetFilteredSections())
                    {
                        if (localIndex >= innerList.Count)
                        {
                            localIndex = localIndex - innerList.Count - 1;
                            if (localIndex < 0) localIndex = 0;
                        }
                        else
                        {
                            var data = innerList[localIndex];
                            resultElement.Initialize(localIndex, section, data);
                            break;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Recycled items drop their click handlers so they cannot report clicks for rows they no
        /// longer show.
        /// </summary>
        public void OnResetUpdateDisplay(IDynamicScrollRectItem item, int index)
        {
            if (item is ResultElement resultElement)
            {
                resultElement.LeaderboardButtonClicked -= OnLeaderboardButtonClicked;
                resultElement.CollectButtonClicked -= OnCollectButtonClicked;
            }
            
        }

        public void OnDestroyItem(IDynamicScrollRectItem item)
        {
            if (item is ResultElement resultElement)
            {
                resultElement.LeaderboardButtonClicked -= OnLeaderboardButtonClicked;
                resultElement.CollectButtonClicked -= OnCollectButtonClicked;
            }
        }

        public float GetHeightForItem(int index)
        {
            // Header rows are 127 units tall and result rows are 300. This method and
            // GetTypeForItem both rely on Initialize having filled _sectionIndexes.
            return _sectionIndexes.Contains(index) ? ResultSectionTitleItemHeight : ResultItemHeight;
        }

        public Type GetTypeForItem(int index)
        {
            return _sectionIndexes.Contains(index) ? typeof(ResultsSection) : typeof(ResultElement);
        }
    }
}
