// Stand-in for Unity's Instantiate: copies a GameObject tree with its components and their field values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Instantiator
    {
        const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go)
                return CloneTree(go, parent, worldSpace, position, rotation, out _);
            if (original is Component component)
            {
                CloneTree(component.gameObject, parent, worldSpace, position, rotation, out Dictionary<Object, Object> map);
                return map[component];
            }
            Object copy = original.CloneObject();
            copy.AssignNewInstanceID();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CloneTree(GameObject original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation,
            out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>(new ReferenceComparer());
            var created = new List<GameObject>();
            var components = new List<Component>();
            GameObject root = CreateCopy(original, null, map, created, components);
            foreach (Component src in components)
                CopyFields(src, (Component)map[src], map);

            root.name = original.name + "(Clone)";
            Transform rt = root.m_Transform;
            Transform ot = original.m_Transform;
            if (parent != null)
            {
                rt.m_Parent = parent;
                parent.m_Children.Add(rt);
            }
            if (position.HasValue)
            {
                rt.position = position.Value;
                rt.rotation = rotation.Value;
            }
            else if (parent == null || worldSpace)
            {
                rt.position = ot.position;
                rt.rotation = ot.rotation;
            }
            EngineLoop.Awaken(root, created);
            return root;
        }

        static GameObject CreateCopy(GameObject src, Transform dstParent, Dictionary<Object, Object> map,
            List<GameObject> created, List<Component> components)
        {
            var dst = new GameObject(src.name);
            created.Add(dst);
            dst.m_ActiveSelf = src.m_ActiveSelf;
            dst.layer = src.layer;
            dst.tag = src.tag;
            dst.isStatic = src.isStatic;
            dst.hideFlags = src.hideFlags;
            dst.m_Transform.CopyLocalFrom(src.m_Transform);
            map[src] = dst;
            map[src.m_Transform] = dst.m_Transform;
            if (dstParent != null)
            {
                dst.m_Transform.m_Parent = dstParent;
                dstParent.m_Children.Add(dst.m_Transform);
            }
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed)
                    continue;
                Component copy = NewInstance(c.GetType());
                copy.m_GameObject = dst;
                if (c is Behaviour b)
                    ((Behaviour)copy).m_Enabled = b.m_Enabled;
                dst.m_Components.Add(copy);
                map[c] = copy;
                components.Add(c);
            }
            foreach (Transform child in src.m_Transform.m_Children)
                if (!child.m_Destroyed)
                    CreateCopy(child.m_GameObject, dst.m_Transform, map, created, components);
            return dst;
        }

        static Component NewInstance(Type type)
        {
            try
            {
                return (Component)Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                var c = (Component)RuntimeHelpers.GetUninitializedObject(type);
                c.AssignNewInstanceID();
                return c;
            }
        }

        // The fields of the component's own classes, down to (not including) the engine's base classes.
        static FieldInfo[] FieldsOf(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out FieldInfo[] fields))
                    return fields;
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(FieldFlags))
                    {
                        // Unity does not copy delegates (events, callbacks): they would call back into the original.
                        if (typeof(Delegate).IsAssignableFrom(f.FieldType))
                            continue;
                        // Nor dictionaries, sets, queues or other collections than arrays and List<T>, which it does
                        // not serialize: the copy keeps the one its constructor made.
                        if (typeof(IEnumerable).IsAssignableFrom(f.FieldType) && f.FieldType != typeof(string) && !f.FieldType.IsArray
                            && !(f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)))
                            continue;
                        list.Add(f);
                    }
                }
                fields = list.ToArray();
                s_Fields[type] = fields;
                return fields;
            }
        }

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            // Every instance field of the component's own classes is copied, private ones whether
            // serialized or not and public ones even when marked NonSerialized, unlike Unity,
            // whose Instantiate copies only serialized fields. Runtime-only state therefore
            // reaches the copy here.
            foreach (FieldInfo f in FieldsOf(src.GetType()))
                f.SetValue(dst, Remap(f.GetValue(src), map));
        }

        /// <summary>References to objects of the copied tree point to their copies; arrays and lists are new
        /// containers (element-wise remapped); anything else is shared.</summary>
        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value == null)
                return null;
            if (value is Object o)
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                Type et = array.GetType().GetElementType();
                if (array.Rank == 1 && !et.IsValueType)
                    for (int i = 0; i < copy.Length; i++)
                        copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var source = (IList)value;
                var list = (IList)Activator.CreateInstance(type, source.Count);
                bool remap = !type.GetGenericArguments()[0].IsValueType;
                foreach (object item in source)
                    list.Add(remap ? Remap(item, map) : item);
                return list;
            }
            // Any other reference value, including an instance of a plain Serializable class, is
            // shared with the original here. Unity instead serializes such classes by value, so
            // its clone gets its own instance.
            return value;
        }

        sealed class ReferenceComparer : IEqualityComparer<Object>
        {
            public bool Equals(Object x, Object y) { return ReferenceEquals(x, y); }

            public int GetHashCode(Object obj) { return RuntimeHelpers.GetHashCode(obj); }
        }
    }
}
