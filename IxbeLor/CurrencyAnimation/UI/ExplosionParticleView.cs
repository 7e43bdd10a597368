/*
 * Plays a one-shot particle burst in a given color, then destroys its own GameObject after the
 * system's main duration. Seconds become milliseconds, so 1.5 s waits 1500 ms.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace IxbeLor.CurrencyAnimation.UI
{
    public class ExplosionParticleView : MonoBehaviour
    {
        [SerializeField]
        private ParticleSystem particleSystem;

        public async Task Show(Color color)
        {
            var main = particleSystem.main;
            main.startColor = new ParticleSystem.MinMaxGradient(color);
            gameObject.SetActive(true);
            await Task.Delay((int)(main.duration * 1000));
            Destroy(gameObject);
        }
    }
}
