/*
 * Shows a floating score change once: it writes the signed amount in a plus or minus color, fades
 * and drifts the text, then destroys its own game object.
 */
using Core.Attributes;
using IxbeLor.Core.Utils;
using TMPro;
using UnityEngine;

namespace Features.Gameplay
{
    public class ScoreAddView : MonoBehaviour
    {
        [Space, Header("Config")] 
        
        [SerializeField] private float animationSpeed = 1f;
        
        [SerializeField] private TextMeshProUGUI scoreText;
        [SerializeField] private Color plusTextColor;
        [SerializeField] private Color minusTextColor;

        public async void Show(int amount)
        {
            // Example: 5 shows "+5" in the plus color, and -5 shows "-5" from ToString in the
            // minus color.
            switch (amount)
            {
                case >0:
                    scoreText.text = $"+{amount}";
                    scoreText.color = plusTextColor;
                    break;
                case 0:
                    scoreText.text = $"-{amount}";
                    scoreText.color = minusTextColor;
                    break;
                default:
                    scoreText.text = amount.ToString();
                    scoreText.color = minusTextColor;
                    break;
            }
            
            gameObject.SetActive(true);

            await TaskHelper.ProgressInTime(animationSpeed, f =>
            {
                // Mathf.Lerp clamps its input, so doubling f makes the text fully transparent once
                // f reaches 0.5. The move lerps from the current position toward (0, 50, 0).
                scoreText.alpha = Mathf.Lerp(1, 0, f * 2);
                transform.localPosition = Vector3.Lerp(transform.localPosition, new Vector3(0, 50, 0), f);
            }, true);
            
            // The view is one-shot, so each score change needs a new instance.
            Destroy(gameObject);
        }
    }
}
