/*
 * Five home tabs in declared order; Store, not Home, is zero.
 */
namespace IxbeLor.HomeScreen.Naviagtion
{
    public enum HomeScreenTab
    {
        Store,
        Results,
        Home,
        Gift,
        Profile
    }
}
