// Stand-in for UnityEngine.MonoBehaviour, coroutines and their yield instructions, run by the engine loop.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Starts even when the GameObject is inactive, where Unity logs an error and starts
        /// nothing; as in Unity, the routine runs at once up to its first yield.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            Engine.Coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.Done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Engine.Coroutines)
                if (c.Owner == this) c.Done = true;
        }

        public void Invoke(string methodName, float time) => Engine.Invokes.Add(new Engine.PendingInvoke(this, methodName, Time.time + time));

        public bool IsInvoking(string methodName) => Engine.Invokes.Exists(i => i.Owner == this && i.Method == methodName);

        public void CancelInvoke(string methodName) => Engine.Invokes.RemoveAll(i => i.Owner == this && i.Method == methodName);

        public void CancelInvoke() => Engine.Invokes.RemoveAll(i => i.Owner == this);
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) => Seconds = seconds;
    }

    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSecondsRealtime(float time) => Seconds = time;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private float resumeTime = float.NegativeInfinity;
        private bool realtime;
        private Coroutine waitingFor;
        internal int LastFrame = -1;
        internal bool Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            stack.Push(routine);
        }

        internal bool Ready => waitingFor == null || waitingFor.Done
            ? (realtime ? Time.unscaledTime : Time.time) >= resumeTime
            : false;

        // Runs the routine up to its next yield.
        internal void Step()
        {
            LastFrame = Time.frameCount;
            waitingFor = null;
            resumeTime = float.NegativeInfinity;
            while (!Done)
            {
                if (Owner == null) { Done = true; return; }
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                    Done = true;
                    return;
                }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) Done = true;
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                    case Coroutine other:
                        waitingFor = other;
                        return;
                    case WaitForSeconds wait:
                        realtime = false;
                        resumeTime = Time.time + wait.Seconds;
                        return;
                    case WaitForSecondsRealtime wait:
                        realtime = true;
                        resumeTime = Time.unscaledTime + wait.Seconds;
                        return;
                    // Any other yielded value sets no wait, so Ready holds at once; a
                    // WaitForEndOfFrame or WaitForFixedUpdate, which Unity times specially, gets
                    // no special timing here.
                    default:
                        return;
                }
            }
        }
    }
}
