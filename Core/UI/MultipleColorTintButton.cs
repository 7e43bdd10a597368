/*
 * A Unity UI Button whose color-tint transition tints every Graphic in its hierarchy, not only its
 * target graphic. Other transition modes fall back to the base Button behaviour.
 */
using IxbeLor.Core.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Core.UI
{
    public class MultipleColorTintButton : Button
    {
        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            // While the button is inactive in the hierarchy, the transition is skipped and no tint
            // is applied.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            if (transition == Transition.ColorTint)
            {
                Color color;
                switch (state)
                {
                    case SelectionState.Normal: color = colors.normalColor; break;
                    case SelectionState.Highlighted: color = colors.highlightedColor; break;
                    case SelectionState.Pressed:     color = colors.pressedColor; break;
                    case SelectionState.Selected:    color = colors.selectedColor; break;
                    case SelectionState.Disabled:    color = colors.disabledColor; break;
                    // Any state not listed above tints to black.
                    default: color = Color.black; break;
                }

                // This includes Graphic components on the button's own object and, with the
                // default arguments, skips inactive children.
                var graphics = GetComponentsInChildren<Graphic>();
                
                if (graphics.IsNullOrEmpty())
                {
                    return;
                }

                foreach (var graphic in graphics)
                {
                    // Each graphic gets the state color times colorMultiplier. An instant
                    // transition uses zero duration, otherwise fadeDuration applies. The two true
                    // arguments ignore time scale and also fade alpha.
                    graphic.CrossFadeColor(color * colors.colorMultiplier, instant ? 0f : colors.fadeDuration, true, true);
                }
            }
            else
            {
                base.DoStateTransition(state, instant);
            }
            
        }
    }
}
