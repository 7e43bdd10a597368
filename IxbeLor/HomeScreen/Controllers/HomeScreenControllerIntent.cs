/*
 * Carries the tab to open first and a callback that receives a loaded tab.
 */
using System;
using IxbeLor.HomeScreen.Naviagtion;

namespace IxbeLor.HomeScreen.Controllers
{
    public class HomeScreenControllerIntent
    {
        public HomeScreenTab StartTab;
        public Action<HomeScreenTab> OnTabLoad;
    }
}
