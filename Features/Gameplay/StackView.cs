/*
 * Bundles a card placement view with a pointer event into a read-only pair, as CardPointerData
 * does for single cards.
 */
namespace Features.Gameplay
{
    public class CardPlacementPointerData
    {
        public CardPlacementView CardPlacementView { get; }
        public UnityEngine.EventSystems.PointerEventData PointerEventData { get; }

        public CardPlacementPointerData(CardPlacementView cardPlacementView, UnityEngine.EventSystems.PointerEventData pointerEventData)
        {
            CardPlacementView = cardPlacementView;
            PointerEventData = pointerEventData;
        }
    }
}
