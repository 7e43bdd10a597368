/*
 * Holds the solitaire board's foundation card placements. Init fills them from card lists in
 * parallel and returns the views each placement creates, in input order. GetCardPlacementView maps
 * a foundation placement type to its serialized placement.
 */
using System;
using Core.Extensions;
using Features.Gameplay.Data;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Features.Gameplay
{
    public class FoundationView : MonoBehaviour
    {
        [SerializeField]
        public RectTransform rectTransform;
        [SerializeField]
        private CardPlacementView[] foundationCardPlacements;
        public IEnumerable<CardPlacementView> FoundationCardPlacements => this.foundationCardPlacements;

        public async Task<List<List<CardView>>> Init(IEnumerable<List<CardData>> cardDatas)
        {
            // The i-th card list goes to the i-th placement with an Ace placeholder. ToArray
            // starts every Init at once, and more lists than placements throws before any await.
            var initFoundationsTasks = cardDatas.Select((t, i) => this.foundationCardPlacements[i].Init(CardPlacementPlaceholderType.Ace, false, t)).ToArray();
            await Task.WhenAll(initFoundationsTasks);

            // Reading Result is non-blocking here because WhenAll has already completed every
            // task.
            return initFoundationsTasks.Select(initFoundationsTask => initFoundationsTask.Result).ToList();
        }

        public CardPlacementView GetCardPlacementView(CardPlacementType cardPlacementType)
        {
            // Only the four foundation types pass; any other type throws.
            if (cardPlacementType is >= CardPlacementType.Foundation_1 and <= CardPlacementType.Foundation_4)
            {
                return foundationCardPlacements[cardPlacementType.GetHumanizedIndex()];
            }

            throw new ArgumentException("Unsupported CardPlacementType for FoundationView");
        }
    }
}
