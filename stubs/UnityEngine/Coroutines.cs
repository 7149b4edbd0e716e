// Stand-in for the Unity engine (UnityEngine): coroutines and yield instructions, run by HostLoop, for running the project's code outside Unity.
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

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// This stub always gives true, so a coroutine that yields an operation resumes on the next
        /// frame; in Unity, isDone turns true only once the operation has finished.
        /// </summary>
        public virtual bool isDone => true;
    }

    /// <summary>
    /// A running coroutine. It advances its enumerator when what it waits on is over: null (next frame),
    /// WaitForSeconds (scaled time), WaitForEndOfFrame, a nested IEnumerator (run as a sub-coroutine), a
    /// Coroutine, or an AsyncOperation.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        private enum Wait
        {
            None,
            NextFrame,
            Seconds,
            EndOfFrame,
            Coroutine,
            Operation,
        }

        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done;
        private readonly List<Coroutine> waiters = new List<Coroutine>();
        private Coroutine child;
        private Wait wait;
        private int waitFrame;
        private double resumeTime;
        private AsyncOperation operation;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            owner.coroutines.Add(this);
            HostLoop.coroutines.Add(this);
        }

        /// <summary>Advances the enumerator until it yields something to wait for, or ends.</summary>
        internal void Run()
        {
            wait = Wait.None;
            while (!done)
            {
                bool moved;
                try
                {
                    moved = routine.MoveNext();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                    Finish();
                    return;
                }
                if (done)
                {
                    return;
                }
                if (!moved)
                {
                    Finish();
                    return;
                }
                if (!Await(routine.Current))
                {
                    return;
                }
            }
        }

        /// <summary>Records what the coroutine waits for; true when it can go on at once.</summary>
        private bool Await(object instruction)
        {
            waitFrame = Time.frameCount;
            switch (instruction)
            {
                case WaitForSeconds seconds:
                    wait = Wait.Seconds;
                    resumeTime = HostLoop.time + seconds.seconds;
                    return false;
                case WaitForEndOfFrame:
                    wait = Wait.EndOfFrame;
                    waitFrame = HostLoop.EndOfFrameTarget;
                    return false;
                case Coroutine other:
                    if (other.done)
                    {
                        return true;
                    }
                    wait = Wait.Coroutine;
                    other.waiters.Add(this);
                    return false;
                case IEnumerator nested:
                    var sub = new Coroutine(owner, nested);
                    sub.Run();
                    if (sub.done)
                    {
                        return true;
                    }
                    wait = Wait.Coroutine;
                    child = sub;
                    sub.waiters.Add(this);
                    return false;
                case AsyncOperation asyncOperation:
                    wait = Wait.Operation;
                    operation = asyncOperation;
                    return false;
                default:
                    wait = Wait.NextFrame;
                    return false;
            }
        }

        /// <summary>Whether the coroutine resumes in this frame's coroutine pass (after Update).</summary>
        internal bool IsReadyAfterUpdate(int frame, double now)
        {
            switch (wait)
            {
                case Wait.NextFrame:
                    return frame > waitFrame;
                case Wait.Seconds:
                    return frame > waitFrame && now >= resumeTime;
                case Wait.Operation:
                    return frame > waitFrame && operation.isDone;
                default:
                    return false;
            }
        }

        internal bool IsReadyAtEndOfFrame(int frame) => wait == Wait.EndOfFrame && frame >= waitFrame;

        private void Finish()
        {
            done = true;
            Unregister();
            foreach (Coroutine waiter in waiters.ToArray())
            {
                if (!waiter.done)
                {
                    waiter.child = null;
                    waiter.Run();
                }
            }
            waiters.Clear();
        }

        internal void Stop()
        {
            if (done)
            {
                return;
            }
            done = true;
            child?.Stop();
            Finish();
        }

        private void Unregister()
        {
            owner.coroutines.Remove(this);
            HostLoop.coroutines.Remove(this);
        }
    }
}
