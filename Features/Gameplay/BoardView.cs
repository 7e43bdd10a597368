/*
 * Drives the solitaire board on screen by keeping live lists of card views for the foundations,
 * the deck, three hand slots and seven columns. It moves cards between those lists in response to
 * taps, drags and deck taps, which card and placement views raise as static events. Each move
 * animates through a placement view's AddCards and, for most moves, reports a point delta through
 * ScoreUpdated. Each move is recorded as the single MoveData that Undo can reverse. Init must run
 * before dealing or input, and ResetState destroys the cards and empties the lists. Once the deck
 * and hands are empty and every column card is face up, the board signals it can be resolved, and
 * ContinueResolveBoardAnimation flies the rest to the foundations and plays the finish animation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Core.Extensions;
using Core.Sound;
using Features.Gameplay.Data;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Sound;
using Lofelt.NiceVibrations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Features.Gameplay
{
    /// <summary>
    /// The public pile properties hand out these same List objects, so outside code that edits them
    /// changes the state used for move checks here.
    /// </summary>
    public class BoardView : MonoBehaviour
    {
        /// <summary>
        /// Clip names played on endAnimationCrown by ShowFinishAnimation.
        /// </summary>
        private const string CrownJumpAnimation = "CrownJumpAnimation";
        private const string CrownInAnimation = "CrownInAnimation";
        private const string CrownFinalAnimation = "CrownFinalAnimation";

        /// <summary>
        /// A full foundation pile holds this many cards, and IsPossibleMoveCardToPlacement refuses
        /// any further card once a pile reaches it.
        /// </summary>
        private const int MaxCardAmountInFoundation = 13;
        public const int AmountOfCardsInGame = 52;

        /// <summary>
        /// Static, so listeners need no board reference. The bool is true only for Undo, which
        /// passes the recorded points already negated.
        /// </summary>
        public static event Action<int, bool> ScoreUpdated = (_, _) => { };
        /// <summary>
        /// Raised from the innermost finally of ContinueResolveBoardAnimation, so it fires whether
        /// the finish animation completes, is skipped or throws.
        /// </summary>
        public static event Action ReadyToFinish = () => { };
        /// <summary>
        /// Raised once every column is empty, just before the finish animation starts.
        /// </summary>
        public static event Action BoardResolved = () => { };
        /// <summary>
        /// Carries the points the remaining column cards would earn if each went to a foundation;
        /// see TryToResolveBoard.
        /// </summary>
        public static event Action<int> BoardReadyToResolve = _ => { };

        /// <summary>
        /// Raised here only with true, from AddMove after each recorded move.
        /// </summary>
        public event Action<bool> UndoStatusChanged = _ => { };
        /// <summary>
        /// Receives the same MoveData instance that Undo later replays.
        /// </summary>
        public event Action<MoveData> CardsMoved = _ => { };
        public event Action CardBeginDragAction = () => { };
        /// <summary>
        /// True when the drop started a move, false when the card went back to its start position.
        /// </summary>
        public event Action<bool> CardEndDragAction = _ => { };


        /// <summary>
        /// Turned on while taps, drags, deck actions and Undo are handled, and turned off when they
        /// finish or a handler leaves early.
        /// </summary>
        [SerializeField] private GameObject inputBlocker;
        /// <summary>
        /// Handed to CardView.BeginDrag when a drag starts.
        /// </summary>
        [SerializeField] private RectTransform rootRectTransform;
        [Space]
        [SerializeField] private FoundationView foundationView;
        [SerializeField] private DeckView deckView;
        [SerializeField] private ColumnsView columnsView;
        [Space]
        [SerializeField] private CanvasGroup foundationCanvasGroup;
        [SerializeField] private CanvasGroup deckCanvasGroup;
        [SerializeField] private CanvasGroup columnsCanvasGroup;
        [Space]
        [SerializeField] private GameObject endAnimationParent;
        [SerializeField] private Button skipEndAnimationButton;
        /// <summary>
        /// Destination the cards fly into during the finish animation.
        /// </summary>
        [SerializeField] private Transform endAnimationCardsParent;
        [SerializeField] private Animation endAnimationCrown;
        [SerializeField] private ParticleSystem[] crownInUIParticles;
        [SerializeField] private ParticleSystem crownRotationUIParticles;
        [SerializeField] private ParticleSystem[] crownFinalParticles;
        [SerializeField] private Image endAnimationCrownImage;
        /// <summary>
        /// Frames cycled on endAnimationCrownImage every 25 ms while the crown spins;
        /// defaultCrownSprite is put back when the spin stops.
        /// </summary>
        [SerializeField] private Sprite[] endAnimationCrownSprites;
        [SerializeField] private Sprite defaultCrownSprite;
        [Space]
        [Header("Config")]
        [SerializeField] private float fromDeckToHandCardSpeedMultiplier;
        /// <summary>
        /// Speed multiplier for the column-to-foundation moves made by
        /// ContinueResolveBoardAnimation.
        /// </summary>
        [SerializeField] private float autoResolveCardSpeedMultiplier;
        /// <summary>
        /// Speed multiplier for the opening deal in ShowStartCardsAnimation.
        /// </summary>
        [SerializeField] private float startAnimationCardSpeedMultiplier;
        /// <summary>
        /// Speed multiplier for tap-to-foundation moves in HandleCardClick.
        /// </summary>
        [SerializeField] private float onClickCardSpeedMultiplier;

        /// <summary>
        /// Set by Init and used to turn screen-pixel drag deltas into canvas units.
        /// </summary>
        private float _canvasScaleFactor;

        /// <summary>
        /// Each inner list is one pile ordered bottom to top, so Last() is the top card. The outer
        /// index comes from GetHumanizedIndex of the placement type.
        /// </summary>
        private List<List<CardView>> _foundationCards = new();
        /// <summary>
        /// The deck's last element is the next card dealt or drawn.
        /// </summary>
        private List<CardView> _deckCards = new();
        private List<List<CardView>> _handCards = new();
        private List<List<CardView>> _columnsCards = new();

        private bool _isCardMoving;
        /// <summary>
        /// Pointer data of the card being dragged, kept so StopCardDrag can finish the drag from
        /// outside; null when no drag is active.
        /// </summary>
        private CardPointerData _draggingCardPointerData;

        /// <summary>
        /// The only move Undo can reverse, because AddMove overwrites it on every new move.
        /// </summary>
        private MoveData _lastMoveData;

        /// <summary>
        /// True while a move, undo or deck action is animating.
        /// </summary>
        public bool IsCardMovementInProgress { get; private set; }
        /// <summary>
        /// Cleared when the finish animation reaches its end or the skip button is pressed.
        /// </summary>
        public bool IsFinishAnimationFlowInProgress { get; private set; }
        /// <summary>
        /// Set after the first accepted drag or tap-to-foundation move. Deck draws and Undo leave
        /// it unchanged, and Init and ResetState clear it.
        /// </summary>
        public bool IsFirstMoveDone { get; private set; }

        public List<List<CardView>> FoundationCards => _foundationCards;
        public List<CardView> DeckCards => _deckCards;
        public List<List<CardView>> HandCards => _handCards;
        public List<List<CardView>> ColumnsCards => _columnsCards;

        /// <summary>
        /// ToList gives a new list, but the placement views inside it are the live ones.
        /// </summary>
        public List<CardPlacementView> FoundationCardPlacements => foundationView.FoundationCardPlacements.ToList();
        public List<CardPlacementView> ColumnCardPlacements => columnsView.ColumnCardPlacements.ToList();

        /// <summary>
        /// Built fresh on every access, so callers get plain card data per pile in view order
        /// without holding views.
        /// </summary>
        public List<List<CardData>> FoundationCardsData =>
            _foundationCards.Select(foundationCardViews =>
                    foundationCardViews.Select(foundationCardView => foundationCardView.CardData).ToList())
                .ToList();

        public List<CardData> DeckCardsData => _deckCards.Select(deckCardView => deckCardView.CardData).ToList();

        public List<List<CardData>> HandCardsData => _handCards.Select(handCardViews =>
                handCardViews.Select(handCardView => handCardView.CardData).ToList())
            .ToList();

        public List<List<CardData>> ColumnsCardsData => _columnsCards.Select(columnCardViews =>
                columnCardViews.Select(columnCardView => columnCardView.CardData).ToList())
            .ToList();


        /// <summary>
        /// These events are static, so an enabled board reacts to every card view and placement
        /// view in the scene.
        /// </summary>
        private void OnEnable()
        {
            CardView.DragAction += OnCardDrag;
            CardView.BeginDragAction += OnCardBeginDrag;
            CardView.EndDragAction += OnCardEndDrag;
            CardView.ClickAction += OnCardClicked;

            CardPlacementView.Clicked += OnCardPlacementClicked;
        }

        /// <summary>
        /// Mirrors OnEnable. It also drops the skip button listeners, so a finish flow still
        /// running can no longer be skipped.
        /// </summary>
        private void OnDisable()
        {
            CardView.DragAction -= OnCardDrag;
            CardView.BeginDragAction -= OnCardBeginDrag;
            CardView.EndDragAction -= OnCardEndDrag;
            CardView.ClickAction -= OnCardClicked;

            CardPlacementView.Clicked -= OnCardPlacementClicked;

            skipEndAnimationButton.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// Returns the board to an empty, interactive state ready for a new Init.
        /// </summary>
        public void ResetState()
        {
            foundationCanvasGroup.blocksRaycasts = true;
            deckCanvasGroup.blocksRaycasts = true;
            columnsCanvasGroup.blocksRaycasts = true;

            _isCardMoving = false;
            IsFirstMoveDone = false;

            // Must run before the Clear calls, because it walks these lists to find the card
            // objects.
            DestroyAllCards();

            _foundationCards.Clear();
            _deckCards.Clear();
            _handCards.Clear();
            _columnsCards.Clear();
            _lastMoveData = null;
            _draggingCardPointerData = null;
            endAnimationParent.SetActive(false);
            inputBlocker.SetActive(false);
        }

        /// <summary>
        /// Destroys the GameObject of every card view in all four piles. A failure on one card is
        /// logged as a warning and the loop carries on with the rest.
        /// </summary>
        private void DestroyAllCards()
        {
            void TryToDestroyCard(Component cardView)
            {
                try
                {
                    // Unity performs the destroy at the end of the frame, so the views are still
                    // reachable until then.
                    Destroy(cardView.gameObject);
                }
                catch (Exception exception)
                {
                    Debug.LogWarning(exception);
                }
            }

            foreach (var foundationCard in _foundationCards.SelectMany(foundationCards => foundationCards))
                TryToDestroyCard(foundationCard);

            foreach (var deckCard in _deckCards)
                TryToDestroyCard(deckCard);

            foreach (var handCard in _handCards.SelectMany(handCards => handCards))
                TryToDestroyCard(handCard);

            foreach (var columnCard in _columnsCards.SelectMany(columnsCards => columnsCards))
                TryToDestroyCard(columnCard);
        }

        /// <summary>
        /// Builds the views for all four areas at once and replaces the pile lists with the ones
        /// the child views return. The old lists are swapped out here, not destroyed, which is
        /// ResetState's job.
        /// </summary>
        public async Task Init(List<List<CardData>> cardDatasFoundation,
            List<CardData> cardDatasDeck,
            List<List<CardData>> cardDatasHand,
            List<List<CardData>> cardDatasColumn,
            float canvasScaleFactor
        )
        {
            _canvasScaleFactor = canvasScaleFactor;

            var foundationsInitTask = foundationView.Init(cardDatasFoundation);
            var deckInitTask = deckView.InitDeck(cardDatasDeck);
            var handsInitTask = deckView.InitHands(cardDatasHand);
            var columnsInitTask = columnsView.Init(cardDatasColumn);

            // Result is read only after WhenAll completes, so those reads do not block.
            await Task.WhenAll(foundationsInitTask,
                deckInitTask,
                handsInitTask,
                columnsInitTask);

            _foundationCards = foundationsInitTask.Result;
            _deckCards = deckInitTask.Result;
            _handCards = handsInitTask.Result;
            _columnsCards = columnsInitTask.Result;
            IsFirstMoveDone = false;
        }


        /// <summary>
        /// Deals the opening columns from the top of the deck. Each column in turn receives one
        /// more card than its index, one card at a time, and only its last card is turned face up.
        /// </summary>
        public async Task ShowStartCardsAnimation()
        {
            SolitaireAudioPlaybackManager.Instance.PlayDealCardsStart($"{GetHashCode()}");

            for (var placement = CardPlacementType.Column_1; placement <= CardPlacementType.Column_7; placement++)
            {
                // TakeLast(index + 1) takes that many cards from the deck top. For example, a
                // column whose humanized index is 2 takes the top three, reversed so the topmost
                // is dealt first.
                var cardViews = _deckCards.TakeLast(placement.GetHumanizedIndex() + 1).ToList();
                cardViews.Reverse();
                foreach (var cardView in cardViews)
                {
                    await GetCardPlacement(placement).AddCards(new List<CardView> { cardView },
                        _columnsCards[placement.GetHumanizedIndex()], AddCardAnimationType.OneByOne,
                        startAnimationCardSpeedMultiplier);

                    // The dealt card was the deck's last element, so removing the last element
                    // keeps the deck list in step with the animation. The count check covers a
                    // deck that is already empty.
                    if (_deckCards.Count > 0)
                        _deckCards.RemoveAt(_deckCards.Count - 1);
                }

                _columnsCards[placement.GetHumanizedIndex()].Last().FlipCard(true, true);
            }
        }

        /// <summary>
        /// Replays the last recorded move backwards. Steps run in reverse order, and for each step
        /// its flipped cards are flipped back and its cards are added back to From. Those cards are
        /// then cut from the end of To, and the move's points are taken back.
        /// </summary>
        public async void Undo()
        {
            SolitaireAudioPlaybackManager.Instance.PlayUndo();

            IsCardMovementInProgress = true;
            inputBlocker.SetActive(true);

            // The reverse is in place, on the list held by _lastMoveData itself.
            _lastMoveData.MoveSteps.Reverse();
            SolitaireAudioPlaybackManager.Instance.PlayCardTap();
            SolitaireAudioPlaybackManager.Instance.PlayCardDrop2();
            foreach (var moveStep in _lastMoveData.MoveSteps)
            {
                foreach (var cardView in moveStep.CardsToFlip)
                    cardView.FlipCard(!cardView.CardData.IsOpened, true);

                await GetCardPlacement(moveStep.From).AddCards(moveStep.CardsToMove,
                    GetCardViewsInPlacement(moveStep.From),
                    moveStep.CardAnimationType, moveStep.SpeedMultiplier);

                var cardViewsInTo = GetCardViewsInPlacement(moveStep.To);
                // Removes the moved cards from the end of To. For example, To holding 8 cards with
                // 3 moved loses indices 5 to 7, which assumes those cards were still on top.
                cardViewsInTo.RemoveRange(cardViewsInTo.Count - moveStep.CardsToMove.Count,
                    moveStep.CardsToMove.Count);
            }

            inputBlocker.SetActive(false);
            // Negated and flagged as undo, so listeners subtract what the move had added.
            AddPoints(-_lastMoveData.PointsAmount, true);

            IsCardMovementInProgress = false;
        }
        
        /// <summary>
        /// Passing true stops raycasts on all three areas, and false restores them.
        /// </summary>
        public void SetUserInputStatus(bool isBlocked)
        {
            foundationCanvasGroup.blocksRaycasts = !isBlocked;
            deckCanvasGroup.blocksRaycasts = !isBlocked;
            columnsCanvasGroup.blocksRaycasts = !isBlocked;
        }

        /// <summary>
        /// Routes a tap by the card's pile. A deck card draws, Hand_3 and column cards try a move
        /// to a foundation, and Hand_1, Hand_2 and foundation cards do nothing. Every branch,
        /// including the one that throws, turns the input blocker off.
        /// </summary>
        private async void OnCardClicked(CardView cardView)
        {
            inputBlocker.SetActive(true);

            switch (cardView.PlacementType)
            {
                case CardPlacementType.Deck:
                    await HandleDeckClick();
                    inputBlocker.SetActive(false);
                    break;
                case CardPlacementType.Foundation_1:
                case CardPlacementType.Foundation_2:
                case CardPlacementType.Foundation_3:
                case CardPlacementType.Foundation_4:
                case CardPlacementType.Hand_1:
                case CardPlacementType.Hand_2:
                    inputBlocker.SetActive(false);
                    break;
                case CardPlacementType.Hand_3:
                    await HandleCardClick(cardView);
                    inputBlocker.SetActive(false);
                    break;
                case CardPlacementType.Column_1:
                case CardPlacementType.Column_2:
                case CardPlacementType.Column_3:
                case CardPlacementType.Column_4:
                case CardPlacementType.Column_5:
                case CardPlacementType.Column_6:
                case CardPlacementType.Column_7:
                    await HandleCardClick(cardView);
                    inputBlocker.SetActive(false);
                    break;
                default:
                    inputBlocker.SetActive(false);
                    throw new ArgumentException("Unsupported CardPlacementType");
            }
        }

        private void OnCardDrag(CardPointerData data)
        {
            // Dividing by the canvas scale factor turns the pixel delta into canvas units so the
            // card tracks the pointer; for example, a 20 px delta at scale 2 moves the card 10
            // units.
            data.CardView.Drag(data.PointerEventData.delta / _canvasScaleFactor);
        }

        private void OnCardBeginDrag(CardPointerData data)
        {
            // Remembered so StopCardDrag can end this drag from outside.
            _draggingCardPointerData = data;
            CardBeginDragAction();
            SolitaireAudioPlaybackManager.Instance.PlayCardLift();
            inputBlocker.SetActive(true);
            data.CardView.BeginDrag(rootRectTransform);
        }

        /// <summary>
        /// Decides where a dropped card lands. The foundation area is tried first, then the column
        /// area, and a card neither accepts animates back to its start position. IsFirstMoveDone
        /// and CardEndDragAction(true) follow only an accepted drop.
        /// </summary>
        private void OnCardEndDrag(CardPointerData data)
        {
            IsCardMovementInProgress = true;
            _draggingCardPointerData = null;
            inputBlocker.SetActive(false);

            if (data.CardView.rectTransform.IsVisibleInsideParent(foundationView.rectTransform))
                if (LateEndDrag(foundationView.FoundationCardPlacements))
                {
                    IsCardMovementInProgress = false;
                    IsFirstMoveDone = true;
                    CardEndDragAction(true);
                    return;
                }

            if (data.CardView.rectTransform.IsVisibleInsideParent(columnsView.rectTransform))
                if (LateEndDrag(columnsView.ColumnCardPlacements))
                {
                    IsCardMovementInProgress = false;
                    IsFirstMoveDone = true;
                    CardEndDragAction(true);
                    return;
                }

            data.CardView.SmoothReturnToInitialPos().FireAndForget();
            SolitaireAudioPlaybackManager.Instance.PlayCardDrop1();
            CardEndDragAction(false);
            IsCardMovementInProgress = false;
            return;

            // Returns true once it starts a move into one of the given placements. A card no
            // longer in its recorded pile is refused. For each placement, the drop counts when the
            // card overlaps the slot itself or any card in that pile, and the move is legal there.
            bool LateEndDrag(IEnumerable<CardPlacementView> cardPlacementViews)
            {
                if (GetCardViewsInPlacement(data.CardView.PlacementType).IndexOf(data.CardView) < 0) return false;

                foreach (var cardPlacement in cardPlacementViews)
                {
                    if (data.CardView.rectTransform.IsVisibleInsideParent(cardPlacement.rectTransform))
                    {
                        if (!IsPossibleMoveCardToPlacement(data.CardView, cardPlacement)) continue;
                        // The move starts without being awaited, so this method returns while the
                        // animation is still running.
                        MoveCard(data.CardView, cardPlacement).FireAndForget();
                        SolitaireAudioPlaybackManager.Instance.PlayCardDrop1();
                        return true;
                    }

                    // The TakeWhile condition does not depend on the pile card, so this is true
                    // when at least one pile card overlaps the dragged card and the move is legal.
                    if (GetCardViewsInPlacement(cardPlacement.PlacementType)
                        .Where(cardView => data.CardView.rectTransform.IsVisibleInsideParent(cardView.rectTransform))
                        .TakeWhile(cardView => IsPossibleMoveCardToPlacement(data.CardView, cardPlacement)).Any())
                    {
                        MoveCard(data.CardView, cardPlacement).FireAndForget();
                        SolitaireAudioPlaybackManager.Instance.PlayCardDrop1();
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Raises the static end-drag event with the stored data, so OnCardEndDrag handles it like
        /// a normal drop.
        /// </summary>
        public void StopCardDrag()
        {
            if (_draggingCardPointerData != null)
                CardView.EndDragAction(_draggingCardPointerData);
        }

        /// <summary>
        /// Moves a card and every card above it to the destination, and turns up a newly exposed
        /// face-down column card. It shifts the hand slots when the card came from Hand_3, then
        /// scores the move and records it as one undo entry. That entry holds the main step
        /// followed by any hand shift steps.
        /// </summary>
        private async Task MoveCard(CardView cardView, CardPlacementView cardPlacementViewDestination,
            bool isAutoResolve = false, float speedMultiplier = 1)
        {
            var previousCardPlacementType = cardView.PlacementType;
            var cardViewsInFrom = GetCardViewsInPlacement(previousCardPlacementType);
            var cardViewsInTo = GetCardViewsInPlacement(cardPlacementViewDestination.PlacementType);

            var indexOfMovingCard = cardViewsInFrom.IndexOf(cardView);
            // For example, a pile of 6 with the card at index 3 moves indices 3, 4 and 5, a count
            // of 3.
            var count = cardViewsInFrom.Count - indexOfMovingCard;
            var movingCardViews = cardViewsInFrom.GetRange(indexOfMovingCard, count);
            // The cards leave the source list before the animation, so the lists reflect the move
            // immediately.
            cardViewsInFrom.RemoveRange(indexOfMovingCard, count);

            // A flip happens only when the source is a column and the card now on top of it is
            // face down.
            var isNeedToFlipCard = (int)previousCardPlacementType >= (int)CardPlacementType.Column_1 &&
                                   (int)previousCardPlacementType <= (int)CardPlacementType.Column_7 &&
                                   !cardViewsInFrom.IsNullOrEmpty() &&
                                   !cardViewsInFrom.Last().CardData.IsOpened;

            CardView cardToFlip = null;

            if (isNeedToFlipCard)
            {
                cardToFlip = cardViewsInFrom.Last();
                cardToFlip.FlipCard(true, true);
            }

            // Hand shifts run alongside the move animation. Other sources get an already finished
            // empty list, so the WhenAll and the Result read below work the same way.
            var reorganizeHandsTask = previousCardPlacementType == CardPlacementType.Hand_3
                ? ReorganizeCardsInHands()
                : Task.FromResult(new List<MoveData.Step>());

            var moveCardViewTask = cardPlacementViewDestination.AddCards(movingCardViews, cardViewsInTo,
                AddCardAnimationType.OneByOne,
                speedMultiplier);

            await Task.WhenAll(reorganizeHandsTask, moveCardViewTask);
            // Haptic feedback is given only for player moves, not for automatic resolve.
            if (!isAutoResolve)
                HapticManager.Instance.Haptic(HapticPatterns.PresetType.LightImpact);

            var pointsAmountForMove = GetPointsAmountForMove(previousCardPlacementType,
                cardPlacementViewDestination.PlacementType,
                isNeedToFlipCard);
            AddPoints(pointsAmountForMove);

            // Undo uses this step's speed 1 and AllInOne animation when putting the cards back,
            // and uses the flipped card to turn it face down again.
            var moveSteps = new List<MoveData.Step>
            {
                new(movingCardViews, previousCardPlacementType, cardPlacementViewDestination.PlacementType,
                    cardToFlip, 1, AddCardAnimationType.AllInOne)
            };
            moveSteps.AddRange(reorganizeHandsTask.Result);
            AddMove(pointsAmountForMove, moveSteps.ToArray());

            // Automatic resolve skips this check because it already drives the end of the game.
            if (!isAutoResolve)
                TryToResolveBoard();
        }

        /// <summary>
        /// A foundation takes an Ace when empty and otherwise the next value of the same suit, and
        /// takes nothing once full. A column takes a King when empty and otherwise
        /// IsPossibleToStack decides. The deck and hand slots accept no drops.
        /// </summary>
        private bool IsPossibleMoveCardToPlacement(CardView cardView, CardPlacementView cardPlacementView)
        {
            var placementType = cardPlacementView.PlacementType;
            switch (placementType)
            {
                case CardPlacementType.Foundation_1:
                case CardPlacementType.Foundation_2:
                case CardPlacementType.Foundation_3:
                case CardPlacementType.Foundation_4:
                    if (_foundationCards[placementType.GetHumanizedIndex()].Count == MaxCardAmountInFoundation)
                        return false;

                    var foundationCardView = _foundationCards[placementType.GetHumanizedIndex()].LastOrDefault();

                    if (foundationCardView == null)
                        return cardView.CardData.Value == CardValue.Ace;

                    // Value + 1 is the next CardValue member. For example, a foundation topped by
                    // a 5 of one suit accepts only the 6 of that suit.
                    return foundationCardView.CardData.Type == cardView.CardData.Type &&
                           foundationCardView.CardData.Value + 1 == cardView.CardData.Value;
                case CardPlacementType.Column_1:
                case CardPlacementType.Column_2:
                case CardPlacementType.Column_3:
                case CardPlacementType.Column_4:
                case CardPlacementType.Column_5:
                case CardPlacementType.Column_6:
                case CardPlacementType.Column_7:
                    if (_columnsCards[placementType.GetHumanizedIndex()].IsNullOrEmpty())
                        return cardView.CardData.Value == CardValue.King;

                    var columnCardView = _columnsCards[placementType.GetHumanizedIndex()].Last();
                    return IsPossibleToStack(columnCardView, cardView);
                case CardPlacementType.Deck:
                case CardPlacementType.Hand_1:
                case CardPlacementType.Hand_2:
                case CardPlacementType.Hand_3:
                    return false;
                default:
                    throw new ArgumentException("Unsupported CardPlacementType");
            }
        }

        /// <summary>
        /// True when the candidate is the opposite colour (clubs or spades against diamonds or
        /// hearts) and exactly one value below the stack card. Any other suit throws.
        /// </summary>
        private bool IsPossibleToStack(CardView cardViewInStack, CardView candidateCardView)
        {
            var isStackColoursDifferent = cardViewInStack.CardData.Type switch
            {
                CardType.Clubs or CardType.Spades => candidateCardView.CardData.Type is CardType.Diamonds
                    or CardType.Hearts,
                CardType.Diamonds or CardType.Hearts => candidateCardView.CardData.Type is CardType.Clubs
                    or CardType.Spades,
                _ => throw new ArgumentException("Unsupported CardType")
            };

            return isStackColoursDifferent &&
                   cardViewInStack.CardData.Value - 1 == candidateCardView.CardData.Value;
        }

        /// <summary>
        /// Runs after a card leaves Hand_3. All of Hand_2 moves into Hand_3, then the last card of
        /// Hand_1 moves into Hand_2, and each shift is recorded as a step for Undo. It returns null
        /// instead of a list when Hand_3 still has cards.
        /// </summary>
        private async Task<List<MoveData.Step>> ReorganizeCardsInHands()
        {
            var cardViewsInHand3 = _handCards[CardPlacementType.Hand_3.GetHumanizedIndex()];
            if (!cardViewsInHand3.IsNullOrEmpty()) return null;

            var moveSteps = new List<MoveData.Step>();


            var cardViewsInHand2 = _handCards[CardPlacementType.Hand_2.GetHumanizedIndex()];
            if (!cardViewsInHand2.IsNullOrEmpty())
            {
                // The live Hand_2 list is passed in and copied into the step before it is cleared.
                await GetCardPlacement(CardPlacementType.Hand_3).AddCards(cardViewsInHand2, cardViewsInHand3,
                    AddCardAnimationType.OneByOne, fromDeckToHandCardSpeedMultiplier);
                moveSteps.Add(new MoveData.Step(new List<CardView>(cardViewsInHand2), CardPlacementType.Hand_2,
                    CardPlacementType.Hand_3, cardToFlip: null, 1, AddCardAnimationType.AllInOne));
                cardViewsInHand2.Clear();
            }


            var cardViewsInHand1 = _handCards[CardPlacementType.Hand_1.GetHumanizedIndex()];
            if (!cardViewsInHand1.IsNullOrEmpty())
            {
                // Only the top card of Hand_1 shifts, and Hand_2 was just emptied, so Hand_2 ends
                // holding that single card.
                var cardToMove = cardViewsInHand1.Last();

                await GetCardPlacement(CardPlacementType.Hand_2).AddCards(new List<CardView> { cardToMove },
                    cardViewsInHand2,
                    AddCardAnimationType.OneByOne, fromDeckToHandCardSpeedMultiplier);
                moveSteps.Add(new MoveData.Step(new List<CardView> { cardToMove }, CardPlacementType.Hand_1,
                    CardPlacementType.Hand_2, cardToFlip: null, 1, AddCardAnimationType.AllInOne));
                cardViewsInHand1.RemoveAt(cardViewsInHand1.Count - 1);
            }

            return moveSteps;
        }

        /// <summary>
        /// Finishes the game automatically. It sweeps the columns repeatedly, moving each column's
        /// top card to the first foundation that accepts it, until every column is empty. It then
        /// announces the board resolved and plays the finish animation, which the skip button can
        /// cancel.
        /// </summary>
        public async void ContinueResolveBoardAnimation()
        {
            var cancellationTokenSource = new CancellationTokenSource();

            // Ends only when every column is empty, so it relies on each pass being able to move
            // some card to a foundation.
            while (_columnsCards.Any(columnsCards => !columnsCards.IsNullOrEmpty()))
            {
                foreach (var columnsCards in _columnsCards)
                {
                    var card = columnsCards.LastOrDefault();
                    if (card == null) continue;
                    foreach (var placement in foundationView.FoundationCardPlacements)
                    {
                        if (!IsPossibleMoveCardToPlacement(card, placement)) continue;
                        await MoveCard(card, placement, true, autoResolveCardSpeedMultiplier);
                        break;
                    }
                }
            }

            try
            {
                BoardResolved();
                // The skip handler hides the foundation cards, clears the progress flag and
                // cancels the token. The finish animation then throws OperationCanceledException
                // into the catch below.
                skipEndAnimationButton.onClick.AddListener(() =>
                {
                    try
                    {
                        skipEndAnimationButton.onClick.RemoveAllListeners();

                        foreach (var foundationCard in _foundationCards.SelectMany(foundationCard => foundationCard))
                            foundationCard.gameObject.SetActive(false);

                        IsFinishAnimationFlowInProgress = false;
                        cancellationTokenSource.Cancel();
                    }
                    catch (Exception exception)
                    {
                        Debug.LogError($"Error on final animation skip: {exception.Message}");
                    }
                });
                await ShowFinishAnimation(cancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                Debug.Log("Finish animation cancelled by user");
            }
            catch (Exception exception)
            {
                Debug.LogError($"ContinueResolveBoardAnimation catch Exception: {exception.Message}");
            }
            finally
            {
                // Cleanup runs on every path. ReadyToFinish sits in an inner finally so it fires
                // even if this cleanup throws.
                try
                {
                    skipEndAnimationButton.onClick.RemoveAllListeners();
                    endAnimationParent.SetActive(false);
                    cancellationTokenSource.Dispose();
                }
                catch (Exception exception)
                {
                    Debug.LogError($"ContinueResolveBoardAnimation catch Exception: {exception.Message}");
                }
                finally
                {
                    ReadyToFinish();
                }
            }
        }

        /// <summary>
        /// Checks the resolve condition after a player move: empty deck, empty hand slots and no
        /// face-down column card. When it holds, it reports 100 points per remaining column card;
        /// for example, 15 cards give 1500.
        /// </summary>
        private void TryToResolveBoard()
        {
            if (!_deckCards.IsNullOrEmpty()
                || _handCards.Any(cardViews => !cardViews.IsNullOrEmpty())
                || _columnsCards.Any(cardViews => cardViews.Any(cardView => !cardView.CardData.IsOpened))) return;

            BoardReadyToResolve(_columnsCards.Sum(columnsCard =>
                columnsCard.Count * (GetPointsAmountForMove(CardPlacementType.Column_1, CardPlacementType.Foundation_1,
                    false))));
        }

        /// <summary>
        /// Plays the win sequence. The crown enters, a background loop spins crown sprites, and
        /// each foundation pile's cards fly out one by one into endAnimationCardsParent. The crown
        /// jumps between piles and plays its final clip after the last. A local token linked with
        /// the caller's stops the spin at the end, while the caller's token can stop the whole
        /// sequence.
        /// </summary>
        private async Task ShowFinishAnimation(CancellationToken ctx)
        {
            var ctsLocal = new CancellationTokenSource();
            var ctxCombined = CancellationTokenSource.CreateLinkedTokenSource(ctx, ctsLocal.Token);

            endAnimationParent.SetActive(true);
            foreach (var particleSystem in crownInUIParticles)
            {
                particleSystem.Stop();
                particleSystem.Play();
            }
            await endAnimationCrown.PlayAsync(CrownInAnimation, ctxCombined.Token);
            // Runs unawaited. It loops until the linked token is cancelled, and both the normal
            // exit and the cancellation exception put back the default sprite and stop the
            // particles.
            async void StartCrownRotation()
            {
                crownRotationUIParticles.Play();
                try
                {
                    while (!ctxCombined.Token.IsCancellationRequested)
                        foreach (var crownSprite in endAnimationCrownSprites)
                        {
                            endAnimationCrownImage.sprite = crownSprite;
                            await Task.Delay(25, ctxCombined.Token);
                        }

                    endAnimationCrownImage.sprite = defaultCrownSprite;
                    crownRotationUIParticles.Stop();
                }
                catch (Exception)
                {
                    endAnimationCrownImage.sprite = defaultCrownSprite;
                    crownRotationUIParticles.Stop();
                }
            }
            StartCrownRotation();

            // Reversing the outer list sets the order in which piles fly out, and index 0 becomes
            // the former last pile, whose top card jumps first. These in-place reversals leave the
            // foundation lists reordered afterwards.
            _foundationCards.Reverse();

            var firstCard = _foundationCards[0].Last();
            await firstCard.ShowAnimation(CardView.FinalAnimationFirstCardJump);

            for (var i = 0; i < _foundationCards.Count; i++)
            {
                // Reversed so the top card flies first. The first card of each pile waits 100 ms
                // and later ones 20 ms.
                _foundationCards[i].Reverse();
                var delay = 100;
                foreach (var cardView in _foundationCards[i])
                {
                    cardView.ShowAnimation(CardView.FinalAnimationCardFlyOutFoundation).FireAndForget();
                    await Task.Delay(delay, ctxCombined.Token);
                    cardView.FinishAnimationMoveTo(endAnimationCardsParent, Vector3.zero, 2).FireAndForget();
                    delay = 20;
                }

                // Between piles the crown jumps without waiting. After the last pile, the local
                // token is cancelled to stop the sprite loop before the final clip plays.
                if (i < _foundationCards.Count - 1)
                {
                    endAnimationCrown.PlayAsync(CrownJumpAnimation).FireAndForget();
                }
                else
                {
                    ctsLocal.Cancel();
                    foreach (var particleSystem in crownFinalParticles)
                    {
                        particleSystem.Stop();
                        particleSystem.Play();
                    }
                    // These awaits take no token, so a skip pressed here does not interrupt them.
                    await endAnimationCrown.PlayAsync(CrownFinalAnimation);
                    await Task.Delay(200);
                    IsFinishAnimationFlowInProgress = false;
                }
            }
        }

        /// <summary>
        /// A tap on the deck placement runs the same deck handling as tapping a deck card, without
        /// awaiting it.
        /// </summary>
        private void OnCardPlacementClicked(CardPlacementType type)
        {
            if (type == CardPlacementType.Deck)
                HandleDeckClick();
        }

        /// <summary>
        /// Deck raycasts stay off while the action runs, which stops further deck taps during it.
        /// With the deck and all hand slots empty, it returns without doing anything.
        /// </summary>
        private async Task HandleDeckClick()
        {
            deckCanvasGroup.blocksRaycasts = false;
            IsCardMovementInProgress = true;

            if (_deckCards.IsNullOrEmpty())
            {
                if (_handCards.All(cards => cards.IsNullOrEmpty()))
                {
                    deckCanvasGroup.blocksRaycasts = true;
                    IsCardMovementInProgress = false;
                    return;
                }

                SolitaireAudioPlaybackManager.Instance.PlayCardTap();
                await ClearHandToDeck();
                deckCanvasGroup.blocksRaycasts = true;
                IsCardMovementInProgress = false;
            }
            else
            {
                SolitaireAudioPlaybackManager.Instance.PlayCardTap();
                await MoveCardsFromDeckToHand();
                deckCanvasGroup.blocksRaycasts = true;
                IsCardMovementInProgress = false;
            }
        }

        /// <summary>
        /// Recycles every hand slot back into the deck face down. Each slot becomes an undo step
        /// whose cards are also its cards to flip. The gathered cards are reversed, so they go to
        /// the deck starting from the last Hand_3 card and ending with the first Hand_1 card.
        /// </summary>
        private async Task ClearHandToDeck()
        {
            SolitaireAudioPlaybackManager.Instance.PlayCardDrop2();
            var cardViews = new List<CardView>();
            var moveSteps = new List<MoveData.Step>();
            for (var i = 0; i < _handCards.Count; i++)
            {
                cardViews.AddRange(_handCards[i]);
                moveSteps.Add(new MoveData.Step(new List<CardView>(_handCards[i]), CardPlacementType.Hand_1 + i,
                    CardPlacementType.Deck,
                    new List<CardView>(_handCards[i]), fromDeckToHandCardSpeedMultiplier, AddCardAnimationType.AllInOne));
                _handCards[i].Clear();
            }

            cardViews.Reverse();
            foreach (var cardView in cardViews)
                cardView.FlipCard(false, true);

            await GetCardPlacement(CardPlacementType.Deck).AddCards(cardViews, _deckCards,
                AddCardAnimationType.AllInOne, fromDeckToHandCardSpeedMultiplier);

            // Scored as a Hand_3 to Deck move, which GetPointsAmountForMove rates at -20.
            var pointsAmountForMove =
                GetPointsAmountForMove(CardPlacementType.Hand_3, CardPlacementType.Deck, false);
            AddPoints(pointsAmountForMove);
            AddMove(pointsAmountForMove, moveSteps.ToArray());
        }

        /// <summary>
        /// Draws cards from the deck top, as many as there are hand slots. For each card, Hand_2
        /// shifts into Hand_1 and Hand_3 into Hand_2 without waiting, then the card is turned face
        /// up and awaited into Hand_3. All shifts and draws form one undo entry scored 0.
        /// </summary>
        private async Task MoveCardsFromDeckToHand()
        {
            var moveSteps = new List<MoveData.Step>();
            var cardViews = _deckCards.Last(_handCards.Count).ToList();
            cardViews.Reverse();
            foreach (var cardView in cardViews)
            {
                // Shifts use the live lists, so with empty hands three draws leave one card in
                // each slot.
                var cardViewsInHand2 = _handCards[CardPlacementType.Hand_2.GetHumanizedIndex()];
                if (!cardViewsInHand2.IsNullOrEmpty())
                {
                    GetCardPlacement(CardPlacementType.Hand_1)
                        .AddCards(new List<CardView>(cardViewsInHand2),
                            _handCards[CardPlacementType.Hand_1.GetHumanizedIndex()],
                            AddCardAnimationType.OneByOne, fromDeckToHandCardSpeedMultiplier).FireAndForget();
                    moveSteps.Add(new MoveData.Step(new List<CardView>(cardViewsInHand2), CardPlacementType.Hand_2,
                        CardPlacementType.Hand_1, cardToFlip: null, fromDeckToHandCardSpeedMultiplier, AddCardAnimationType.AllInOne));

                    cardViewsInHand2.Clear();
                }

                var cardViewsInHand3 = _handCards[CardPlacementType.Hand_3.GetHumanizedIndex()];
                if (!cardViewsInHand3.IsNullOrEmpty())
                {
                    GetCardPlacement(CardPlacementType.Hand_2)
                        .AddCards(
                            new List<CardView>(cardViewsInHand3),
                            _handCards[CardPlacementType.Hand_2.GetHumanizedIndex()],
                            AddCardAnimationType.OneByOne, fromDeckToHandCardSpeedMultiplier).FireAndForget();
                    moveSteps.Add(new MoveData.Step(new List<CardView>(cardViewsInHand3), CardPlacementType.Hand_3,
                        CardPlacementType.Hand_2, cardToFlip: null, fromDeckToHandCardSpeedMultiplier, AddCardAnimationType.AllInOne));

                    cardViewsInHand3.Clear();
                }

                cardView.FlipCard(true, true);
                SolitaireAudioPlaybackManager.Instance.PlayCardDrop2();
                await GetCardPlacement(CardPlacementType.Hand_3).AddCards(new List<CardView> { cardView },
                    _handCards[CardPlacementType.Hand_3.GetHumanizedIndex()],
                    AddCardAnimationType.OneByOne, fromDeckToHandCardSpeedMultiplier);
                _deckCards.RemoveAt(_deckCards.Count - 1);
                // The drawn card is its own flip target, so Undo turns it face down again.
                moveSteps.Add(new MoveData.Step(new List<CardView> { cardView }, CardPlacementType.Deck,
                    CardPlacementType.Hand_3, cardView, fromDeckToHandCardSpeedMultiplier, AddCardAnimationType.OneByOne));
            }

            AddMove(0, moveSteps.ToArray());
        }

        /// <summary>
        /// Tap-to-move: a face-down card is ignored. A face-up top card is tried against the
        /// foundations in order and goes to the first that accepts it. A card below the top, or one
        /// with no legal foundation, plays the wrong-card shake.
        /// </summary>
        private async Task HandleCardClick(CardView cardView)
        {
            if (!cardView.CardData.IsOpened) return;


            if (cardView.PlacementType == CardPlacementType.Foundation_1)
                return;

            if (GetCardViewsInPlacement(cardView.PlacementType).Last() != cardView)
            {
                ClickIncorrectCard(cardView).FireAndForget();
                return;
            }

            var isMoved = false;
            foreach (var cardPlacement in foundationView.FoundationCardPlacements)
            {
                if (!IsPossibleMoveCardToPlacement(cardView, cardPlacement)) continue;
                IsCardMovementInProgress = true;
                SolitaireAudioPlaybackManager.Instance.PlayCardTap();
                SolitaireAudioPlaybackManager.Instance.PlayCardDrop2();
                await MoveCard(cardView, cardPlacement, speedMultiplier: onClickCardSpeedMultiplier);
                isMoved = true;
                IsCardMovementInProgress = false;
                IsFirstMoveDone = true;
                break;
            }

            if (!isMoved)
                await ClickIncorrectCard(cardView);
        }

        /// <summary>
        /// Plays the wrong-card sound and a rotation on the tapped card and each card above it,
        /// alternating the step flag from card to card. The animations are not awaited, so the
        /// returned task is already complete.
        /// </summary>
        private Task ClickIncorrectCard(CardView cardView)
        {
            SolitaireAudioPlaybackManager.Instance.PlayClickWrongCard();
            var cardViewsInPlacement = GetCardViewsInPlacement(cardView.PlacementType);
            var cardViewsToRotateAnimation =
                cardViewsInPlacement
                    .GetRange(cardViewsInPlacement.IndexOf(cardView),
                        cardViewsInPlacement.Count - cardViewsInPlacement.IndexOf(cardView));
            var stepPosition = false;

            foreach (var cardViewToRotateAnimation in cardViewsToRotateAnimation)
            {
                cardViewToRotateAnimation.PlayRotationAnim(stepPosition).FireAndForget();
                stepPosition = !stepPosition;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Maps a placement type to its live pile list. The range patterns need each group's
        /// members declared consecutively in the enum.
        /// </summary>
        private List<CardView> GetCardViewsInPlacement(CardPlacementType placementType)
        {
            return placementType switch
            {
                >= CardPlacementType.Foundation_1 and <= CardPlacementType.Foundation_4 => _foundationCards[
                    placementType.GetHumanizedIndex()],
                CardPlacementType.Deck => _deckCards,
                >= CardPlacementType.Hand_1 and <= CardPlacementType.Hand_3 => _handCards[
                    placementType.GetHumanizedIndex()],
                >= CardPlacementType.Column_1 and <= CardPlacementType.Column_7 => _columnsCards[
                    placementType.GetHumanizedIndex()],
                _ => throw new ArgumentException("Unsupported CardPlacementType")
            };
        }

        /// <summary>
        /// Same mapping to placement views; the deck and hand slots both come from deckView.
        /// </summary>
        private CardPlacementView GetCardPlacement(CardPlacementType placementType)
        {
            return placementType switch
            {
                >= CardPlacementType.Foundation_1 and <= CardPlacementType.Foundation_4 => foundationView
                    .GetCardPlacementView(placementType),
                CardPlacementType.Deck => deckView.GetCardPlacementView(placementType),
                >= CardPlacementType.Hand_1 and <= CardPlacementType.Hand_3 => deckView.GetCardPlacementView(
                    placementType),
                >= CardPlacementType.Column_1 and <= CardPlacementType.Column_7 => columnsView
                    .GetCardPlacementView(placementType),
                _ => throw new ArgumentException("Unsupported CardPlacementType")
            };
        }

        /// <summary>
        /// Score table: foundation to foundation 0, foundation elsewhere -100, hand to foundation
        /// 100, hand to column 20, hand to deck -20. A column to foundation scores 100, or 120 when
        /// it exposed a face-down card. A column to column scores 0, or 20 on such a flip, and
        /// anything else scores 0.
        /// </summary>
        private int GetPointsAmountForMove(CardPlacementType startPlacementType, CardPlacementType endPlacementType,
            bool isPrevCardFlipped)
        {
            return startPlacementType switch
            {
                >= CardPlacementType.Foundation_1 and <= CardPlacementType.Foundation_4 => endPlacementType switch
                {
                    >= CardPlacementType.Foundation_1 and <= CardPlacementType.Foundation_4 => 0,
                    _ => -100
                },
                >= CardPlacementType.Hand_1 and <= CardPlacementType.Hand_3 => endPlacementType switch
                {
                    >= CardPlacementType.Foundation_1 and <= CardPlacementType.Foundation_4 => 100,
                    >= CardPlacementType.Column_1 and <= CardPlacementType.Column_7 => 20,
                    CardPlacementType.Deck => -20,
                    _ => 0
                },
                >= CardPlacementType.Column_1 and <= CardPlacementType.Column_7 => endPlacementType switch
                {
                    >= CardPlacementType.Foundation_1 and <= CardPlacementType.Foundation_4 =>
                        isPrevCardFlipped ? 120 : 100,
                    >= CardPlacementType.Column_1 and <= CardPlacementType.Column_7 =>
                        isPrevCardFlipped ? 20 : 0,
                    _ => 0
                },
                _ => 0
            };
        }

        private void AddPoints(int amount, bool isUndo = false)
        {
            // No running total is kept in this class; only the delta is reported.
            ScoreUpdated(amount, isUndo);
        }

        /// <summary>
        /// Overwrites the stored move, so only the latest move can be undone, then enables undo and
        /// passes the move to listeners.
        /// </summary>
        private void AddMove(int pointsAmount, params MoveData.Step[] steps)
        {
            _lastMoveData = new MoveData(steps.ToList(), pointsAmount);
            UndoStatusChanged(true);
            CardsMoved(_lastMoveData);
        }
    }
}
