/*
 * Four bottom nav animation states, with Idle as the zero default.
 */
using UnityEngine;

namespace IxbeLor.HomeScreen.Extensions
{
    public enum BottomNavAnimationState
    {
        Idle,
        HideEnd,
        ShowPlayback,
        ShowEnd
    }
}
