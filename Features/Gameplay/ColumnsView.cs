/*
 * Builds the column stacks: the i-th list of card data goes to the i-th column placement, with the
 * default placeholder and no clickable button. The resulting view lists come back in the same
 * order. It also maps column placement types to their placement views.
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
    public class ColumnsView: MonoBehaviour
    {
        [SerializeField] public RectTransform rectTransform;
        [SerializeField] private CardPlacementView[] columnCardPlacements;

        public IEnumerable<CardPlacementView> ColumnCardPlacements => columnCardPlacements;

        public async Task<List<List<CardView>>> Init(IEnumerable<List<CardData>> cardDatas)
        {
            // More lists than column placements causes an index error.
            var initColumnsTasks = 
                cardDatas.Select((t, i) => columnCardPlacements[i].Init(CardPlacementPlaceholderType.Default, 
                false, t)).ToArray();

            // Result is read only after WhenAll completes, so it never blocks.
            await Task.WhenAll(initColumnsTasks);

            return initColumnsTasks.Select(initColumnsTask => initColumnsTask.Result).ToList();
        }
        
        public CardPlacementView GetCardPlacementView(CardPlacementType cardPlacementType)
        {
            if (cardPlacementType >= CardPlacementType.Column_1 
                && cardPlacementType <= CardPlacementType.Column_7)
                return columnCardPlacements[cardPlacementType.GetHumanizedIndex()];

            throw new ArgumentException("Unsupported CardPlacementType for ColumnsView");
        }
    }
}
