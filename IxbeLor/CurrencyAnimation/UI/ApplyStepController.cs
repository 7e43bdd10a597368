/*
 * Abstract Unity component that exposes a target RectTransform and a per-step amount update, with
 * an optional pop animation.
 */
using UnityEngine;

namespace IxbeLor.CurrencyAnimation.UI
{
    public abstract class ApplyStepController : MonoBehaviour
    {
        public abstract RectTransform TargetRect { get; }
        public abstract void ApplyStepAmount(int stepNumber, bool withPopAnimation = false);
    }
}
