// Stand-in for Unity's message dispatch: the Awake/Start/Update... methods of a script, found by name as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly Dictionary<(Type, string), MethodInfo> s_Parameterless = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>The parameterless instance method of this name on the type or its bases (private ones too), or null.</summary>
        internal static MethodInfo Find(Type type, string name)
        {
            lock (s_Parameterless)
            {
                if (s_Parameterless.TryGetValue((type, name), out MethodInfo cached))
                    return cached;
                MethodInfo found = null;
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    found = t.GetMethod(name, Flags, null, Type.EmptyTypes, null);
                    if (found != null)
                        break;
                }
                s_Parameterless[(type, name)] = found;
                return found;
            }
        }

        internal static bool Has(MonoBehaviour target, string name)
        {
            return Find(target.GetType(), name) != null;
        }

        /// <summary>Calls a Unity message; an exception is logged, as Unity does, and the loop goes on.
        /// A message returning IEnumerator (e.g. IEnumerator Start) is run as a coroutine.</summary>
        internal static void Call(MonoBehaviour target, string name)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m == null)
                return;
            try
            {
                object result = m.Invoke(target, null);
                if (result is IEnumerator routine && target.gameObject != null && target.gameObject.activeInHierarchy)
                    target.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
            }
        }

        /// <summary>SendMessage: a method of this name taking no argument or one argument; true if there was one.</summary>
        internal static bool Send(MonoBehaviour target, string name, object value)
        {
            for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name != name)
                        continue;
                    ParameterInfo[] ps = m.GetParameters();
                    object[] args;
                    if (ps.Length == 0)
                        args = null;
                    else if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))
                        args = new[] { value };
                    else
                        continue;
                    try
                    {
                        object result = m.Invoke(target, args);
                        if (result is IEnumerator routine)
                            target.StartCoroutine(routine);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException ?? e, target);
                    }
                    return true;
                }
            }
            return false;
        }
    }
}
