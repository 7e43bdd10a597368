/*
 * Spins this object about its z axis, then eases it onto a chosen angle. StartRotateAnimation
 * picks a random curve. Each frame it rotates by speed times the curve's value at elapsed/total
 * time. StopRotateAnimation clears _isRotating, which ends that loop. Keeping the elapsed time and
 * the same curve, it then moves from the current angle to the target and snaps to the target at
 * the end. Stop does nothing unless a spin is running, and OnDisable resets the shared state.
 */
namespace IxbeLor.Core.UI {
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Extensions;
    using UnityEngine;
    public class CurveObjectRotator : MonoBehaviour {
        [SerializeField] private float spinRotateTotalTimeInSec = 5f;
        [SerializeField] private List<AnimationCurve> animationCurves;
        private bool _isRotating;
        private int _spinAnimationCurveIndex;

        public float SpinCurrentTime => _spinCurrentTime;

        private float _spinCurrentTime;

        public bool IsRotating => _isRotating;

        public float SpinRotateTotalTimeInSec => spinRotateTotalTimeInSec;

        private void OnDisable() {
            _isRotating = false;
            _spinCurrentTime = 0f;
            _spinCurrentTime = 0f;
            _spinAnimationCurveIndex = 0;
        }

        public void Rotate(float maxAngle) {
            transform.Rotate(Vector3.forward, maxAngle);
        }

        public void StartRotateAnimation(float speed) {
            StartRotateAnimationAsync(speed).FireAndForget();
        }

        private async Task StartRotateAnimationAsync(float speed) {
            if (_isRotating)
                return;
            _isRotating = true;
            _spinAnimationCurveIndex = UnityEngine.Random.Range(0, animationCurves.Count);
            while (_isRotating) {
                var delta = speed * animationCurves[_spinAnimationCurveIndex]
                    .Evaluate(_spinCurrentTime / spinRotateTotalTimeInSec);
                transform.Rotate(new Vector3(0f, 0f, delta) * Time.deltaTime);
                // Elapsed time stops growing once it passes half the total, so the spin holds the
                // curve's mid value; with a 5 s total it stops just past 2.5 s.
                if (_spinCurrentTime < spinRotateTotalTimeInSec / 2) {
                    _spinCurrentTime += Time.deltaTime;
                }

                await Task.Yield();
            }
        }

        public async Task StopRotateAnimation(float maxAngle) {
            if (!_isRotating)
                return;

            _isRotating = false;
            var startAngle = transform.eulerAngles.z;
            // Turns the target into an offset from the current angle: a start of 30 and a target
            // of 200 give 170, and a curve value of 0.5 then sets 115.
            maxAngle -= startAngle;
            while (_spinCurrentTime < spinRotateTotalTimeInSec) {
                var delta = maxAngle * animationCurves[_spinAnimationCurveIndex]
                    .Evaluate(_spinCurrentTime / spinRotateTotalTimeInSec);
                transform.eulerAngles = new Vector3(0f, 0f, delta + startAngle);
                _spinCurrentTime += Time.deltaTime;
                await Task.Yield();
            }

            transform.eulerAngles = new Vector3(0f, 0f, maxAngle + startAngle);
        }
    }
}
