/*
 * Two directions, Up and Down, for stacking cards.
 */
namespace Features.Gameplay
{
    public enum StackCardDirection
    {
        Up,
        Down
    }
}
