/*
 * Names every card slot on the table, with each group starting at its CardPlacementTypeSupplement
 * base, so a slot's value is that base plus a zero-based index: four foundations from 100, one
 * deck at 200, three hand slots from 300, seven columns from 400. For example, Column_7 is 400 + 6
 * = 406.
 */
namespace Features.Gameplay.Data
{
    public enum CardPlacementType
    {
        Foundation_1 = CardPlacementTypeSupplement.Foundation,
        Foundation_2 = CardPlacementTypeSupplement.Foundation + 1,
        Foundation_3 = CardPlacementTypeSupplement.Foundation + 2,
        Foundation_4 = CardPlacementTypeSupplement.Foundation + 3,

        Deck = CardPlacementTypeSupplement.Deck,

        Hand_1 = CardPlacementTypeSupplement.Hand,
        Hand_2 = CardPlacementTypeSupplement.Hand + 1,
        Hand_3 = CardPlacementTypeSupplement.Hand + 2,

        Column_1 = CardPlacementTypeSupplement.Column,
        Column_2 = CardPlacementTypeSupplement.Column + 1,
        Column_3 = CardPlacementTypeSupplement.Column + 2,
        Column_4 = CardPlacementTypeSupplement.Column + 3,
        Column_5 = CardPlacementTypeSupplement.Column + 4,
        Column_6 = CardPlacementTypeSupplement.Column + 5,
        Column_7 = CardPlacementTypeSupplement.Column + 6
    }
}
