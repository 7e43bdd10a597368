/*
 * Exposes the canvas group and score text of a win-point marker and plays its particles.
 * StartFadeOut drives the group's alpha through TaskHelper.ProgressInTime over
 * fadeInDurationInSec, and the token can cancel it.
 */
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Utils;
using TMPro;
using UnityEngine;

namespace IxbeLor.TrophyRoyale.UI
{
    public class TrophyRoyaleWinPoint : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroup canvasGroup;

        [SerializeField]
        private TextMeshProUGUI scoreText;

        [SerializeField]
        private ParticleSystem particles;

        [SerializeField]
        private float fadeInDurationInSec = 0.3f;
        
        public CanvasGroup CanvasGroup => canvasGroup;
        public TextMeshProUGUI ScoreText => scoreText;

        public async Task StartFadeOut(CancellationToken ct)
        {
            // Each progress value t is written directly to alpha.
            await TaskHelper.ProgressInTime(fadeInDurationInSec, t => canvasGroup.alpha = t, false, ct);
        }

        public void StartParticles()
        {
            particles.Play();
        }
    }
}
