/*
 * Reports progress over time seconds, once per iteration and driven by Time.deltaTime, going from
 * 0 to 1, or from 1 to 0 when increase is false. The last report is clamped to exactly the end
 * value. A time of zero or less reports nothing. The overload with a token checks it before each
 * step and throws OperationCanceledException when cancelled.
 */
namespace IxbeLor.Core.Utils {
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using UnityEngine;
    public class TaskHelper {
        public static async Task ProgressInTime(float time, Action<float> act, bool increase = true) {
            float t = 0;
            while (t < time) {
                t += Time.deltaTime;
                if (t > time) {
                    t = time;
                }
                var value = Mathf.InverseLerp(0, time, t);
                var progress = increase ? value : 1 - value;
                act?.Invoke(progress);
                await Task.Yield();
            }
        }
        
        public static async Task ProgressInTime(float time, Action<float> act, bool increase, CancellationToken ct) {
            float t = 0;
            while (t < time) {
                ct.ThrowIfCancellationRequested();
                t += Time.deltaTime;
                if (t > time) {
                    t = time;
                }
                var value = Mathf.InverseLerp(0, time, t);
                var progress = increase ? value : 1 - value;
                act?.Invoke(progress);
                await Task.Yield();
            }
        }
    }
}
