/*
 * Holds one static callback for tab-open requests, which starts as a no-op.
 */
using System;
using IxbeLor.HomeScreen.Naviagtion;

namespace IxbeLor.HomeScreen.Controllers
{
    public static class HomeTabEvents
    {
        public static Action<HomeScreenTab> OpenTabRequested = delegate { };
    }
}
