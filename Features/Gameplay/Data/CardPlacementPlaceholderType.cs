/*
 * Four kinds of placeholder for a card placement spot, including none.
 */
namespace Features.Gameplay.Data
{
    public enum CardPlacementPlaceholderType
    {
        Default,
        Ace,
        Refresh,
        None
    }
}
