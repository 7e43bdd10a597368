/*
 * Thin layer over NavManager for home screen tabs: ShowTab forwards the intent to the controller's
 * view, CloseTab closes one controller by type, and CloseAll closes every registered controller.
 */
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using UnityEngine;

namespace IxbeLor.HomeScreen.Naviagtion
{
    public class HomeScreenNavigation : NavManager
    {
        public void ShowTab<T>(object intent) where T : BaseViewController
        {
            ShowViewForController<T>(intent);
        }

        public void CloseTab<T>() where T : BaseViewController
        {
            GetViewController<T>().Close();
        }

        public void CloseAll()
        {
            foreach (BaseViewController viewController in viewControllers)
            {
                viewController.Close();
            }
        }
    }
}
