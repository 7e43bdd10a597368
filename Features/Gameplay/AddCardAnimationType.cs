/*
 * Options for animating added cards: none, one by one, or all together.
 */
namespace Features.Gameplay
{
    public enum AddCardAnimationType
    {
        None,
        OneByOne,
        AllInOne
    }
}
