// Stand-in for the Unity engine's Object.Instantiate: copies an object, its children and components with
// their serialized fields; references inside the copied hierarchy point at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Copies a GameObject hierarchy or a ScriptableObject by reflection. CloneTree first builds
    /// empty copies of each live object and component, recording every original-to-copy pair in a
    /// map. Serialized fields are copied only after that, so references to objects inside the
    /// copied tree resolve to their copies, while references to outside objects stay shared. After
    /// registering the new objects, Instantiate parents the root, notifies the cloned behaviours
    /// and activates the root if it is active.
    /// </summary>
    internal static class Cloner
    {
        private static readonly Assembly EngineAssembly = typeof(Object).Assembly;

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            if ((object)original == null || original._destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (original is ScriptableObject so)
            {
                Dictionary<Object, Object> soMap = new Dictionary<Object, Object>();
                ScriptableObject copy = (ScriptableObject)CreateInstance(so.GetType());
                copy.name = so.name + "(Clone)";
                CopyFields(so, copy, soMap);
                Runtime.ScriptableObjectCreated(copy);
                return copy;
            }
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneTree(source, map);
            root.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map.ToList())
            {
                if (pair.Key is Component src && !(src is Transform))
                {
                    CopyFields(src, pair.Value, map);
                }
            }
            List<GameObject> created = map.Values.OfType<GameObject>().ToList();
            foreach (GameObject go in created)
            {
                Runtime.Register(go);
            }
            if (parent != null)
            {
                root.transform._parent = parent;
                parent._children.Add(root.transform);
                if (worldPositionStays)
                {
                    // Only the world position is restored here, whereas Unity's Instantiate with
                    // instantiateInWorldSpace true also keeps the world rotation and scale.
                    root.transform.position = source.transform.position;
                }
            }
            foreach (GameObject go in created)
            {
                foreach (Component c in go._components.ToList())
                {
                    if (c is MonoBehaviour mb)
                    {
                        Runtime.ComponentCloned(mb);
                    }
                }
            }
            if (root.activeInHierarchy)
            {
                Runtime.Activate(root);
            }
            return map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, true)
            {
                _activeSelf = source._activeSelf,
                layer = source.layer,
                tag = source.tag,
                hideFlags = source.hideFlags
            };
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.CopyValuesFrom(source.transform);
            foreach (Component c in source.LiveComponents)
            {
                if (c is Transform)
                {
                    continue;
                }
                Component cc = (Component)CreateInstance(c.GetType());
                cc._gameObject = copy;
                copy._components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform._children)
            {
                if (child.gameObject._destroyed)
                {
                    continue;
                }
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform._parent = copy.transform;
                copy.transform._children.Add(childCopy.transform);
            }
            return copy;
        }

        internal static object CreateInstance(Type type)
        {
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(type, true);
            }
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        internal static bool IsEngineType(Type t) => t.Assembly == EngineAssembly;

        /// <summary>
        /// The fields Unity would serialize: public or [SerializeField] (every field of the engine's own types),
        /// not static, readonly, const or [NonSerialized], of a type Unity serializes.
        /// </summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || !IsSerializableType(f.FieldType))
                    {
                        continue;
                    }
                    if (IsEngineType(t) || f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true))
                    {
                        yield return f;
                    }
                }
            }
        }

        /// <summary>Primitives, enums, strings, engine objects, [Serializable] classes and structs, and arrays and lists of them.</summary>
        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializableType(t.GetGenericArguments()[0]);
            }
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsPointer || (t.Namespace ?? "").StartsWith("System"))
            {
                return false;
            }
            return t.IsDefined(typeof(SerializableAttribute), false) || (IsEngineType(t) && t.IsValueType);
        }

        private static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (FieldInfo f in SerializedFields(src.GetType()))
            {
                f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _:
                    return value;
                case Array array:
                    Array newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        newArray.SetValue(CopyValue(array.GetValue(i), map, depth), i);
                    }
                    return newArray;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum)
            {
                return value;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    list.Add(CopyValue(item, map, depth));
                }
                return list;
            }
            if (depth < 10 && IsSerializableType(type))
            {
                object copy = CreateInstance(type);
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            return value;
        }
    }
}
