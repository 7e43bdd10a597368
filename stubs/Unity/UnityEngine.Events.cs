// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>
        /// Always 0 in this stub, unlike Unity, which counts the listeners set up in the Inspector.
        /// </summary>
        public int GetPersistentEventCount() => 0;

        /// <summary>
        /// Always empty here, for any index, unlike Unity, which gives the method name of that
        /// persistent listener.
        /// </summary>
        public string GetPersistentMethodName(int index) => "";

        public abstract void RemoveAllListeners();

        /// <summary>Number of runtime listeners (tests read it).</summary>
        public abstract int ListenerCount { get; }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized]
        private List<UnityAction> _listeners = new List<UnityAction>();

        private List<UnityAction> Listeners => _listeners ??= new List<UnityAction>();

        public void AddListener(UnityAction call) => Listeners.Add(call);

        public void RemoveListener(UnityAction call) => Listeners.Remove(call);

        public override void RemoveAllListeners() => Listeners.Clear();

        public override int ListenerCount => Listeners.Count;

        /// <summary>
        /// Calls only the runtime listeners, from a copy, so a listener may add or remove others
        /// during the call; Unity's Invoke also calls persistent ones.
        /// </summary>
        public void Invoke()
        {
            foreach (UnityAction call in Listeners.ToArray())
            {
                call();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized]
        private List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

        private List<UnityAction<T0>> Listeners => _listeners ??= new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => Listeners.Add(call);

        public void RemoveListener(UnityAction<T0> call) => Listeners.Remove(call);

        public override void RemoveAllListeners() => Listeners.Clear();

        public override int ListenerCount => Listeners.Count;

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Listeners.ToArray())
            {
                call(arg0);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        [NonSerialized]
        private List<UnityAction<T0, T1, T2>> _listeners = new List<UnityAction<T0, T1, T2>>();

        private List<UnityAction<T0, T1, T2>> Listeners => _listeners ??= new List<UnityAction<T0, T1, T2>>();

        public void AddListener(UnityAction<T0, T1, T2> call) => Listeners.Add(call);

        public void RemoveListener(UnityAction<T0, T1, T2> call) => Listeners.Remove(call);

        public override void RemoveAllListeners() => Listeners.Clear();

        public override int ListenerCount => Listeners.Count;

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (UnityAction<T0, T1, T2> call in Listeners.ToArray())
            {
                call(arg0, arg1, arg2);
            }
        }
    }
}
