/*
 * Keeps at most one running coroutine per stored handle. The caller keeps the handle in a field
 * and passes it by ref, so the previous run is stopped and cleared first.
 */
using System.Collections;
using UnityEngine;

namespace IxbeLor.Core.Extensions
{
    public static class CoroutineExtensions
    {
        public static Coroutine SafeStartCoroutine(this MonoBehaviour monoBehaviour, IEnumerator coroutine, ref Coroutine coroutineStored)
        {
            if (coroutineStored != null)
            {
                monoBehaviour.StopCoroutine(coroutineStored);
                coroutineStored = null;
            }

            // The new handle is only returned, not written to coroutineStored; assign the result
            // back to the field or the next call cannot stop it.
            return monoBehaviour.StartCoroutine(coroutine);
        }
        
        public static void SafeStopCoroutine(this MonoBehaviour monoBehaviour, ref Coroutine coroutineStored)
        {
            if (coroutineStored != null)
            {
                monoBehaviour.StopCoroutine(coroutineStored);
                coroutineStored = null;
            }
        }
    }
}
