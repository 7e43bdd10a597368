/*
 * Holds the references for one battle-pass win point (its canvas group, score text and particle
 * system) so that an animating view can set its score, fade it and trigger its particles.
 */
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Utils;
using TMPro;
using UnityEngine;

namespace IxbeLor.VIP.UI
{
    public class VipBattlePassWinPoint : MonoBehaviour
    {
        public CanvasGroup CanvasGroup => canvasGroup;
        public TextMeshProUGUI ScoreText => scoreText;
        
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private TextMeshProUGUI scoreText;
        [SerializeField] private float fadeInDurationInSec = 0.3f;
        [SerializeField] private ParticleSystem particles;

        public async Task StartFadeOut(CancellationToken ct)
        {
            // The awaited helper calls the lambda with a progress value t over fadeInDurationInSec
            // seconds, and alpha is set to t directly, so visibility follows t. The token ct is
            // passed through to the helper.
            await TaskHelper.ProgressInTime(fadeInDurationInSec, t => { canvasGroup.alpha = t; }, false, ct);
        }

        public void StartParticles()
        {
            particles.Play();
        }
    }
}
