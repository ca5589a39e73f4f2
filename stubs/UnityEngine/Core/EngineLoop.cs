// The stand-in's player loop (a stand-in-only class): the host calls RunFrame where Unity would run a frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Runs frames as Unity's player loop does: Start for new scripts, Update, coroutines, LateUpdate, end-of-frame
    /// coroutines, then the deferred Destroy calls. Each frame advances Time by 1/30 s. Also keeps the registry of
    /// live GameObjects and calls the scripts' Awake/OnEnable/OnDisable/OnDestroy as objects come and go.
    /// </summary>
    public static class EngineLoop
    {
        // Live scene GameObjects and scripts in creation order; destroyed ones are dropped at the end of a frame.
        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<AsyncOperation> s_Operations = new List<AsyncOperation>();
        static readonly List<(Object obj, float time)> s_PendingDestroy = new List<(Object, float)>();
        static readonly HashSet<Object> s_PendingSet = new HashSet<Object>(ReferenceComparer.Instance);
        static readonly List<Exception> s_Exceptions = new List<Exception>();
        static int s_DestroyedSinceCompact;

        /// <summary>Exceptions thrown by scripts (messages, coroutines) and logged, as Unity logs them, since Reset.</summary>
        public static IReadOnlyList<Exception> Exceptions { get { return s_Exceptions; } }

        /// <summary>Runs one frame.</summary>
        public static void RunFrame()
        {
            Time.Advance();

            // Start, for every script that has not started yet (scripts added by a Start start too).
            for (int pass = 0; pass < 16; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                {
                    if (mb.m_Started || !mb.m_Awoken || !mb.isActiveAndEnabled)
                        continue;
                    mb.m_Started = true;
                    any = true;
                    Messages.Call(mb, "Start");
                }
                if (!any)
                    break;
            }

            // No FixedUpdate message is sent and no physics step runs in these frames, while
            // Unity's loop calls FixedUpdate, at a fixed rate, before Update.
            CallOnStarted("Update");
            PollOperations();
            Coroutines.StepAll(false);
            CallOnStarted("LateUpdate");
            Coroutines.StepAll(true);
            ProcessDestroys(false);
            Compact();
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++)
                RunFrame();
        }

        /// <summary>Runs frames until done() is true (checked before each frame); false if maxFrames ran first.</summary>
        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done())
                    return true;
                RunFrame();
            }
            return done();
        }

        /// <summary>Destroys every live object (OnDisable/OnDestroy are called), stops coroutines, unloads the asset bundles and resets Time.</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_GameObjects.ToArray())
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null)
                    DestroyObjectNow(go);
            foreach (GameObject go in s_GameObjects.ToArray())
                if (!go.m_Destroyed)
                    DestroyObjectNow(go);
            s_GameObjects.Clear();
            s_Behaviours.Clear();
            s_Operations.Clear();
            s_PendingDestroy.Clear();
            s_PendingSet.Clear();
            s_Exceptions.Clear();
            s_DestroyedSinceCompact = 0;
            Coroutines.Clear();
            AssetBundle.UnloadAllAssetBundles(true);
            Time.ResetClock();
        }

        // ---- registry ----

        internal static void RegisterGameObject(GameObject go)
        {
            s_GameObjects.Add(go);
        }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            for (int i = 0; i < s_GameObjects.Count; i++)
            {
                GameObject go = s_GameObjects[i];
                if (!go.m_Destroyed)
                    yield return go;
            }
        }

        internal static int RootIndex(GameObject go)
        {
            int index = 0;
            foreach (GameObject g in LiveGameObjects())
            {
                if (g == go)
                    return index;
                if (g.m_Transform.m_Parent == null)
                    index++;
            }
            return -1;
        }

        /// <summary>Components (or GameObjects) of this type on live scene objects, active ones only unless asked.</summary>
        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            // Asking for Object yields only the GameObjects and none of their components, whereas
            // Unity's search for Object also returns the components.
            bool wantGameObject = type == typeof(GameObject) || type == typeof(Object);
            foreach (GameObject go in LiveGameObjects())
            {
                bool active = go.activeInHierarchy;
                if (!includeInactive && !active)
                    continue;
                if (wantGameObject)
                {
                    yield return go;
                    continue;
                }
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (!c.m_Destroyed && type.IsInstanceOfType(c))
                        yield return c;
                }
            }
        }

        internal static void RegisterOperation(AsyncOperation op)
        {
            lock (s_Operations)
                s_Operations.Add(op);
        }

        static void PollOperations()
        {
            AsyncOperation[] ops;
            lock (s_Operations)
                ops = s_Operations.ToArray();
            foreach (AsyncOperation op in ops)
            {
                bool done;
                try { done = op.isDone; }
                catch (Exception e) { Debug.LogException(e); done = true; }
                if (done)
                    lock (s_Operations)
                        s_Operations.Remove(op);
            }
        }

        internal static void RecordException(Exception e)
        {
            lock (s_Exceptions)
                s_Exceptions.Add(e);
        }

        // ---- messages ----

        static void CallOnStarted(string message)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (mb.m_Started && mb.isActiveAndEnabled)
                    Messages.Call(mb, message);
        }

        static void Awaken(MonoBehaviour mb)
        {
            mb.m_Awoken = true;
            Messages.Call(mb, "Awake");
        }

        static void Enable(MonoBehaviour mb)
        {
            mb.m_OnEnableCalled = true;
            Messages.Call(mb, "OnEnable");
        }

        static void Disable(MonoBehaviour mb)
        {
            mb.m_OnEnableCalled = false;
            Messages.Call(mb, "OnDisable");
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (go.m_Destroyed)
                throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            if (type == typeof(Transform))
                return go.m_Transform;
            if (Attribute.IsDefined(type, typeof(DisallowMultipleComponent), true) && go.GetComponent(type) != null)
            {
                Debug.LogWarning("Can't add component '" + type.Name + "' to " + go.name + " because such a component is already added to the game object!");
                return null;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = go;
            go.m_Components.Add(c);
            c.OnAddedToGameObject();
            if (c is MonoBehaviour mb && !go.m_IsAsset)
            {
                s_Behaviours.Add(mb);
                if (go.activeInHierarchy)
                {
                    Awaken(mb);
                    if (mb.m_Enabled && !mb.m_Destroyed && go.activeInHierarchy)
                        Enable(mb);
                }
            }
            return c;
        }

        /// <summary>Brings the components of a freshly instantiated scene tree to life (Awake, OnEnable).</summary>
        internal static void Awaken(GameObject root, List<GameObject> created)
        {
            foreach (GameObject go in created)
            {
                if (!go.m_IsAsset)
                {
                    foreach (Component c in go.m_Components)
                        if (c is MonoBehaviour mb)
                            s_Behaviours.Add(mb);
                }
            }
            if (root.activeInHierarchy)
                ActivateTree(root);
        }

        internal static void SetActive(GameObject go, bool value)
        {
            bool was = go.activeInHierarchy;
            go.m_ActiveSelf = value;
            OnHierarchyActiveMaybeChanged(go, was);
        }

        internal static void OnHierarchyActiveMaybeChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive)
                return;
            if (now)
                ActivateTree(go);
            else
                DeactivateTree(go);
        }

        // The object and the descendants whose own active flag is on: those whose activeInHierarchy follows the root's.
        static void CollectFollowers(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                if (!child.m_Destroyed && child.m_GameObject.m_ActiveSelf)
                    CollectFollowers(child.m_GameObject, list);
        }

        static void ActivateTree(GameObject root)
        {
            var list = new List<GameObject>();
            CollectFollowers(root, list);
            foreach (GameObject go in list)
            {
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.m_Destroyed || !go.activeInHierarchy)
                        continue;
                    if (!mb.m_Awoken)
                        Awaken(mb);
                    if (mb.m_Enabled && !mb.m_OnEnableCalled && !mb.m_Destroyed && go.activeInHierarchy)
                        Enable(mb);
                }
            }
        }

        static void DeactivateTree(GameObject root)
        {
            var list = new List<GameObject>();
            CollectFollowers(root, list);
            foreach (GameObject go in list)
            {
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.m_Destroyed)
                        continue;
                    Coroutines.StopAll(mb);
                    if (mb.m_OnEnableCalled)
                        Disable(mb);
                }
            }
        }

        internal static void OnBehaviourEnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.m_Destroyed || mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy)
                return;
            if (mb.m_Enabled && !mb.m_OnEnableCalled && mb.m_Awoken)
                Enable(mb);
            else if (!mb.m_Enabled && mb.m_OnEnableCalled)
                Disable(mb);
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (s_PendingSet.Contains(obj))
                return;
            s_PendingSet.Add(obj);
            s_PendingDestroy.Add((obj, Time.time + Math.Max(0f, delay)));
        }

        static void ProcessDestroys(bool all)
        {
            if (s_PendingDestroy.Count == 0)
                return;
            var due = new List<Object>();
            for (int i = 0; i < s_PendingDestroy.Count; i++)
            {
                (Object obj, float time) = s_PendingDestroy[i];
                if (all || time <= Time.time)
                {
                    due.Add(obj);
                    s_PendingDestroy.RemoveAt(i--);
                    s_PendingSet.Remove(obj);
                }
            }
            foreach (Object obj in due)
                DestroyObjectNow(obj);
        }

        internal static void DestroyObjectNow(Object obj)
        {
            if (obj.m_Destroyed)
                return;
            if (obj is GameObject go)
                DestroyGameObject(go);
            else if (obj is Component c)
                DestroyComponent(c);
            else
                obj.DestroyNow();
        }

        static void DestroyGameObject(GameObject root)
        {
            var all = new List<GameObject>();
            CollectTree(root, all);
            bool active = root.activeInHierarchy;
            foreach (GameObject go in all)
            {
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (c is MonoBehaviour mb && !mb.m_Destroyed)
                    {
                        Coroutines.StopAll(mb);
                        if (active && mb.m_OnEnableCalled)
                            Disable(mb);
                    }
                }
            }
            foreach (GameObject go in all)
            {
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (c is MonoBehaviour mb && !mb.m_Destroyed && mb.m_Awoken)
                    {
                        Messages.Call(mb, "OnDestroy");
                    }
                }
            }
            Transform t = root.m_Transform;
            if (t.m_Parent != null)
                t.m_Parent.m_Children.Remove(t);
            foreach (GameObject go in all)
            {
                foreach (Component c in go.m_Components.ToArray())
                    if (!c.m_Destroyed)
                        c.DestroyNow();
                go.DestroyNow();
                s_DestroyedSinceCompact++;
            }
        }

        static void CollectTree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                if (!child.m_Destroyed)
                    CollectTree(child.m_GameObject, list);
        }

        static void DestroyComponent(Component c)
        {
            if (c is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            if (c is MonoBehaviour mb)
            {
                Coroutines.StopAll(mb);
                if (mb.m_OnEnableCalled)
                    Disable(mb);
                if (mb.m_Awoken)
                    Messages.Call(mb, "OnDestroy");
            }
            c.DestroyNow();
            if (c.m_GameObject != null)
                c.m_GameObject.m_Components.Remove(c);
            s_DestroyedSinceCompact++;
        }

        static void Compact()
        {
            if (s_DestroyedSinceCompact < 256)
                return;
            s_DestroyedSinceCompact = 0;
            s_GameObjects.RemoveAll(g => g.m_Destroyed);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
        }

        sealed class ReferenceComparer : IEqualityComparer<Object>
        {
            internal static readonly ReferenceComparer Instance = new ReferenceComparer();

            public bool Equals(Object x, Object y) { return ReferenceEquals(x, y); }

            public int GetHashCode(Object obj) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj); }
        }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException() { }

        public MissingReferenceException(string message) : base(message) { }
    }
}
