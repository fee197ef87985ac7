// Stand-in for Unity's engine (UnityEngine): coroutines and yield instructions, run by EngineHost.Frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public void Reset()
        {
        }
    }

    public class AsyncOperation
    {
        internal bool isDone;
    }

    public class Coroutine
    {
        internal readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        private int frame;
        private float until;
        private AsyncOperation waitOperation;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Step()
        {
            if (done || EngineHost.frame < frame || Time.time < until || (waitOperation != null && !waitOperation.isDone))
                return;
            waitOperation = null;
            while (true)
            {
                var top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                    return;
                }
                if (done)
                    return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                    {
                        done = true;
                        return;
                    }
                    continue;
                }
                frame = EngineHost.frame + 1;
                switch (top.Current)
                {
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                    case WaitForSeconds w:
                        until = Time.time + w.seconds;
                        return;
                    case AsyncOperation op:
                        waitOperation = op;
                        return;
                    // Any other yielded value, a started Coroutine included, waits just one frame
                    // here, while Unity waits for a yielded Coroutine to finish.
                    default:
                        return;
                }
            }
        }
    }
}
