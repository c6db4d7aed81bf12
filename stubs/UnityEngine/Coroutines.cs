// A plain stand-in for the Unity engine: coroutines and what they can wait for.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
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

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { NextFrame, Seconds, EndOfFrame, Other }

        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly string methodName;
        internal readonly List<Coroutine> waiters = new List<Coroutine>();
        internal bool done;
        internal Wait wait;
        internal int frame;
        internal float until;
        internal Coroutine awaited, nested;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            this.routine = routine;
            this.methodName = methodName;
        }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                Debug.LogError("Coroutine couldn't be started: the routine is null.");
                return null;
            }
            var co = new Coroutine(owner, routine, methodName);
            running.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                bool more;
                try
                {
                    more = co.routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                }
                if (co.done)
                {
                    return;
                }
                if (!more)
                {
                    Finish(co);
                    return;
                }
                object yielded = co.routine.Current;
                co.frame = Time.frameCount;
                // Any other yielded value, an AsyncOperation included, resumes the routine on the
                // next frame, while Unity holds a routine that yields an AsyncOperation until that
                // operation is done.
                co.wait = Coroutine.Wait.NextFrame;
                if (yielded is WaitForSeconds seconds)
                {
                    co.wait = Coroutine.Wait.Seconds;
                    co.until = Time.time + seconds.seconds;
                }
                else if (yielded is WaitForEndOfFrame)
                {
                    co.wait = Coroutine.Wait.EndOfFrame;
                    co.frame = Engine.inStep && !Engine.inEndOfFrame ? Time.frameCount : Time.frameCount + 1;
                }
                else if (yielded is Coroutine other)
                {
                    if (other.done)
                    {
                        continue;
                    }
                    Await(co, other);
                }
                else if (yielded is IEnumerator inner)
                {
                    var child = new Coroutine(co.owner, inner, null);
                    running.Add(child);
                    co.nested = child;
                    Advance(child);
                    if (child.done)
                    {
                        co.nested = null;
                        continue;
                    }
                    Await(co, child);
                }
                return;
            }
        }

        static void Await(Coroutine co, Coroutine other)
        {
            co.wait = Coroutine.Wait.Other;
            co.awaited = other;
            other.waiters.Add(co);
        }

        static void Finish(Coroutine co)
        {
            co.done = true;
            foreach (Coroutine waiter in co.waiters.ToArray())
            {
                if (!waiter.done && waiter.awaited == co)
                {
                    waiter.awaited = waiter.nested = null;
                    Advance(waiter);
                }
            }
        }

        internal static void Resume(bool endOfFrame)
        {
            foreach (Coroutine co in running.ToArray())
            {
                bool ready = !co.done && co.wait switch
                {
                    Coroutine.Wait.EndOfFrame => endOfFrame && Time.frameCount >= co.frame,
                    Coroutine.Wait.Seconds => !endOfFrame && Time.frameCount > co.frame && Time.time >= co.until,
                    Coroutine.Wait.Other => !endOfFrame && co.awaited.done,
                    _ => !endOfFrame && Time.frameCount > co.frame,
                };
                if (ready)
                {
                    co.awaited = co.nested = null;
                    Advance(co);
                }
            }
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (ReferenceEquals(co.owner, owner) && !co.done && match(co))
                {
                    Kill(co);
                }
            }
        }

        static void Kill(Coroutine co)
        {
            for (; co != null; co = co.nested)
            {
                co.done = true;
            }
        }

        internal static void Compact() => running.RemoveAll(co => co.done);

        internal static void Clear()
        {
            running.ForEach(co => co.done = true);
            running.Clear();
        }
    }
}
