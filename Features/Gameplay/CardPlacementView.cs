/*
 * Shows one spot where cards sit. It sets a placeholder sprite and a button state, builds card
 * views from card data, and lays them out as a stack in which each card is parented to the card
 * below it and offset by a configured spacing. Init creates the views and places them instantly
 * through AddCards. Later moves call AddCards directly with the chosen animation. Clicking the
 * placement raises the static Clicked event with this placement's type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core.Attributes;
using Core.Extensions;
using Features.Gameplay.Data;
using IxbeLor.Core.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Features.Gameplay
{
    public class CardPlacementView: MonoBehaviour
    {
        [SerializeField] public RectTransform rectTransform;
        [SerializeField] private CardPlacementType cardPlacementType;
        [SerializeField] private Button button;
        [SerializeField] private Image placementImage;
        [SerializeField] private GameObject cardsObject;

        [Space, Header("Prefabs")]

        [SerializeField] private CardView cardViewPrefab;

        [Space, Header("Config")] 

        [SerializeField] private StackCardDirection stackCardDirection;
        /// <summary>
        /// Zero or less means no limit: offsets never collapse to zero and shadows are never
        /// switched off.
        /// </summary>
        [SerializeField] private int maxVisibleCardsInStack;
        [SerializeField] private float spaceBetweenClosedCardsInStack;
        [SerializeField] private float spaceBetweenOpenedCardsInStack;

        [Space, Header("Res")]

        [EnumNamedArray(typeof(CardPlacementPlaceholderType))]
        [SerializeField] private Sprite[] placementSprites;

        /// <summary>
        /// Starts as an empty delegate so OnClicked can invoke it while nothing has subscribed.
        /// </summary>
        public static Action<CardPlacementType> Clicked = delegate {};

        public CardPlacementType PlacementType => cardPlacementType;

        private void OnEnable()
        {
            // Paired with the removal in OnDisable so that re-enabling the object never registers
            // the handler twice.
            button.onClick.AddListener(OnClicked);
        }

        private void OnDisable()
        {
            button.onClick.RemoveListener(OnClicked);
        }

        public async Task<List<CardView>> Init(CardPlacementPlaceholderType placementPlaceholderType, bool isInteractable, List<CardData> cardDatas)
        {
            Sprite placementSprite;
            Color placementColor;

            switch (placementPlaceholderType)
            {
                case CardPlacementPlaceholderType.Default:
                case CardPlacementPlaceholderType.Refresh:
                case CardPlacementPlaceholderType.Ace:
                    // Relies on placementSprites being ordered by the enum's values, so Refresh,
                    // for example, reads the slot at its own numeric value.
                    placementSprite = placementSprites[(int) placementPlaceholderType];
                    placementColor = Color.white;
                    break;
                case CardPlacementPlaceholderType.None:
                    placementSprite = null;
                    // A clear color hides the placeholder image altogether.
                    placementColor = Color.clear;
                    break;
                default:
                    Debug.LogError("Unsupported CardPlacementPlaceholderType");
                    placementSprite = null;
                    placementColor = Color.clear;
                    break;
            }

            placementImage.color = placementColor;
            placementImage.sprite = placementSprite;
            button.interactable = isInteractable;

            // New views start under cardsObject. With no animation AddCard reaches no await, so
            // every card is stacked before the await below completes.
            var cardViews = InitCards(cardDatas);

            var cardsInStackView = new List<CardView>();
            await AddCards(cardViews, cardsInStackView, AddCardAnimationType.None);

            return cardsInStackView;
        }

        /// <summary>
        /// Appends cardsToAdd to cardInStackViews in order, mutating the caller's list, and moves
        /// each view onto the current top card.
        /// </summary>
        public async Task AddCards(List<CardView> cardsToAdd, List<CardView> cardInStackViews, AddCardAnimationType animationType, float speedMultiplier = 1f)
        {
            // The query is lazy, so each AddCard starts only when the loop pulls it, after the
            // previous card was added, and LastOrDefault sees that newly stacked card. With
            // OneByOne each move finishes before the next one starts, while AllInOne returns at
            // once so all cards fly together. Example: with a stack of [A], adding B and C parents
            // B to A and C to B.
            var tasks = cardsToAdd
                .Select(cardView => new { cardView, lastCardView = cardInStackViews.LastOrDefault() })
                .Select(entry => AddCard(entry.cardView, entry.lastCardView != null ? entry.lastCardView.transform : cardsObject.transform, cardInStackViews, animationType, speedMultiplier));

            foreach (var task in tasks)
            {
                var newCardView = await task;
                cardInStackViews.Add(newCardView);
            }
        }

        private List<CardView> InitCards(List<CardData> cardDatas)
        {
            var cardViews = new List<CardView>();

            foreach (var cardData in cardDatas)
            {
                var cardViewObject = Instantiate(cardViewPrefab, cardsObject.transform);
                cardViewObject.Init(cardData, true);
                
                cardViews.Add(cardViewObject);
            }
            
            return cardViews;
        }

        private async Task<CardView> AddCard(CardView cardView, Transform parent, IReadOnlyCollection<CardView> cardInStackViews, AddCardAnimationType animationType, float speedMultiplier)
        {
            // The count and the IsOpened flag of the current top card choose the offset, and an
            // empty stack gets the origin.
            var lastCardView = cardInStackViews.LastOrDefault();
            var isPrevCardOpened = lastCardView != null && lastCardView.CardData.IsOpened;

            switch (animationType)
            {
                case AddCardAnimationType.None:
                    cardView.ForceMoveTo(parent, GetPositionForNextCard(cardInStackViews.Count, isPrevCardOpened));
                    break;
                case AddCardAnimationType.OneByOne:
                    await cardView.SmoothMoveTo(parent, GetPositionForNextCard(cardInStackViews.Count, isPrevCardOpened), speedMultiplier);
                    break;
                case AddCardAnimationType.AllInOne:
                    cardView.SmoothMoveTo(parent, GetPositionForNextCard(cardInStackViews.Count, isPrevCardOpened), speedMultiplier).FireAndForget("no name");
                    break;
            }

            cardView.PlacementType = cardPlacementType;

            // Stacks with no limit keep every shadow on.
            if (maxVisibleCardsInStack <= 0)
            { 
                cardView.EnableShadow(true);
                return cardView;
            }
            
            // Example: with a limit of 3 and 4 cards already stacked, the card underneath loses
            // its shadow and only the new top card shows one.
            if (cardInStackViews.Count > maxVisibleCardsInStack)
            {
                cardInStackViews.Last().EnableShadow(false);
            }            
            
            cardView.EnableShadow(true);
            return cardView;
        }
        
        /// <summary>
        /// Returns a local offset from the parent, which is the previous card, so offsets add up
        /// along the stack. Example: for Down with closed spacing 20 and opened spacing 40, a card
        /// on a closed card sits 20 below it and on an opened card 40 below. Once the stack already
        /// holds maxVisibleCardsInStack cards, the offset is zero and each further card lies
        /// exactly on the top one.
        /// </summary>
        private Vector3 GetPositionForNextCard(int cardsAmountAlreadyInStack, bool isPrevCardOpened)
        {
            if (cardsAmountAlreadyInStack == 0)
                return Vector3.zero;

            var isMaxVisibleReached = cardsAmountAlreadyInStack >= maxVisibleCardsInStack;
            if (maxVisibleCardsInStack <= 0)
                isMaxVisibleReached = false;
            
            switch (stackCardDirection)
            {
                case StackCardDirection.Up:
                    return !isMaxVisibleReached
                        ? Vector3.up * (isPrevCardOpened ? spaceBetweenOpenedCardsInStack : spaceBetweenClosedCardsInStack)
                        : Vector3.zero;
                case StackCardDirection.Down:
                    return !isMaxVisibleReached
                        ? Vector3.down * (isPrevCardOpened ? spaceBetweenOpenedCardsInStack : spaceBetweenClosedCardsInStack)
                        : Vector3.zero;
                default:
                    // Any direction other than Up or Down throws.
                    throw new ArgumentException("Unsupported StackCardDirection");
            }
        }

        private void OnClicked()
        {
            Clicked.Invoke(cardPlacementType);
        }
    }
}
