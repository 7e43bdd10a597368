/*
 * Base values for each placement group, spaced 100 apart for CardPlacementType.
 */
namespace Features.Gameplay.Data
{
    public enum CardPlacementTypeSupplement
    {
        Foundation = 100,
        Deck = 200,
        Hand = 300,
        Column = 400
    }
}
