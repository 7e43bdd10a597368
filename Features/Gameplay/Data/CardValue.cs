/*
 * Card ranks in ascending order, so Ace is 0 and King is 12.
 */
namespace Features.Gameplay.Data
{
    public enum CardValue
    {
        Ace,
        Two,
        Three,
        Four,
        Five,
        Six,
        Seven,
        Eight,
        Nine,
        Ten,
        Jack,
        Queen,
        King
    }
}
