// Stand-in for Unity's coroutines and yield instructions, stepped by the player loop (EngineLoop).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal float m_ResumeTime;
        internal int m_LastStepFrame;
        internal bool m_Done;

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext() { return keepWaiting; }

        public virtual void Reset() { }
    }

    /// <summary>Waits this many seconds of unscaled time. In the stand-in that is the time of the frames run
    /// (Time.unscaledTime), so a host running frames faster than real time sees the same frame count.</summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntil = -1f;

        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0f)
                    m_WaitUntil = Time.unscaledTime + waitTime;
                bool wait = Time.unscaledTime < m_WaitUntil;
                if (!wait)
                    m_WaitUntil = -1f;
                return wait;
            }
        }

        public override void Reset() { m_WaitUntil = -1f; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;

        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }

        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;

        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }

        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    /// <summary>An operation that finishes over frames. A subclass does its work in Poll (called each frame and
    /// when isDone/progress are read) and calls Complete when done; `completed` is then raised.</summary>
    public class AsyncOperation : YieldInstruction
    {
        bool m_Done;
        float m_Progress;
        Action<AsyncOperation> m_Completed;

        public AsyncOperation()
        {
            EngineLoop.RegisterOperation(this);
        }

        public bool isDone
        {
            get
            {
                if (!m_Done)
                    Poll();
                return m_Done;
            }
        }

        public float progress
        {
            get
            {
                if (!m_Done)
                    Poll();
                return m_Done ? 1f : m_Progress;
            }
        }

        /// <summary>
        /// Only stored here: EngineLoop polls operations in the order they were created, whatever
        /// their priority, whereas Unity lets priority order its pending async operations.
        /// </summary>
        public int priority { get; set; }

        public bool allowSceneActivation { get; set; } = true;

        /// <summary>Raised when the operation completes; a handler added after that is called at once.</summary>
        public event Action<AsyncOperation> completed
        {
            add
            {
                if (m_Done)
                    value(this);
                else
                    m_Completed += value;
            }
            remove { m_Completed -= value; }
        }

        /// <summary>Checks the work and calls Complete when it is finished.</summary>
        protected internal virtual void Poll() { }

        protected internal void SetProgress(float value) { m_Progress = value; }

        protected internal void Complete()
        {
            if (m_Done)
                return;
            m_Done = true;
            m_Progress = 1f;
            Action<AsyncOperation> handlers = m_Completed;
            m_Completed = null;
            if (handlers != null)
            {
                try { handlers(this); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> s_Running = new List<Coroutine>();

        internal static int Count { get { return s_Running.Count; } }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { m_Owner = owner, m_Routine = routine, m_LastStepFrame = Time.frameCount };
            c.m_Stack.Push(routine);
            s_Running.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(Coroutine c)
        {
            c.m_Done = true;
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in s_Running)
                if (c.m_Owner == (object)owner && c.m_Routine == routine)
                    c.m_Done = true;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_Running)
                if ((object)c.m_Owner == owner)
                    c.m_Done = true;
        }

        internal static void Clear()
        {
            foreach (Coroutine c in s_Running)
                c.m_Done = true;
            s_Running.Clear();
        }

        // Runs the coroutine until its next yield and records what it waits for.
        static void Step(Coroutine c)
        {
            c.m_Wait = null;
            c.m_LastStepFrame = Time.frameCount;
            while (!c.m_Done)
            {
                if (c.m_Stack.Count == 0)
                {
                    c.m_Done = true;
                    return;
                }
                IEnumerator top = c.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, c.m_Owner);
                    c.m_Done = true;
                    return;
                }
                if (!moved)
                {
                    c.m_Stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (top is CustomYieldInstruction)
                    return; // keepWaiting: ask again next frame
                if (y is IEnumerator nested)
                {
                    c.m_Stack.Push(nested);
                    continue;
                }
                if (y is WaitForSeconds wfs)
                    c.m_ResumeTime = Time.time + wfs.m_Seconds;
                c.m_Wait = y;
                return;
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            object w = c.m_Wait;
            if (w is WaitForEndOfFrame)
                return endOfFrame;
            if (endOfFrame || c.m_LastStepFrame >= Time.frameCount)
                return false;
            if (w is WaitForSeconds)
                return Time.time >= c.m_ResumeTime;
            if (w is Coroutine other)
                return other.m_Done;
            if (w is AsyncOperation op)
                return op.isDone;
            // Here a null yield, a WaitForFixedUpdate or any other value resumes on the next frame
            // after Update, because there is no fixed step. In Unity, WaitForFixedUpdate resumes
            // after FixedUpdate.
            return true;
        }

        static bool OwnerAlive(Coroutine c)
        {
            MonoBehaviour o = c.m_Owner;
            return !o.m_Destroyed && o.m_GameObject != null && o.m_GameObject.activeInHierarchy;
        }

        /// <summary>Steps every coroutine whose wait is over: after Update (endOfFrame false) or at the end of the frame.</summary>
        internal static void StepAll(bool endOfFrame)
        {
            Coroutine[] snapshot = s_Running.ToArray();
            foreach (Coroutine c in snapshot)
            {
                if (c.m_Done)
                    continue;
                if (!OwnerAlive(c))
                {
                    c.m_Done = true;
                    continue;
                }
                if (Ready(c, endOfFrame))
                    Step(c);
            }
            s_Running.RemoveAll(c => c.m_Done);
        }
    }
}
