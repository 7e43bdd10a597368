/*
 * Converts a card placement value into its index within its group by subtracting that group's base
 * number.
 */
using System;
using Features.Gameplay.Data;

namespace Core.Extensions
{
    public static class CardPlacementExtension
    {
        public static int GetHumanizedIndex(this CardPlacementType cardPlacementType)
        {
            // Each group subtracts its own base: 100 for foundations, 200 for the deck, 300 for
            // hands and 400 for columns. For example, a column value of 403 gives 3. The result
            // depends on the enum's numeric values, so renumbering the enum changes these indices.
            switch (cardPlacementType)
            {
                case CardPlacementType.Foundation_1:
                case CardPlacementType.Foundation_2:
                case CardPlacementType.Foundation_3:
                case CardPlacementType.Foundation_4:
                    return (int)cardPlacementType - 100;
                case CardPlacementType.Deck:
                    return (int)cardPlacementType - 200;
                case CardPlacementType.Hand_1:
                case CardPlacementType.Hand_2:
                case CardPlacementType.Hand_3:
                    return (int)cardPlacementType - 300;
                case CardPlacementType.Column_1:
                case CardPlacementType.Column_2:
                case CardPlacementType.Column_3:
                case CardPlacementType.Column_4:
                case CardPlacementType.Column_5:
                case CardPlacementType.Column_6:
                case CardPlacementType.Column_7:
                    return (int)cardPlacementType - 400;
                default:
                    // Any value not listed above throws, so a new placement member needs a case
                    // here.
                    throw new ArgumentException("Unsupported cardPlacementType");
            }
        }
    }
}
