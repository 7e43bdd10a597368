/*
 * Spins this object around its local z axis at a set number of degrees per second, using a
 * coroutine that can start on enable and stops on disable.
 */
using System.Collections;
using IxbeLor.Core.Extensions;
using UnityEngine;

namespace IxbeLor.Core.UI
{
    public class ObjectRotator : MonoBehaviour
    {
        [SerializeField, Range(0, 200)] private float rotationSpeed = 5;
        [SerializeField] private bool clockwise;
        [SerializeField] private bool startOnEnable;
        private Coroutine _rotationCoroutine;
        private bool _isRotating;

        private void OnEnable()
        {
            if (startOnEnable)
            {
                StartRotation();
            }
        }

        private void OnDisable()
        {
            StopRotation();
        }

        public void StartRotation()
        {
            this.SafeStartCoroutine(RotateCoroutine(), ref _rotationCoroutine);
        }

        public void StopRotation()
        {
            _isRotating = false;
            this.SafeStopCoroutine(ref _rotationCoroutine);
        }

        private IEnumerator RotateCoroutine()
        {
            _isRotating = true;
            // Starts from the current z angle, so a restart continues from where the object
            // stopped.
            var angle = transform.localRotation.eulerAngles.z;
            while (_isRotating)
            {
                // Waits a frame before each step, so the first turn happens on the next frame.
                // With a speed of 5, the angle grows by 5 degrees per second.
                yield return null;
                angle += Time.deltaTime * rotationSpeed * (clockwise ? -1 : 1);
                transform.localRotation = Quaternion.Euler(0, 0, angle);
            }

            _rotationCoroutine = null;
        }
    }
}
