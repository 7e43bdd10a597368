/*
 * Setting IsStamped stores the flag and shows or hides the stamp graphic to match, while the
 * particle methods just play or stop the serialized particle system.
 */
using UnityEngine;

namespace IxbeLor.Stamps.UI
{
    public class StampItem : MonoBehaviour
    {
        [SerializeField] private GameObject stamp;
        [SerializeField] private ParticleSystem particleSystem;
        
        private bool _isStamped;
        public bool IsStamped
        {
            get => _isStamped;

            set
            {
                _isStamped = value;
                
                stamp.gameObject.SetActive(_isStamped);
            }
        }

        public void PlayParticles()
        {
            particleSystem.Play();
        }
        
        public void StopParticles()
        {
            particleSystem.Stop();
        }
    }
}
