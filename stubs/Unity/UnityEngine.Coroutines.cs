// Stand-in for the Unity engine's coroutines and yield instructions (Coroutine, YieldInstruction,
// WaitForSeconds, WaitForEndOfFrame, CustomYieldInstruction,
// AsyncOperation, ResourceRequest).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private object _waitFor;
        private float _waitStart;
        private float _waitStartReal;
        private int _frame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Owner = owner;
            Root = routine;
            MethodName = methodName;
            _stack.Push(routine);
        }

        internal MonoBehaviour Owner { get; }
        internal IEnumerator Root { get; }
        internal string MethodName { get; }
        internal bool IsDone { get; private set; }

        internal void Stop()
        {
            IsDone = true;
            _stack.Clear();
        }

        internal bool Ready()
        {
            switch (_waitFor)
            {
                case null:
                    return Runtime.FrameCount > _frame;
                case WaitForSeconds w:
                    return Time.time - _waitStart >= w.Seconds;
                case CustomYieldInstruction c:
                    return !c.keepWaiting;
                case Coroutine co:
                    return co.IsDone;
                case AsyncOperation op:
                    return op.isDone;
                default:
                    // WaitForEndOfFrame and any other unmatched yield land here and resume on a
                    // later frame. Unity instead resumes WaitForEndOfFrame at the end of the same
                    // frame, after rendering.
                    return Runtime.FrameCount > _frame;
            }
        }

        internal void Step()
        {
            while (!IsDone)
            {
                if (_stack.Count == 0)
                {
                    IsDone = true;
                    return;
                }
                IEnumerator top = _stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (!more)
                {
                    if (!IsDone) // a routine may stop its own coroutine (StopAllCoroutines) in its last step
                    {
                        _stack.Pop();
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction))
                {
                    _stack.Push(nested);
                    continue;
                }
                _waitFor = y;
                _waitStart = Time.time;
                _waitStartReal = Time.realtimeSinceStartup;
                _frame = Runtime.FrameCount;
                if (y is CustomYieldInstruction c && !c.keepWaiting)
                {
                    _waitFor = null;
                }
                return;
            }
        }
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    /// <summary>An operation that completes later (on the main thread); yieldable in a coroutine and awaitable.</summary>
    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> _completed;

        public bool isDone { get; private set; }

        /// <summary>
        /// This stub gives only 0 or 1, unlike Unity, which reports intermediate progress while the
        /// operation runs.
        /// </summary>
        public float progress => isDone ? 1f : 0f;

        public int priority { get; set; }

        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone)
                {
                    value(this);
                }
                else
                {
                    _completed += value;
                }
            }
            remove => _completed -= value;
        }

        internal void Complete()
        {
            if (isDone)
            {
                return;
            }
            isDone = true;
            Action<AsyncOperation> handlers = _completed;
            _completed = null;
            handlers?.Invoke(this);
        }

        public AsyncOperationAwaiter GetAwaiter() => new AsyncOperationAwaiter(this);
    }

    public readonly struct AsyncOperationAwaiter : INotifyCompletion
    {
        private readonly AsyncOperation _operation;

        public AsyncOperationAwaiter(AsyncOperation operation)
        {
            _operation = operation;
        }

        public bool IsCompleted => _operation.isDone;

        public void OnCompleted(Action continuation)
        {
            _operation.completed += _ => continuation();
        }

        public void GetResult()
        {
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object _asset;

        public Object asset => _asset;
    }
}
