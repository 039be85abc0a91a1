// Stand-in for the Unity engine's coroutines and yield instructions: a coroutine runs at once to its first yield,
// then resumes each frame when what it waits for is done, and stops with its object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup + 1e-5f < until;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        readonly IEnumerator root;
        internal bool done;
        internal Func<bool> waiting;
        internal bool endOfFrame;
        internal int steppedFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }

        internal bool Holds(IEnumerator routine) => ReferenceEquals(root, routine);

        internal void Stop()
        {
            done = true;
            owner.coroutines.Remove(this);
        }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static void Clear() => running.Clear();

        internal static void Begin(Coroutine c)
        {
            running.Add(c);
            Step(c);
        }

        /// <summary>Resumes each coroutine whose wait is over; the second pass is the end of the frame.</summary>
        internal static void RunFrame(bool endOfFrame)
        {
            foreach (Coroutine c in running.ToList())
            {
                if (c.done || !Object.Alive(c.owner) || !c.owner.gameObject.activeInHierarchy)
                {
                    if (!c.done) c.Stop();
                    running.Remove(c);
                    continue;
                }
                if (c.endOfFrame != endOfFrame || c.steppedFrame == Time.frameCount && !endOfFrame) continue;
                if (c.waiting != null && !c.waiting()) continue;
                Step(c);
            }
            running.RemoveAll(c => c.done);
        }

        static void Step(Coroutine c)
        {
            c.steppedFrame = Time.frameCount;
            c.waiting = null;
            c.endOfFrame = false;
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.Stop();
                    break;
                }
                if (c.done) break;
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) c.Stop();
                    continue;
                }
                object current = top.Current;
                switch (current)
                {
                    case CustomYieldInstruction custom:
                        c.waiting = () => !custom.keepWaiting;
                        return;
                    case IEnumerator nested:
                        c.stack.Push(nested);
                        continue;
                    case WaitForSeconds wait:
                        float until = Time.time + wait.seconds;
                        c.waiting = () => Time.time + 1e-5f >= until;
                        return;
                    case WaitForEndOfFrame _:
                        c.endOfFrame = true;
                        return;
                    case Coroutine other:
                        c.waiting = () => other.done;
                        return;
                    case AsyncOperation op:
                        c.waiting = () => op.isDone;
                        return;
                    default:
                        return;
                }
            }
        }
    }
}
