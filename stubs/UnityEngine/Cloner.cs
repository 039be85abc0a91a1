// Stand-in for the Unity engine's serialization as Instantiate and scene loading use it: which fields are serialized,
// deep clones of a hierarchy with references into the clone remapped, and blank placeholders for engine-typed fields
// that a scene left unassigned (missing art).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class SerializedFields
    {
        internal static readonly Assembly EngineAssembly = typeof(Object).Assembly;
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

        internal static bool IsEngineType(Type t) => t.Assembly == EngineAssembly;

        /// <summary>The fields the engine serializes: public or [SerializeField], of a serializable type; for the
        /// engine's own types every field not marked [NonSerialized].</summary>
        internal static FieldInfo[] Fields(Type type)
        {
            if (cache.TryGetValue(type, out FieldInfo[] found)) return found;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Declared))
                {
                    // UnityEvent fields are skipped, so a clone keeps the event its own
                    // constructor made and no persistent listeners are copied; Unity serializes
                    // UnityEvents and copies them on Instantiate.
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly || f.IsLiteral || typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType)) continue;
                    // Auto-property backing fields are skipped even under [field: SerializeField],
                    // which Unity does serialize.
                    if (f.Name.Contains("k__BackingField")) continue;
                    if (IsEngineType(t) ? !typeof(Delegate).IsAssignableFrom(f.FieldType)
                        : (f.IsPublic || f.IsDefined(typeof(SerializeField))) && IsSerializable(f.FieldType))
                        list.Add(f);
                }
            return cache[type] = list.ToArray();
        }

        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Nested collections pass these checks (int[][] or List<List<int>>), though Unity
            // serializes neither.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract || IsEngineType(t) && t.IsValueType;
        }

        internal static object New(Type t) =>
            t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);
    }

    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldPositionStays)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return CloneTree(go, parent, position, rotation, worldPositionStays, null);
            if (original is Component c)
            {
                var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                CloneTree(c.gameObject, parent, position, rotation, worldPositionStays, map);
                return (Object)map[c];
            }
            var copy = (Object)SerializedFields.New(original.GetType());
            CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject)
            {
                Lifecycle.Send(copy, "Awake");
                Lifecycle.Send(copy, "OnEnable");
            }
            return copy;
        }

        static GameObject CloneTree(GameObject original, Transform parent, Vector3? position, Quaternion? rotation, bool worldStays,
            Dictionary<object, object> map)
        {
            map ??= new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            Engine.BeginBuild();
            try
            {
                GameObject clone = Twin(original, map);
                foreach (KeyValuePair<object, object> pair in map.ToList())
                    if (pair.Key is Component from) CopyFields(from, pair.Value, map);
                clone.name = original.name + "(Clone)";
                if (parent != null) clone.transform.SetParent(parent, worldStays);
                if (position.HasValue) clone.transform.position = position.Value;
                if (rotation.HasValue) clone.transform.rotation = rotation.Value;
                return clone;
            }
            finally
            {
                Engine.EndBuild();
            }
        }

        static GameObject Twin(GameObject original, Dictionary<object, object> map)
        {
            var clone = new GameObject(original.name, true)
            {
                activeSelfValue = original.activeSelfValue, layer = original.layer, tag = original.tag, placeholder = original.placeholder
            };
            map[original] = clone;
            map[original.transform] = clone.transform;
            foreach (Component c in original.components.Skip(1))
            {
                if (!Object.Alive(c)) continue;
                var twin = (Component)SerializedFields.New(c.GetType());
                twin.gameObjectRef = clone;
                if (c is Behaviour b) ((Behaviour)twin).enabledValue = b.enabledValue;
                clone.components.Add(twin);
                map[c] = twin;
            }
            foreach (Transform child in original.transform.children)
            {
                GameObject childClone = Twin(child.gameObject, map);
                childClone.transform.parentRef = clone.transform;
                clone.transform.children.Add(childClone.transform);
            }
            return clone;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in SerializedFields.Fields(from.GetType()))
                f.SetValue(to, Copy(f.GetValue(from), map, 0));
        }

        static object Copy(object value, Dictionary<object, object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out object twin) ? twin : o;
                case string _:
                    return value;
                case Array array:
                    Array a = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) a.SetValue(Copy(array.GetValue(i), map, depth + 1), i);
                    return a;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var l = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) l.Add(Copy(item, map, depth + 1));
                    return l;
                case IDictionary dict:
                    var d = (IDictionary)Activator.CreateInstance(value.GetType());
                    foreach (DictionaryEntry e in dict) d[e.Key] = Copy(e.Value, map, depth + 1);
                    return d;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || depth > 10) return value;
            if (!t.IsValueType && !t.IsDefined(typeof(SerializableAttribute), false)) return value;
            object copy = t.IsValueType ? value : SerializedFields.New(t);
            foreach (FieldInfo f in SerializedFields.Fields(t)) f.SetValue(copy, Copy(f.GetValue(value), map, depth + 1));
            return copy;
        }
    }

    /// <summary>Blank objects for the engine-typed fields that a scene builder left unassigned: missing art.</summary>
    internal static class Placeholders
    {
        static readonly Dictionary<Type, Type> concrete = new Dictionary<Type, Type>();

        internal static void Fill(Behaviour owner)
        {
            if (SerializedFields.IsEngineType(owner.GetType())) return;
            Fill(owner, owner);
        }

        /// <summary>What the engine's deserializer leaves in unassigned serialized fields: empty strings, lists and
        /// arrays, new [Serializable] objects; engine-typed references get blanks (under the owner, for scene objects).</summary>
        internal static void Fill(object target, Behaviour owner)
        {
            foreach (FieldInfo f in SerializedFields.Fields(target.GetType()))
            {
                Type t = f.FieldType;
                object value = f.GetValue(target);
                if (value != null) continue;
                if (t == typeof(string)) f.SetValue(target, "");
                else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(t));
                else if (typeof(Object).IsAssignableFrom(t) && SerializedFields.IsEngineType(t)) f.SetValue(target, Make(t, f.Name, owner));
                else if (!typeof(Object).IsAssignableFrom(t) && t.IsClass) f.SetValue(target, SerializedFields.New(t));
            }
        }

        /// <summary>
        /// Unity leaves an unassigned object reference null; this stub gives it a blank object, so
        /// a null check on such a field passes here.
        /// </summary>
        static Object Make(Type t, string name, Behaviour owner)
        {
            Type type = Concrete(t);
            if (type == null) return null;
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                if (owner == null) return null;
                var go = new GameObject(name) { placeholder = true };
                go.transform.SetParent(owner.transform, false);
                if (type == typeof(GameObject)) return go;
                if (typeof(Transform).IsAssignableFrom(type)) return go.transform;
                return go.AddComponent(type);
            }
            var asset = (Object)SerializedFields.New(type);
            asset.name = name;
            return asset;
        }

        static Type Concrete(Type t)
        {
            if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject))
                return null;
            if (!t.IsAbstract) return t;
            if (concrete.TryGetValue(t, out Type c)) return c;
            Type[] candidates = SerializedFields.EngineAssembly.GetTypes().Where(x => t.IsAssignableFrom(x) && !x.IsAbstract).ToArray();
            return concrete[t] = candidates.FirstOrDefault(x => x.Name.EndsWith("UGUI")) ?? candidates.FirstOrDefault();
        }
    }
}
