/*
 * Owns the deck placement and the hand placements. The deck is set up with the refresh placeholder
 * and a clickable button. Each hand gets no placeholder and no button, and receives the i-th list
 * of card data. Placement types Hand_1 through Hand_3 and Deck resolve to these views, and any
 * other type throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core.Extensions;
using Features.Gameplay.Data;
using UnityEngine;

namespace Features.Gameplay
{
    public class DeckView : MonoBehaviour
    {
        [SerializeField] public RectTransform rectTransform;
        [SerializeField] private CardPlacementView deckCardPlacement;
        [SerializeField] private CardPlacementView[] handCardPlacements;

        public async Task<List<CardView>> InitDeck(List<CardData> cardDatas)
        {
           return await deckCardPlacement.Init(CardPlacementPlaceholderType.Refresh, true, 
                cardDatas);
        }

        public CardPlacementView GetCardPlacementView(CardPlacementType cardPlacementType)
        {
            return cardPlacementType switch
            {
                >= CardPlacementType.Hand_1 and <= CardPlacementType.Hand_3 => handCardPlacements[
                    cardPlacementType.GetHumanizedIndex()],
                >= CardPlacementType.Deck and <= CardPlacementType.Deck => deckCardPlacement,
                _ => throw new ArgumentException("Unsupported CardPlacementType for DeckView")
            };
        }

        public async Task<List<List<CardView>>> InitHands(IEnumerable<List<CardData>> cardDatas)
        {
            var initHandsTasks =
                cardDatas.Select((t, i) => handCardPlacements[i].Init(CardPlacementPlaceholderType.None,
                    false, t)).ToArray();

            await Task.WhenAll(initHandsTasks);

            // Each hand's view list is returned in input order after all hands are set up, so
            // reading Result never blocks.
            return initHandsTasks.Select(initHandsTask => initHandsTask.Result).ToList();
        }
    }
}
