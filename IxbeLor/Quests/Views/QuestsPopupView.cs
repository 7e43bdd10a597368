/*
 * Full quest progression popup showing the grand prize, a countdown, a scrollable list of quest
 * steps and an optional how-to-win tip. Initialize gives each of the intent's QuestItemDatas its
 * sprites and amount gradient according to its state. It places the first item in the fixed
 * grand-prize slot and instantiates the rest into the scroll content after a line prefab.
 * ResetState destroys everything spawned into that content, stops the timer and hides the tip, so
 * reopening starts from an empty list. ScrollQuestsTo positions the list by step index.
 */
using System;
using System.Collections.Generic;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.UI;
using IxbeLor.Quests.Data;
using IxbeLor.Quests.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Quests.Views
{
    /// <summary>
    /// Input for the progression popup. Initialize mutates the items in QuestItemDatas in place,
    /// writing sprites and gradients onto them.
    /// </summary>
    public class QuestsPopupViewIntent
    {
        public Sprite PopupBackground;
        public Sprite IconSprite;
        public Sprite GrandPrizeSprite;
        public decimal GrandPrizeAmount;
        public Tournaments.Data.RewardType GrandPrizeRewardType;
        public int AmountOfIconsForCurrentQuest;
        public int CurrentAmountOfIconsForCurrentQuest;
        public decimal PrizeAmountForCurrentQuest;
        public Tournaments.Data.RewardType RewardTypeForCurrentQuest;
        
        public List<QuestItemData> QuestItemDatas;
        public bool IsCompleted;
        public DateTime TimerEndDate;
        public Action TimerEndedAction;
        public bool IsStaged;
    }
    
    public class QuestsProgressionPopupView : NavView<QuestsPopupViewIntent>
    {
        /// <summary>
        /// These two, together with questItemRectTransform, supply the sizes that ScrollQuestsTo
        /// uses to compute the scroll offset.
        /// </summary>
        [SerializeField] private VerticalLayoutGroup contentLayoutGroup;
        [SerializeField] private RectTransform questsScrollRectTransform;
        
        [SerializeField] private Image popupBackground;
        [SerializeField] private ScrollRect questsScrollRect;
        [SerializeField] private TimerView timerView;
        [SerializeField] private QuestItem grandPrizeQuestItem;
        [SerializeField] private HowToWinQuestTipView howToWinQuestTipView;
        
        [Space]
        [Header("GrandPrize")]
        [SerializeField] private TextMeshProUGUI grandPrizeAmount;
        [SerializeField] private Image grandPrizeBackground;
        
        [Space]
        [Header("Buttons")]
        [SerializeField] private Button closeButton;
        [SerializeField] private Button infoButton;
        
        [Space]
        [Header("Quest Item")]
        [SerializeField] private RectTransform questItemRectTransform;
        [SerializeField] private QuestItem questItemPrefab;
        [SerializeField] private GameObject questLinePrefab;
        
        [Space]
        [Header("Sprites")]
        [SerializeField] private Sprite activeDayLightSprite;
        [SerializeField] private Sprite activeDayNumberSprite;
        [SerializeField] private Sprite collectedDayNumberSprite;
        [SerializeField] private Sprite activeDayItemBackgroundSprite;
        [SerializeField] private Sprite collectedQuestSprite;
        [SerializeField] private Sprite lockedQuestSprite;
        [SerializeField] private TMP_ColorGradient defaultColorGradient;
        [SerializeField] private TMP_ColorGradient cashColorGradient;
        
        [Space]
        [Header("StagedQuestData")]
        [SerializeField] private StagedQuestSpritesData stagedQuestSpritesData;

        public event Action InfoButtonClicked = () => { };
        public event Action CloseClicked = () => { };
        public event Action TipClicked = () => { };

        /// <summary>
        /// The timer is disabled however the popup gets hidden.
        /// </summary>
        private void OnDisable()
        {
            timerView.DisableTimerView();
        }

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            
            closeButton.onClick.AddListener(OnCloseClicked);
            infoButton.onClick.AddListener(OnInfoButtonClick);
            howToWinQuestTipView.TipClicked += OnTipClicked;
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            
            closeButton.onClick.RemoveListener(OnCloseClicked);
            infoButton.onClick.RemoveListener(OnInfoButtonClick);
            howToWinQuestTipView.TipClicked -= OnTipClicked;
        }

        public override void ResetState()
        {
            // Each spawned child, including the line prefab, is deactivated before Destroy. Unity
            // defers destruction to the end of the frame, so hiding the child first keeps it out
            // of view and out of the layout in the meantime.
            foreach (Transform child in questsScrollRect.content)
            {
                var childObject = child.gameObject;
                childObject.SetActive(false);

                Destroy(childObject);
            }

            timerView.DisableTimerView();
            // Hiding the tip here also removes its background-button listener.
            howToWinQuestTipView.Hide();
        }

        public override void Initialize()
        {
            popupBackground.sprite = Intent.IsStaged ? stagedQuestSpritesData.popupBackground : Intent.PopupBackground;
            // The amount gets only one icon, because the humanized text is requested without its
            // own icon.
            grandPrizeAmount.text = Intent.GrandPrizeRewardType.GetBalanceIcon(0)
                                    + Intent.GrandPrizeRewardType.GetHumanizedBalanceAmountText(Intent.GrandPrizeAmount, isIconNeed: false);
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

            // The line prefab is instantiated first, so it sits before all spawned quest items in
            // the content's sibling order.
            Instantiate(questLinePrefab, questsScrollRect.content);
            for (var i = 0; i < Intent.QuestItemDatas.Count; i++)
            {
                var questItemData = Intent.QuestItemDatas[i];
                // Staged quests first get the active number sprite and the locked background. The
                // state branches below may then override these; for example, the current step
                // switches to the active-day background.
                if (Intent.IsStaged)
                {
                    questItemData.NumberSprite = activeDayNumberSprite;
                    questItemData.ItemBackgroundSprite = stagedQuestSpritesData.itemLockedBackground;
                }
                // A null RewardType falls to the default case and gets the default gradient.
                switch (questItemData.RewardType)
                {
                    case Tournaments.Data.RewardType.Cash:
                    case Tournaments.Data.RewardType.BonusCash:
                        questItemData.AmountColorGradient = cashColorGradient;
                        break;
                    default:
                        questItemData.AmountColorGradient = defaultColorGradient;
                        break;
                }
                
                // Exactly one of these branches applies: current takes priority over collected,
                // and anything else is shown as locked.
                if (questItemData.IsCurrentQuest)
                {
                    questItemData.NumberSprite = activeDayNumberSprite;
                    questItemData.ItemBackgroundSprite = activeDayItemBackgroundSprite;
                    questItemData.NumberLightSprite = activeDayLightSprite;
                }
                else if (questItemData.IsCollectedQuest)
                {
                    questItemData.CollectedImageSprite = collectedQuestSprite;
                    questItemData.NumberSprite = collectedDayNumberSprite;
                }
                else
                {
                    questItemData.LockImageSprite = lockedQuestSprite;
                }

                // Item 0 gets the grand-prize background after the state branches, overriding what
                // they set, and fills the fixed grandPrizeQuestItem. Every later item gets a new
                // questItemPrefab instance in the scroll content.
                if (i == 0)
                {
                    questItemData.ItemBackgroundSprite = Intent.IsStaged ? stagedQuestSpritesData.grandPrize : Intent.GrandPrizeSprite;
                    grandPrizeQuestItem.Init(questItemData);
                }
                else
                {
                    var questItem = Instantiate(questItemPrefab, questsScrollRect.content);
                    questItem.Init(questItemData);
                }
            }
            
            // The timer starts only after the whole list is built.
            timerView.Init(Intent.TimerEndDate, Intent.TimerEndedAction);
        }

        /// <summary>
        /// Scrolls the list by step count, not by pixels. The offset is the content height minus
        /// the viewport height minus questNumber times (spacing + item height), clamped at 0, and
        /// it is written as the content's local y. Example with content 1200, viewport 600, spacing
        /// 20 and item 100: questNumber 3 gives 1200-600-60-300 = 240, while 6 gives -120, which is
        /// clamped to 0.
        /// </summary>
        public void ScrollQuestsTo(int questNumber)
        {
            // Forces a layout pass first, so the rect heights read below reflect recent changes
            // such as items instantiated in Initialize.
            Canvas.ForceUpdateCanvases();
            var axisOffset = questsScrollRect.content.rect.height -
                                          questsScrollRectTransform.rect.height -
                                          contentLayoutGroup.spacing * questNumber -
                                          questItemRectTransform.rect.height * questNumber;
            if (axisOffset < 0)
            {
                axisOffset = 0;
            }
            
            var anchoredPosition = questsScrollRect.content.localPosition;
            anchoredPosition = new Vector3(anchoredPosition.x, axisOffset, anchoredPosition.z);
            questsScrollRect.content.localPosition = anchoredPosition;
        }

        private void OnInfoButtonClick()
        {
            InfoButtonClicked.Invoke();
        }

        private void OnTipClicked()
        {
            TipClicked.Invoke();
        }

        private void OnCloseClicked()
        {
            CloseClicked.Invoke();
        }

        /// <summary>
        /// Forwards to the tip view. Its Show attaches the background listener that HideHowToWinTip
        /// or ResetState later detaches.
        /// </summary>
        public void ShowHowToWinTip(bool isStaged,
            Sprite currencySprite,
            int firstPlacePoints,
            int pointsForScore,
            int pointsForCash)
        {
            howToWinQuestTipView.Show(isStaged, currencySprite, firstPlacePoints, pointsForScore, pointsForCash);
        }

        public void HideHowToWinTip()
        {
            howToWinQuestTipView.Hide();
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
