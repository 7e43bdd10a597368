/*
 * Two slide states for a screen: Initial, the zero default, and Raised.
 */
namespace IxbeLor.Core.UI
{
    public enum ScreenSlidePosition
    {
        Initial,
        Raised,
    }
}
