/*
 * Runs the screen for one timed solitaire round: it fills the board from the intent's board data,
 * starts the round two frames after the screen is shown, drives a countdown with haptic and colour
 * warnings, and raises simple events (submit, settings, timer finished, tick, skip onboarding) for
 * its owner to handle. Initialize hides the submit and settings buttons and awaits boardView.Init.
 * ShowAsync launches the StartGame coroutine, which leads to StartGameInternal: the timer is
 * created and paused, the deal animation plays for new games, the buttons return, and the timer
 * resumes unless the intent is paused. When the onboarding status is TutorialTournament,
 * StartTutorial then chains six steps. Each step lifts its target cards above the tutorial overlay
 * with override-sorted Canvas and GraphicRaycaster components, and moves on when
 * boardView.CardsMoved reports the expected move.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core.Extensions;
using Features.Gameplay.Data;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.Core.Timing;
using IxbeLor.Core.UI;
using IxbeLor.CurrencyAnimation.Data;
using Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Features.Gameplay
{
    /// <summary>
    /// View half of the gameplay screen; game rules and scoring live behind boardView and the
    /// screen's owner, which reads board state through the pass-through properties and reacts to
    /// the public events.
    /// </summary>
    public class SolitaireGameplayScreenView : NavView<SolitaireGameplayScreenViewIntent>
    {
        /// <summary>
        /// Builds the tutorial as a chain of local functions sharing the captured card targets.
        /// Each step registers its own boardView listeners, and only the matching move unsubscribes
        /// them and calls the next step, so steps always run in order one through six.
        /// </summary>
        private void StartTutorial()
        {
            onboardingGO.SetActive(true);
            onboardingSkipButton.onClick.AddListener(OnSkipOnboardingClicked);

            // All targets are taken from the board as dealt, before any move, so each later step
            // points at cards chosen here. Step one uses the top card of column 1 and highlights
            // the first foundation slot.
            CardView onboardingCardStep1 = boardView.ColumnsCards[CardPlacementType.Column_1.GetHumanizedIndex()].Last();
            CardPlacementView onboardingCardPlacementStep1 =
                boardView.FoundationCardPlacements[CardPlacementType.Foundation_1.GetHumanizedIndex()];
            CardView onboardingCardStep2 = boardView.ColumnsCards[CardPlacementType.Column_4.GetHumanizedIndex()].Last();

            
            // Step three's card is the top of column 3, but its highlighted destination is the
            // column 1 placement, which matches the Column_3 to Column_1 move that step three
            // waits for.
            CardView onboardingCardStep3 = boardView.ColumnsCards[CardPlacementType.Column_3.GetHumanizedIndex()].Last();
            CardPlacementView onboardingCardPlacementStep3 =
                boardView.ColumnCardPlacements[CardPlacementType.Column_1.GetHumanizedIndex()];
            
            // The last three deck cards are the ones step four lifts; only the very last gets a
            // raycaster, so it is the only deck card that can be tapped.
            IEnumerable<CardView> onboardingCardsStep4 = boardView.DeckCards.Last(3);
            CardView onboardingCardStep5 = boardView.ColumnsCards[CardPlacementType.Column_5.GetHumanizedIndex()].Last();

            // Skip handler. Card components are only disabled, while placement and submit button
            // components are destroyed. The move listeners of the active step are not removed
            // here: they stay attached until their expected move happens, then unsubscribe and
            // return early if the status is no longer TutorialTournament.
            void OnSkipOnboardingClicked()
            {
                foreach (List<CardView> cardViews in boardView.ColumnsCards)
                {
                    DisableEarlierPlacementsAndCards(cardViews);
                }

                foreach (List<CardView> cardViews in boardView.FoundationCards)
                {
                    DisableEarlierPlacementsAndCards(cardViews);
                }

                DisableEarlierPlacementsAndCards(boardView.DeckCards);

                foreach (List<CardView> cardViews in boardView.HandCards)
                {
                    DisableEarlierPlacementsAndCards(cardViews);
                }

                DestroyEarlierPlacementsAndCards(boardView.FoundationCardPlacements);
                DestroyEarlierPlacementsAndCards(boardView.ColumnCardPlacements);

                // Step six may have added a Canvas and GraphicRaycaster to the submit button; both
                // are removed so the button draws and takes input like the rest of the HUD again.
                GraphicRaycaster submitButtonGraphicRaycaster = submitButton.GetComponent<GraphicRaycaster>();
                if (submitButtonGraphicRaycaster != null)
                {
                    DestroyEarlierPlacementsAndCards(submitButtonGraphicRaycaster);
                }

                Canvas submitButtonCanvas = submitButton.GetComponent<Canvas>();
                if (submitButtonCanvas != null)
                {
                    DestroyEarlierPlacementsAndCards(submitButtonCanvas);
                }

                onboardingGOStep1.SetActive(false);
                onboardingGOStep2.SetActive(false);
                onboardingGOStep3.SetActive(false);
                onboardingGOStep4.SetActive(false);
                onboardingGOStep5.SetActive(false);
                onboardingGOStep6.SetActive(false);

                // The handler removes itself before raising the event, so a later StartTutorial
                // call registers a fresh copy instead of stacking two on the button.
                onboardingSkipButton.onClick.RemoveListener(OnSkipOnboardingClicked);
                SkipOnboardingClicked();
            }
            
            void StepFive()
            {
                // Step five asks the player to move the top Hand_3 card onto column 5.
                MonoSingleton<Analytics>.Instance.LogEvent("viewed", "tool_tip", "onboarding", "place_cards");
                
                onboardingGOStep5.SetActive(true);
                // The column 5 target gets only a Canvas so it draws above the overlay. It has no
                // raycaster, so it cannot be dragged itself, but it stays visible as the drop
                // target.
                onboardingCardStep5.gameObject.AddComponent<Canvas>();
                Canvas onboardingCardCanvasStep5 = onboardingCardStep5.gameObject.GetComponent<Canvas>();
                onboardingCardCanvasStep5.overrideSorting = true;
                onboardingCardCanvasStep5.sortingLayerName = "Gameplay";
                onboardingCardCanvasStep5.sortingOrder = 4;
                
                // Input comes from the Hand_3 top card, which gets a raycaster here. It may still
                // carry the Canvas from step four, because step four's cleanup only walked
                // DeckCards.
                GraphicRaycaster onboardingCardGraphicRaycasterHandStep5 = boardView.HandCards[CardPlacementType.Hand_3.GetHumanizedIndex()].Last()
                    .gameObject.AddComponent<GraphicRaycaster>();

                void DataMovedListenerStep5(MoveData data)
                {
                    // Acts on the first Hand_3 to Column_5 step only; the return at the end of the
                    // body stops the loop, and moveStep is kept so the moved cards can be
                    // stripped.
                    foreach (MoveData.Step moveStep in data.MoveSteps.Where(dataMoveStep =>
                                 dataMoveStep.From == CardPlacementType.Hand_3 &&
                                 dataMoveStep.To == CardPlacementType.Column_5))
                    {
                        boardView.CardsMoved -= DataMovedListenerStep5;
                        boardView.CardBeginDragAction -= OnCardStop;
                        boardView.CardEndDragAction -= OnCardRelease;

                        // The listeners are already detached at this point, so leaving here ends
                        // the chain without touching any components.
                        if (Intent.GameplayOnboardingStatus != GameplayOnboardingStatus.TutorialTournament)
                        {
                            return;
                        }

                        Destroy(onboardingCardGraphicRaycasterHandStep5);
                        foreach (CardView cardView in moveStep.CardsToMove)
                        {
                            Destroy(cardView.GetComponent<GraphicRaycaster>());
                            Destroy(cardView.GetComponent<Canvas>());
                        }

                        Destroy(onboardingCardCanvasStep5);

                        // Strips every Canvas left on hand cards, including ones that came from
                        // the deck during step four, so the hand goes back to normal sorting.
                        foreach (List<CardView> cardViews in boardView.HandCards)
                        {
                            foreach (CardView cardView in cardViews)
                            {
                                Destroy(cardView.GetComponent<Canvas>());
                            }
                        }

                        // The next step starts before this step's tooltip is hidden, so the
                        // overlay never has a frame with no step shown.
                        StepSix();
                        onboardingGOStep5.SetActive(false);
                        return;
                    }
                }

                // The pointing hand hides while a card is dragged. On release it comes back only
                // if the drop did not move anything, so a failed drop shows the hint again.
                void OnCardStop()
                {
                    onboardingHandStep5.SetActive(false);
                }

                void OnCardRelease(bool isCardMoved)
                {
                    onboardingHandStep5.SetActive(!isCardMoved);
                }

                // Subscriptions come after the local function definitions because they reference
                // them, and they are removed only by the matching move.
                boardView.CardsMoved += DataMovedListenerStep5;
                boardView.CardBeginDragAction += OnCardStop;
                boardView.CardEndDragAction += OnCardRelease;
            }
            
            // Final step: lifts the submit button to sorting order 6, above every card highlight
            // (orders 1 to 4), and waits for one click.
            void StepSix()
            {
                MonoSingleton<Analytics>.Instance.LogEvent("viewed", "tool_tip", "onboarding", "not_all_games");
                onboardingGOStep6.SetActive(true);
                
                submitButton.gameObject.AddComponent<Canvas>();
                Canvas onboardingSubmitButtonCanvasesStep5 = submitButton.gameObject.GetComponent<Canvas>();
                onboardingSubmitButtonCanvasesStep5.overrideSorting = true;
                onboardingSubmitButtonCanvasesStep5.sortingLayerName = "Gameplay";
                onboardingSubmitButtonCanvasesStep5.sortingOrder = 6;
                
                GraphicRaycaster onboardingSubmitButtonGraphicRaycasterStep5 = submitButton.gameObject.AddComponent<GraphicRaycaster>();
                
                // Runs next to the OnSubmitClicked listener that SubscribeToUiEvents adds, so the
                // tutorial click also raises SubmitClicked. The handler removes its own
                // components, then hides the whole onboarding root.
                void SubmitClick()
                {
                    MonoSingleton<Analytics>.Instance.LogEvent("clicked", "submit", "onboarding");
                    Destroy(onboardingSubmitButtonGraphicRaycasterStep5);
                    Destroy(onboardingSubmitButtonCanvasesStep5);
                    onboardingGOStep6.SetActive(false);
                    submitButton.onClick.RemoveListener(SubmitClick);
                    
                    onboardingGOStep6.SetActive(false);
                    onboardingGO.SetActive(false);
                }
                
                submitButton.onClick.AddListener(SubmitClick);
            }
            
            // Step four waits for a deal from the deck into any hand slot.
            void StepFour()
            {
                MonoSingleton<Analytics>.Instance.LogEvent("viewed", "tool_tip", "onboarding", "tap_the_deck");
                onboardingGOStep4.SetActive(true);
                
                List<Canvas> onboardingCardGraphicRaycaster = new List<Canvas>();
                // The Select adds a Canvas to each of the last three deck cards as the loop runs,
                // giving all of them sorting order 4 on the Gameplay layer.
                foreach (Canvas canvas in onboardingCardsStep4.Select(cardView => cardView.gameObject.AddComponent<Canvas>()))
                {
                    canvas.overrideSorting = true;
                    canvas.sortingLayerName = "Gameplay";
                    canvas.sortingOrder = 4;
                    onboardingCardGraphicRaycaster.Add(canvas);
                }

                GraphicRaycaster onboardingCardGraphicRaycasterStep4 = onboardingCardsStep4.Last().gameObject.AddComponent<GraphicRaycaster>();
            
                void DataMovedListenerStep4(MoveData data)
                {
                    // The range pattern depends on Hand_1 through Hand_3 being consecutive enum
                    // values; any step from Deck into them counts, whichever hand slot is used.
                    bool isCardMovedToPlacement4 = data.MoveSteps.Any(dataMoveStep =>
                        dataMoveStep.From == CardPlacementType.Deck &&
                        dataMoveStep.To is >= CardPlacementType.Hand_1 and <= CardPlacementType.Hand_3);

                    if (isCardMovedToPlacement4)
                    {
                        boardView.CardsMoved -= DataMovedListenerStep4;
                        
                        if (Intent.GameplayOnboardingStatus != GameplayOnboardingStatus.TutorialTournament)
                        {
                            return;
                        }
                        
                        Destroy(onboardingCardGraphicRaycasterStep4);
                        // Removes canvases from every card still listed in the deck, which covers
                        // the lifted cards that were not dealt.
                        foreach (CardView cardView in boardView.DeckCards)
                        {
                            Destroy(cardView.GetComponent<Canvas>());
                        }
                        StepFive();
                        onboardingGOStep4.SetActive(false);
                    }
                }
                boardView.CardsMoved += DataMovedListenerStep4;
            }
            
            // Step three waits for the top card of column 3 to land on column 1. Card and
            // destination both use sorting order 3.
            void StepThree()
            {
                MonoSingleton<Analytics>.Instance.LogEvent("viewed", "tool_tip", "onboarding", "only_king");
                
                onboardingGOStep3.SetActive(true);
                Canvas onboardingCardStep3Canvas = onboardingCardStep3.gameObject.AddComponent<Canvas>();
                GraphicRaycaster onboardingCardStep3GraphicRaycaster = onboardingCardStep3.gameObject.AddComponent<GraphicRaycaster>();
                onboardingCardStep3Canvas.overrideSorting = true;
                onboardingCardStep3Canvas.sortingLayerName = "Gameplay";
                onboardingCardStep3Canvas.sortingOrder = 3;
                
                Canvas onboardingCardPlacement3Canvas = onboardingCardPlacementStep3.gameObject.AddComponent<Canvas>();
                onboardingCardPlacement3Canvas.overrideSorting = true;
                onboardingCardPlacement3Canvas.sortingLayerName = "Gameplay";
                onboardingCardPlacement3Canvas.sortingOrder = 3;

                void DataMovedListenerStep3(MoveData data)
                {
                    bool isCardMovedToPlacement3 = data.MoveSteps.Any(dataMoveStep =>
                        dataMoveStep.From == CardPlacementType.Column_3 &&
                        dataMoveStep.To == CardPlacementType.Column_1);

                    if (isCardMovedToPlacement3)
                    {
                        boardView.CardsMoved -= DataMovedListenerStep3;
                        boardView.CardBeginDragAction -= OnCardStop;
                        boardView.CardEndDragAction -= OnCardRelease;
                        
                        // Same guard as the other steps: the listeners are gone, and an ended
                        // tutorial leaves the highlight components as they are.
                        if (Intent.GameplayOnboardingStatus != GameplayOnboardingStatus.TutorialTournament)
                        {
                            return;
                        }
                        
                        Destroy(onboardingCardStep3GraphicRaycaster);
                        Destroy(onboardingCardStep3Canvas);
                        Destroy(onboardingCardPlacement3Canvas);
                        StepFour();
                        onboardingGOStep3.SetActive(false);
                    }
                }

                void OnCardStop()
                {
                    onboardingHandStep3.SetActive(false);
                }

                void OnCardRelease(bool isCardMoved)
                {
                    onboardingHandStep3.SetActive(!isCardMoved);
                }

                boardView.CardsMoved += DataMovedListenerStep3;
                boardView.CardBeginDragAction += OnCardStop;
                boardView.CardEndDragAction += OnCardRelease;
            }
            
            // Step two waits for the top card of column 4 to reach any foundation slot.
            void StepTwo()
            {
                MonoSingleton<Analytics>.Instance.LogEvent("viewed", "tool_tip", "onboarding", "move_the_2");
                onboardingGOStep2.SetActive(true);
                
                // Only the card is lifted in this step. No placement canvas is added, because any
                // of the four foundations is accepted.
                Canvas onboardingCardStep2Canvas = onboardingCardStep2.gameObject.AddComponent<Canvas>();
                GraphicRaycaster onboardingCardStep2GraphicRaycaster = onboardingCardStep2.gameObject.AddComponent<GraphicRaycaster>();
                onboardingCardStep2Canvas.overrideSorting = true;
                onboardingCardStep2Canvas.sortingLayerName = "Gameplay";
                onboardingCardStep2Canvas.sortingOrder = 2;

                void DataMovedListenerStep2(MoveData data)
                {
                    bool isCardMovedToPlacement2 = data.MoveSteps.Any(dataMoveStep =>
                        dataMoveStep.From == CardPlacementType.Column_4 &&
                        dataMoveStep.To is >= CardPlacementType.Foundation_1 and <= CardPlacementType.Foundation_4);

                    if (isCardMovedToPlacement2)
                    {
                        boardView.CardsMoved -= DataMovedListenerStep2;
                        boardView.CardBeginDragAction -= OnCardBeginDrag;
                        boardView.CardEndDragAction -= OnCardEndDrag;
                        
                        if (Intent.GameplayOnboardingStatus != GameplayOnboardingStatus.TutorialTournament)
                        {
                            return;
                        }
                        
                        Destroy(onboardingCardStep2GraphicRaycaster);
                        // The step one card kept its Canvas after step one so it stays drawn above
                        // the overlay on the foundation during step two; it is removed only now.
                        Destroy(onboardingCardStep1.gameObject.GetComponent<Canvas>());
                        Destroy(onboardingCardStep2Canvas);
                        StepThree();
                        onboardingGOStep2.SetActive(false);
                    }
                }

                boardView.CardsMoved += DataMovedListenerStep2;
                boardView.CardBeginDragAction += OnCardBeginDrag;
                boardView.CardEndDragAction += OnCardEndDrag;

                void OnCardBeginDrag()
                {
                    onboardingHandStep2.SetActive(false);
                }

                void OnCardEndDrag(bool isCardMoved)
                {
                    onboardingHandStep2.SetActive(!isCardMoved);
                }
            }
            
            // Step one waits for the top card of column 1 to reach any foundation slot; the first
            // foundation placement is highlighted as the suggested drop.
            void StepOne()
            {
                MonoSingleton<Analytics>.Instance.LogEvent("viewed", "tool_tip", "onboarding" , "move_the_ace");
                onboardingGOStep1.SetActive(true);
                Canvas onboardingCardStep1Canvas = onboardingCardStep1.gameObject.AddComponent<Canvas>();
                GraphicRaycaster onboardingCardStep1GraphicRaycaster = onboardingCardStep1.gameObject.AddComponent<GraphicRaycaster>();
                onboardingCardStep1Canvas.overrideSorting = true;
                onboardingCardStep1Canvas.sortingLayerName = "Gameplay";
                onboardingCardStep1Canvas.sortingOrder = 1;

                Canvas onboardingCardPlacementStep1Canvas = onboardingCardPlacementStep1.gameObject.AddComponent<Canvas>();
                onboardingCardPlacementStep1Canvas.overrideSorting = true;
                onboardingCardPlacementStep1Canvas.sortingLayerName = "Gameplay";
                onboardingCardPlacementStep1Canvas.sortingOrder = 1;

                void DataMovedListenerStep1(MoveData data)
                {
                    bool isCardMovedToPlacement1 = data.MoveSteps.Any(dataMoveStep =>
                        dataMoveStep.From == CardPlacementType.Column_1 &&
                        dataMoveStep.To is >= CardPlacementType.Foundation_1 and <= CardPlacementType.Foundation_4);

                    if (isCardMovedToPlacement1)
                    {
                        boardView.CardsMoved -= DataMovedListenerStep1;
                        boardView.CardBeginDragAction -= OnCardStop;
                        boardView.CardEndDragAction -= OnCardRelease;
                        
                        if (Intent.GameplayOnboardingStatus != GameplayOnboardingStatus.TutorialTournament)
                        {
                            return;
                        }
                        
                        // The card's Canvas is deliberately left in place here; step two destroys
                        // it.
                        Destroy(onboardingCardStep1GraphicRaycaster);
                        Destroy(onboardingCardPlacementStep1Canvas);

                        StepTwo();
                        onboardingGOStep1.SetActive(false);
                    }
                }

                void OnCardStop()
                {
                    onboardingHandStep1.SetActive(false);
                }

                void OnCardRelease(bool isCardMoved)
                {
                    onboardingHandStep1.SetActive(!isCardMoved);
                }

                boardView.CardsMoved += DataMovedListenerStep1;
                boardView.CardBeginDragAction += OnCardStop;
                boardView.CardEndDragAction += OnCardRelease;
            }

            // Starts the chain; every later step is reached only from the previous step's move
            // listener.
            StepOne();
        }

        /// <summary>
        /// Warning borders are compared with the remaining time rounded up, so 59.3 s counts as 60
        /// and triggers the first haptic. Because the check runs on every tick whose rounded value
        /// matches, the number of pulses depends on how often TimerView ticks during that second.
        /// </summary>
        private const int FirstTimerBorderInSec = 60;
        private const int SecondTimerBorderInSec = 10;

        [SerializeField] private Canvas rootCanvas;
        [SerializeField] private BoardView boardView;
        [Space]
        [SerializeField] private TimerView timerView;
        [SerializeField] private TextMeshProUGUI timerText;
        [SerializeField] private ScoreBalanceController scoreBalanceController;
        [SerializeField] private Transform scoreAddParent;
        [SerializeField] private Button submitButton;
        [SerializeField] private Button settingsButton;
        [SerializeField] private Button undoButton;
        [Space]
        [Header("Onboarding")]
        [SerializeField] private GameObject onboardingGO;
        [SerializeField] private GameObject onboardingGOStep1;
        [SerializeField] private GameObject onboardingGOStep2;
        [SerializeField] private GameObject onboardingGOStep3;
        [SerializeField] private GameObject onboardingGOStep4;
        [SerializeField] private GameObject onboardingGOStep5;
        [SerializeField] private GameObject onboardingGOStep6;
        [SerializeField] private Button onboardingSkipButton;
        
        [SerializeField] private GameObject onboardingHandStep1;
        [SerializeField] private GameObject onboardingHandStep2;
        [SerializeField] private GameObject onboardingHandStep3;
        [SerializeField] private GameObject onboardingHandStep5;
        [Space]
        [Header("Prefabs")]
        [SerializeField] private ScoreAddView scoreAddViewPrefab;
        [Space]
        [Header("Res")]
        [SerializeField] private Material defaultTimerTextMaterial;
        [SerializeField] private Material redTimerTextMaterial;

        /// <summary>
        /// Handle for the StartGame coroutine, passed by ref to SafeStartCoroutine and cleared both
        /// once the start sequence runs and in ResetState.
        /// </summary>
        private Coroutine _startTimerCoroutine;
        /// <summary>
        /// Records whether the latest PauseTimer call was an app pause; ResumeTimer reads it to
        /// decide which resume calls may restart the timer.
        /// </summary>
        private bool isAppPauseTriggered;

        /// <summary>
        /// True from the start of StartGameInternal until it finishes, including the awaited deal
        /// animation and the tutorial setup.
        /// </summary>
        public bool IsGameStarting { get; private set; }
        public List<List<CardData>> FoundationCards => boardView.FoundationCardsData;
        public List<List<CardData>> ColumnCards => boardView.ColumnsCardsData;
        public List<List<CardData>> HandCards => boardView.HandCardsData;
        public List<CardData> DeckCards => boardView.DeckCardsData;
        public bool IsCardMovementInProgress => boardView.IsCardMovementInProgress;
        public bool IsFinishAnimationFlowInProgress => boardView.IsFinishAnimationFlowInProgress;
        public bool IsFirstMoveDone => boardView.IsFirstMoveDone;

        /// <summary>
        /// The buttons are wired here, and a click on undo stays disabled until boardView reports
        /// an undo as available.
        /// </summary>
        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();

            settingsButton.onClick.AddListener(OnSettingsClicked);
            submitButton.onClick.AddListener(OnSubmitClicked);
            undoButton.onClick.AddListener(OnUndoClicked);

            boardView.UndoStatusChanged += OnUndoStatusChanged;
        }

        /// <summary>
        /// Submit and skip use RemoveAllListeners, which also drops tutorial handlers added to
        /// those buttons, so leaving the screen mid-tutorial leaves none of them behind.
        /// </summary>
        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();

            settingsButton.onClick.RemoveListener(OnSettingsClicked);
            submitButton.onClick.RemoveAllListeners();
            undoButton.onClick.RemoveListener(OnUndoClicked);
            onboardingSkipButton.onClick.RemoveAllListeners();

            boardView.UndoStatusChanged -= OnUndoStatusChanged;
        }

        /// <summary>
        /// Returns the view to its pre-round look: the timer is off with the default text material,
        /// undo is disabled, every onboarding panel is hidden, and every pointing hand is
        /// re-enabled, since the steps may have left them hidden after a drag.
        /// </summary>
        public override void ResetState()
        {
            base.ResetState();

            boardView.ResetState();
            timerView.DisableTimerView();
            timerText.fontSharedMaterial = defaultTimerTextMaterial;
            undoButton.interactable = false;
            _startTimerCoroutine = null;
            submitButton.gameObject.SetActive(true);
            settingsButton.gameObject.SetActive(true);
            undoButton.gameObject.SetActive(true);
            
            onboardingGO.SetActive(false);
            onboardingGOStep1.SetActive(false); 
            onboardingGOStep2.SetActive(false); 
            onboardingGOStep3.SetActive(false);
            onboardingGOStep4.SetActive(false);
            onboardingGOStep5.SetActive(false);
            onboardingGOStep6.SetActive(false);
            
            onboardingHandStep1.SetActive(true);
            onboardingHandStep2.SetActive(true);
            onboardingHandStep3.SetActive(true);
            onboardingHandStep5.SetActive(true);
        }

        /// <summary>
        /// Runs before the round starts. Input status is set to true while submit and settings are
        /// hidden, and StartGameInternal sets it back to false when they reappear. As async void,
        /// callers cannot await the board build, and failures are not returned to them.
        /// </summary>
        public override async void Initialize()
        {
            base.Initialize();

            boardView.SetUserInputStatus(true);
            submitButton.gameObject.SetActive(false);
            settingsButton.gameObject.SetActive(false);
            scoreBalanceController.SetValueWithoutAnim(Intent.BoardData.Score);
            // Shows the starting time before the live timer exists; TimerView updates it only
            // after StartGameInternal calls Init.
            timerText.text = TimeManager.GetTimeDefaultFormatted((int)Intent.TimeLeft, false, @"m\:ss");
            timerView.gameObject.SetActive(true);

            await boardView.Init(Intent.BoardData.FoundationCards, Intent.BoardData.DeckCards, Intent.BoardData.HandCards, Intent.BoardData.ColumnsCards, rootCanvas.scaleFactor);
        }

        /// <summary>
        /// Returns the base show task without waiting for the round to start. The start runs on the
        /// coroutine while the screen animates in.
        /// </summary>
        public override Task ShowAsync()
        {
            Task task = base.ShowAsync();

            this.SafeStartCoroutine(StartGame(), ref _startTimerCoroutine);

            return task;
        }

        /// <summary>
        /// Spawns a floating delta and animates the balance; for prev 120 and current 150 the popup
        /// shows 30 and the animation runs from 120 to 150. The animation is fire-and-forget with
        /// no cancellation, so it can outlive the call.
        /// </summary>
        public void UpdateScore(int prevAmount, int currentAmount)
        {
            ScoreAddView scoreAddView = Instantiate(scoreAddViewPrefab, scoreAddParent);
            scoreAddView.Show(currentAmount - prevAmount);
            scoreBalanceController.AnimateProgress(new CurrencyUpdateData
                {
                    PrevAmount = prevAmount,
                    CurrentAmount = currentAmount,
                    Amount = currentAmount - prevAmount
                }, 5, System.Threading.CancellationToken.None)
                .FireAndForget();
        }

        /// <summary>
        /// Fractions are truncated, so 12.9 s returns 12. Any exception from the timer, such as
        /// before Init, is swallowed and gives 0.
        /// </summary>
        public int GetTimeLeftSec()
        {
            try
            {
                return (int)timerView.RemainingTimeInSeconds;
            }
            catch (Exception)
            {
            }

            return 0;
        } 
        
        /// <summary>
        /// Rebuilds the countdown against a new deadline of now plus timeLeft seconds, with the
        /// same finish and tick callbacks as the first Init.
        /// </summary>
        public void ReInitTimer(long timeLeft)
        {
            timerView.DisableTimerView();
            timerView.Init(DateTime.UtcNow.AddSeconds(timeLeft), OnTimerFinished, OnTimerTick);
        }

        /// <summary>
        /// Freezes the round for the automatic finish: the timer stops and submit, settings and
        /// undo all disappear.
        /// </summary>
        public void OnBoardReadyToResolve()
        {
            timerView.Pause();
            boardView.SetUserInputStatus(true);
            submitButton.gameObject.SetActive(false);
            settingsButton.gameObject.SetActive(false);
            undoButton.gameObject.SetActive(false);
        }

        public void ContinueResolveBoardAnimation()
        {
            boardView.ContinueResolveBoardAnimation();
        }

        /// <summary>
        /// Any call overwrites the flag, so PauseTimer() after an app pause turns it back into an
        /// ordinary pause.
        /// </summary>
        public void PauseTimer(bool isAppPause = false)
        {
            isAppPauseTriggered = isAppPause;
            timerView.Pause();
        }

        /// <summary>
        /// After PauseTimer(true), only ResumeTimer(true) restarts the timer, so PauseTimer(true)
        /// followed by ResumeTimer() stays paused. After an ordinary pause, any resume call works.
        /// The flag is not cleared on resume.
        /// </summary>
        public void ResumeTimer(bool isAppPause = false)
        {
            if (isAppPauseTriggered)
            {
                if (isAppPause)
                {
                    timerView.Resume();
                }
            }
            else
            {
                timerView.Resume();
            }
        }

        public void StopCardDrag()
        {
            boardView.StopCardDrag();
        }

        /// <summary>
        /// Defers the start sequence by two end-of-frame waits after ShowAsync begins.
        /// </summary>
        private IEnumerator StartGame()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            
            StartGameInternal();
        }

        /// <summary>
        /// Each event starts with an empty delegate so the handlers below can invoke it with no
        /// null check, even with no subscribers.
        /// </summary>
        public event Action SubmitClicked = () => { };
        public event Action SettingsClicked = () => { };
        public event Action TimerFinished = () => { };
        public event Action<double> TimerTick = _ => { };
        public event Action SkipOnboardingClicked = () => { };

        /// <summary>
        /// The timer is created and paused at once, so the deal animation uses none of the round's
        /// time. PauseTimer() also clears the app-pause flag, which lets the ResumeTimer() below
        /// take effect.
        /// </summary>
        private async void StartGameInternal()
        {
            IsGameStarting = true;
            timerView.Init(DateTime.UtcNow.AddSeconds(Intent.TimeLeft), OnTimerFinished, OnTimerTick);
            PauseTimer();

            if (Intent.IsNewGame)
            {
                await boardView.ShowStartCardsAnimation();
            }
            

            boardView.SetUserInputStatus(false);
            submitButton.gameObject.SetActive(true);
            settingsButton.gameObject.SetActive(true);

            // A round restored in a paused state keeps its timer stopped until an outside
            // ResumeTimer call.
            if (!Intent.IsOnPause)
            {
                ResumeTimer();
            }

            _startTimerCoroutine = null;

            // The tutorial starts only after input is enabled and the buttons are visible, because
            // its steps highlight live cards and the submit button.
            if (Intent.GameplayOnboardingStatus == GameplayOnboardingStatus.TutorialTournament)
            {
                StartTutorial();
            }

            IsGameStarting = false;
        }

        /// <summary>
        /// The tick is forwarded before the warnings are checked. At the 10 s border the text
        /// switches to the red material, which stays until ResetState restores the default.
        /// </summary>
        private void OnTimerTick(double timeLeftInSec)
        {
            TimerTick(timeLeftInSec);

            if ((int)Math.Ceiling(timeLeftInSec) == FirstTimerBorderInSec)
            {
                LazySingleton<HapticManager>.Instance.Haptic(Lofelt.NiceVibrations.HapticPatterns.PresetType.Warning);
            }

            if ((int)Math.Ceiling(timeLeftInSec) == SecondTimerBorderInSec)
            {
                LazySingleton<HapticManager>.Instance.Haptic(Lofelt.NiceVibrations.HapticPatterns.PresetType.Warning);
                timerText.fontSharedMaterial = redTimerTextMaterial;
            }
        }

        private void OnUndoStatusChanged(bool isAvailable)
        {
            undoButton.interactable = isAvailable;
        }

        private void OnSettingsClicked()
        {
            SettingsClicked();
        }

        private void OnSubmitClicked()
        {
            SubmitClicked();
        }

        private void OnTimerFinished()
        {
            TimerFinished();
        }

        /// <summary>
        /// Undo is disabled at once so repeated clicks cannot queue several undos; it comes back
        /// only through UndoStatusChanged.
        /// </summary>
        private void OnUndoClicked()
        {
            undoButton.interactable = false;
            boardView.Undo();
        }

        /// <summary>
        /// Disables rather than destroys the highlight components on cards. Each lookup is wrapped
        /// separately, so one failing card logs a warning and the loop continues.
        /// </summary>
        private static void DisableEarlierPlacementsAndCards(List<CardView> cardViews)
        {
            foreach (CardView cardView in cardViews)
            {
                try
                {
                    GraphicRaycaster onboardingGraphicRaycaster = cardView.GetComponent<GraphicRaycaster>();
                    if (onboardingGraphicRaycaster != null)
                    {
                        onboardingGraphicRaycaster.enabled = false;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning(e);
                }

                try
                {
                    Canvas onboardingCanvas = cardView.GetComponent<Canvas>();
                    if (onboardingCanvas != null)
                    {
                        onboardingCanvas.enabled = false;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning(e);
                }
            }
        }

        /// <summary>
        /// Destroys any highlight Canvas or GraphicRaycaster on each placement, with each lookup
        /// wrapped so that one failure does not stop the rest.
        /// </summary>
        private static void DestroyEarlierPlacementsAndCards(List<CardPlacementView> cardPlacementViews)
        {
            foreach (CardPlacementView cardPlacementView in cardPlacementViews)
            {
                try
                {
                    GraphicRaycaster onboardingGraphicRaycaster = cardPlacementView.GetComponent<GraphicRaycaster>();
                    if (onboardingGraphicRaycaster != null)
                    {
                        DestroyEarlierPlacementsAndCards(onboardingGraphicRaycaster);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning(e);
                }

                try
                {
                    Canvas onboardingCanvas = cardPlacementView.GetComponent<Canvas>();
                    if (onboardingCanvas != null)
                    {
                        DestroyEarlierPlacementsAndCards(onboardingCanvas);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning(e);
                }
            }
        }

        /// <summary>
        /// Object.Destroy is deferred until the end of the current frame, so the component is still
        /// present for the rest of this frame; exceptions are logged as warnings rather than
        /// thrown.
        /// </summary>
        private static void DestroyEarlierPlacementsAndCards(Component component)
        {
            try
            {
                Destroy(component);
            }
            catch (Exception e)
            {
                Debug.LogWarning(e);
            }
        }
    }
}
