/*
 * Defines AnimationState with four values; Idle is zero and so is the default.
 */
using IxbeLor.Core.Analytics;
using IxbeLor.Managers;
using TMPro;
using UnityEngine;

namespace IxbeLor.CurrencyAnimation.Extensions
{
    public enum AnimationState
    {
        Idle,
        Playback,
        End,
        Unknown
    }
}
