/*
 * Shows one playing card on a Unity UI canvas. It displays the front or back sprite for its
 * CardData and animates flips, rotations and moves through TaskHelper.ProgressInTime. Clicks and
 * drags are forwarded to other code through static actions. Drag events are raised only while the
 * card is open, and BeginDrag stores the parent and position that SmoothReturnToInitialPos later
 * moves back to. Init has to run before flipping or dragging, because those read CardData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core.Attributes;
using Core.Extensions;
using Features.Gameplay.Data;
using JetBrains.Annotations;
using PelsaVan.WarpGrid;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Features.Gameplay
{
    /// <summary>
    /// Pairs the card that raised a drag event with its pointer event, so one static action can
    /// carry both.
    /// </summary>
    public class CardPointerData
    {
        public CardView CardView { get; }
        public PointerEventData PointerEventData { get; }

        public CardPointerData(CardView cardView, PointerEventData pointerEventData)
        {
            CardView = cardView;
            PointerEventData = pointerEventData;
        }
    }
    
    public class CardView : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
    {
        public const string FinalAnimationFirstCardJump = "FinalAnimationFirstCardJump";
        public const string FinalAnimationCardFlyOutFoundation = "FinalAnimationCardFlyOutFoundation";
        
        [SerializeField] public Animation animationComponent;
        [SerializeField] public RectTransform rectTransform;
        [SerializeField] private Button button;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private GameObject rotationPivot;
        [Space] 
        [SerializeField] private GameObject shadowObject;
        [SerializeField] private Image image;
        [SerializeField] private WarpGrid warpGridForFinalAnim;
        [SerializeField] private List<Vector3> cardRotationsLeft;
        [SerializeField] private List<Vector3> cardRotationsRight;

        [Space, Header("Config")] 
        
        [SerializeField] private float cardMoveDuration = 1f;
        [SerializeField] private float cardFlipDuration = 1f;
        [SerializeField] private float cardRotateDuration = 1f;


        [Space, Header("Res")]

        [SerializeField] private Sprite backSprite;
        [SerializeField] private CardSpriteData[] cardFrontImageSprites;

        /// <summary>
        /// These are static, so every card shares them and subscribers stay attached beyond any
        /// single card. The empty delegates let them be invoked with no subscriber and no null
        /// check.
        /// </summary>
        public static Action<CardPointerData> DragAction = delegate {};
        public static Action<CardPointerData> BeginDragAction = delegate {};
        public static Action<CardPointerData> EndDragAction = delegate {};
        public static Action<CardView> ClickAction = delegate {};

        private Transform _parentBeforeDrag;
        private Vector3 _posBeforeDrag;

        /// <summary>
        /// Any exception from PlayAsync is caught and only logged as a warning, so awaiting this
        /// task never throws.
        /// </summary>
        public async Task ShowAnimation(string animName)
        {
            try
            {
                await animationComponent.PlayAsync(animName);
            }
            catch (Exception)
            {
                Debug.LogWarning("Cant play " + animName);
            }
        }


        public CardPlacementType PlacementType { get; set; }
        public CardData CardData { get; set; }


        /// <summary>
        /// The listener is added on enable and removed on disable, so re-enabling the object does
        /// not register OnClicked twice.
        /// </summary>
        private void OnEnable()
        {
            button.onClick.AddListener(OnClicked);
        }

        private void OnDisable()
        {
            button.onClick.RemoveListener(OnClicked);
        }


        private void OnClicked()
        {
            ClickAction(this);
        }

        /// <summary>
        /// CardData is set first because FlipCard reads and writes it. The initial flip runs
        /// without animation.
        /// </summary>
        public void Init(CardData cardData, bool isShadowNeed)
        {
            CardData = cardData;
            FlipCard(cardData.IsOpened, false);
            shadowObject.SetActive(isShadowNeed);
        }

        /// <summary>
        /// The flip animates in two halves of cardFlipDuration. The pivot turns from 0 to 90
        /// degrees on Y, so the card is edge-on when the sprite swaps, then it turns back. With no
        /// rotationPivot, or with isAnimationNeed false, only the sprite changes.
        /// </summary>
        public async void FlipCard(bool isCardOpened, bool isAnimationNeed = true)
        {
            if (isAnimationNeed && rotationPivot != null)
                await TaskHelper.ProgressInTime(cardFlipDuration / 2, 
                    f => rotationPivot.transform.eulerAngles = Vector3.Lerp(Vector3.zero, new Vector3(0, 90, 0), f), true);
            
            CardData.IsOpened = isCardOpened;

            // An open card looks up the cardFrontImageSprites entry whose Type matches and indexes
            // its sprites by the numeric Value; a Value that casts to 5 picks element 5. If no
            // entry matches, ArgumentException is thrown. A closed card shows backSprite.
            var nextSprite = CardData.IsOpened
                ? cardFrontImageSprites.FirstOrDefault(data => data.Type == CardData.Type) is { } cardSpriteData
                    ? CardData.Value switch
                    {
                        _ => cardSpriteData.CardFrontImageSprites[(int)CardData.Value],
                    }
                    : throw new ArgumentException("Unsupported CardType")
                : backSprite;
            
            image.sprite = nextSprite;
            
            // The warp grid texture comes from the same entry's texture array, indexed the same
            // way, and is set only for an open card.
            if (CardData.IsOpened && cardFrontImageSprites.FirstOrDefault(data => data.Type == CardData.Type) is { } cardSpriteDataTexture2D)
                warpGridForFinalAnim.texture =cardSpriteDataTexture2D.CardFrontImageTextures[(int)CardData.Value];
            
            if (isAnimationNeed && rotationPivot != null)
                await TaskHelper.ProgressInTime(cardFlipDuration / 2,
                    f => rotationPivot.transform.eulerAngles = Vector3.Lerp(new Vector3(0, 90, 0), Vector3.zero, f), true);
        }

        public async Task PlayRotationAnim(bool isReverse)
        {
            canvasGroup.blocksRaycasts = false;

            // isReverse selects the left list. Each rotation gets an equal share of
            // cardRotateDuration, so 1 second over 4 rotations gives 0.25 seconds per step.
            List<Vector3> rotations = isReverse ? cardRotationsLeft : cardRotationsRight;
            var durationPerStep = cardRotateDuration / rotations.Count;

            foreach (var cardRotation in rotations)
            {
                // The start rotation is captured before each step, so the Lerp runs from a fixed
                // start to that step's target.
                var pivotRotation = rotationPivot.transform.rotation;
                await TaskHelper.ProgressInTime(durationPerStep,
                    f => rotationPivot.transform.rotation = Quaternion.Lerp(
                        pivotRotation, Quaternion.Euler(cardRotation), f), true);
            }

            canvasGroup.blocksRaycasts = true;
        }

        public void EnableShadow(bool enable)
        {
            shadowObject.SetActive(enable);
        }

        public void ForceMoveTo(Transform parent, Vector3 position)
        {
            transform.SetParent(parent);
            transform.localPosition = position;
        }

        /// <summary>
        /// A non-null parent that differs from the current one is applied at once; a null parent
        /// keeps the card where it is parented. Raycasts are blocked off for the whole move.
        /// </summary>
        public async Task SmoothMoveTo([CanBeNull] Transform parent, Vector3 position, float speedMultiplier = 1f)
        {
            canvasGroup.blocksRaycasts = false;
            
            if (parent != null && parent != transform.parent)
            {
                transform.SetParent(parent);
            }
            
            if (position != transform.localPosition)
            {
                // The Lerp starts from the current localPosition on each update rather than a
                // stored start. A speedMultiplier of 2 with a cardMoveDuration of 1 gives 0.5
                // seconds.
                await TaskHelper.ProgressInTime(cardMoveDuration / speedMultiplier, 
                    f => transform.localPosition = Vector3.Lerp(transform.localPosition, position, f), true);
            }

            canvasGroup.blocksRaycasts = true;
        }

        /// <summary>
        /// The card is deactivated only after the move has finished.
        /// </summary>
        public async Task FinishAnimationMoveTo(Transform parent, Vector3 position, float speedMultiplier = 1f)
        {
            await SmoothMoveTo(parent, position, speedMultiplier);
            gameObject.SetActive(false);
        }
        
        /// <summary>
        /// This uses the values stored by BeginDrag. Before any drag, the parent is null (so the
        /// parent is kept) and the position is zero.
        /// </summary>
        public async Task SmoothReturnToInitialPos()
        {
            await SmoothMoveTo(_parentBeforeDrag, _posBeforeDrag);
        }

        /// <summary>
        /// The argument is added as a delta, not set as an absolute position.
        /// </summary>
        public void Drag(Vector2 anchoredPosition)
        {
            rectTransform.anchoredPosition += anchoredPosition;
        }

        /// <summary>
        /// Reparenting to the root draws the card above its old siblings. Turning raycasts off lets
        /// the pointer reach objects underneath; they are turned back on at the end of
        /// SmoothMoveTo.
        /// </summary>
        public void BeginDrag(RectTransform rootRectTransform)
        {
            _posBeforeDrag = transform.localPosition;
            _parentBeforeDrag = transform.parent;
            rectTransform.SetParent(rootRectTransform);
            canvasGroup.blocksRaycasts = false;
        }
        
        /// <summary>
        /// A closed card raises no drag event. The three handlers only forward the event, and any
        /// actual movement is left to subscribers.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            if (!CardData.IsOpened)
                return;
            
            DragAction(new CardPointerData(this, eventData));
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (!CardData.IsOpened)
                return;
            
            BeginDragAction(new CardPointerData(this, eventData));
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (!CardData.IsOpened)
                return;
            
            EndDragAction(new CardPointerData(this, eventData));
        }
    }
}
