/*
 * Shows loading progress as a slider and a percent label.
 */
using IxbeLor.Core.Navigation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Features.Loading
{
    public class SolitaireLoadingScreenView : NavView<EmptyIntent>
    {
        [SerializeField]
        private Slider progressSlider;
        [SerializeField]
        private TextMeshProUGUI progressTextField;
        
        public override void ResetState()
        {
            progressSlider.value = 0;
            progressTextField.text = string.Empty;
        }

        public void UpdateProgress(int progress)
        {
            // Progress is a 0–100 percentage: 45 sets the slider to 0.45 and the label to 45%.
            progressSlider.value = progress / 100f;
            progressTextField.text = $"{progress}%";
        }
    }
}
