/*
 * Declares an empty landing screen view whose intent carries no data.
 */
using IxbeLor.Core.Navigation;

namespace Features.Landing
{
    public class SolitaireLandingScreenView : NavView<EmptyIntent>
    {
    }
}
