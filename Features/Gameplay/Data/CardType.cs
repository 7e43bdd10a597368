/*
 * The four card suits in alphabetical order, starting at Clubs = 0.
 */
namespace Features.Gameplay.Data
{
    public enum CardType
    {
        Clubs,
        Diamonds,
        Hearts,
        Spades
    }
}
