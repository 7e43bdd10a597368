/*
 * An immutable pair of the clicked home screen tab and whether its red dot was visible at click
 * time, both set once in the constructor.
 */
using IxbeLor.HomeScreen.Naviagtion;

namespace IxbeLor.HomeScreen.UI
{
    public class BottomNavHomeScreenTabClickData
    {
        public HomeScreenTab HomeScreenTab { get; }
        public bool IsRedDotActive { get; }

        public BottomNavHomeScreenTabClickData(HomeScreenTab homeScreenTab, bool isRedDotActive)
        {
            HomeScreenTab = homeScreenTab;
            IsRedDotActive = isRedDotActive;
        }
    }
}
