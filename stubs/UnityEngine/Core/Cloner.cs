// Stand-in for the Unity engine, written for this game (AlneLin lunar base): Object.Instantiate's deep copy of a GameObject tree with reference remapping.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal sealed class Cloner
    {
        private const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        private static readonly Assembly s_Engine = typeof(Object).Assembly;
        private readonly Dictionary<object, object> m_Map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);

        internal static Object Clone(Object original, Transform parent, Vector3 position, Quaternion rotation, bool placed)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var cloner = new Cloner();
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)cloner.CopyObject(original);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var sources = Engine.Subtree(source);
            foreach (GameObject go in sources)
            {
                var clone = new GameObject(true) { name = go.name, layer = go.layer, tag = go.tag };
                if (!go.activeSelf) clone.SetActiveSilently(false);
                cloner.m_Map[go] = clone;
                foreach (Component c in go.m_Components)
                {
                    if (c.m_Destroyed) continue;
                    var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    clone.Attach(copy);
                    cloner.m_Map[c] = copy;
                }
            }
            foreach (GameObject go in sources)
            {
                foreach (Component c in go.m_Components)
                {
                    if (!c.m_Destroyed) cloner.CopyFields(c, cloner.m_Map[c]);
                }
            }
            var root = (GameObject)cloner.m_Map[source];
            root.name = source.name + "(Clone)";
            foreach (GameObject go in sources)
            {
                var clone = (GameObject)cloner.m_Map[go];
                if (go == source) continue;
                Transform p = (Transform)cloner.m_Map[go.transform.m_Parent];
                clone.transform.m_Parent = p;
                p.m_Children.Add(clone.transform);
            }
            Transform rootTransform = root.transform;
            Vector3 worldPos = source.transform.position, worldScale = source.transform.lossyScale;
            Quaternion worldRot = source.transform.rotation;
            foreach (GameObject go in sources) Engine.RegisterChild((GameObject)cloner.m_Map[go]);
            if (parent != null)
            {
                rootTransform.m_Parent = parent;
                parent.m_Children.Add(rootTransform);
            }
            else
            {
                Engine.AddRoot(root, SceneManagement.SceneManager.ActiveHandle);
                if (!placed)
                {
                    rootTransform.localScale = worldScale;
                    rootTransform.rotation = worldRot;
                    rootTransform.position = worldPos;
                }
            }
            if (placed) rootTransform.SetPositionAndRotation(position, rotation);
            if (root.activeInHierarchy) Engine.OnHierarchyActiveChanged(root, true);
            return (Object)cloner.m_Map[original];
        }

        private object CopyObject(object original)
        {
            object copy = Create(original.GetType());
            m_Map[original] = copy;
            CopyFields(original, copy);
            return copy;
        }

        private static object Create(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }

        private static FieldInfo[] FieldsOf(Type type)
        {
            if (s_Fields.TryGetValue(type, out FieldInfo[] cached)) return cached;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                bool engine = t.Assembly == s_Engine;
                foreach (FieldInfo f in t.GetFields(FieldFlags))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!engine && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))) continue;
                    if (engine && f.IsInitOnly && !f.FieldType.IsValueType && f.FieldType != typeof(string) && !IsCollection(f.FieldType)) continue;
                    list.Add(f);
                }
            }
            var fields = list.ToArray();
            s_Fields[type] = fields;
            return fields;
        }

        private static bool IsCollection(Type type) => type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>));

        private void CopyFields(object from, object to)
        {
            foreach (FieldInfo f in FieldsOf(from.GetType()))
            {
                f.SetValue(to, CopyValue(f.GetValue(from)));
            }
        }

        private static bool IsUnityEvent(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                if (t.Name == "UnityEventBase") return true;
            }
            return false;
        }

        private object CopyValue(object value)
        {
            if (value == null) return null;
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal) return value;
            if (value is Object o) return m_Map.TryGetValue(o, out object mapped) ? mapped : o;
            if (value is Delegate) return null;
            // Each UnityEvent field comes back as a new, empty event, so the clone loses the
            // original's persistent listeners, which Unity's Instantiate copies.
            if (IsUnityEvent(type)) return Create(type);
            if (type.IsValueType)
            {
                if (!NeedsDeepCopy(type)) return value;
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum) f.SetValue(value, CopyValue(f.GetValue(value)));
                }
                return value;
            }
            // An object reached twice comes back as one shared copy, and cycles close on
            // themselves. Unity's Instantiate copies plain serializable objects by value, so two
            // fields that share one instance end up with two separate copies.
            if (m_Map.TryGetValue(value, out object seen)) return seen;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                m_Map[value] = copy;
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i)), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                m_Map[value] = list;
                foreach (object item in (IList)value) list.Add(CopyValue(item));
                return list;
            }
            // Dictionaries and HashSets are copied here, although Unity does not serialize them.
            // In Unity, such fields on the clone keep whatever its constructor set.
            if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(Dictionary<,>) || type.GetGenericTypeDefinition() == typeof(HashSet<>)))
            {
                object copy = Activator.CreateInstance(type);
                m_Map[value] = copy;
                MethodInfo add = type.GetMethod("Add");
                int arity = type.GetGenericArguments().Length;
                foreach (object item in (IEnumerable)value)
                {
                    if (arity == 1) add.Invoke(copy, new[] { CopyValue(item) });
                    else
                    {
                        Type pair = item.GetType();
                        add.Invoke(copy, new[] { CopyValue(pair.GetProperty("Key").GetValue(item)), CopyValue(pair.GetProperty("Value").GetValue(item)) });
                    }
                }
                return copy;
            }
            // The copy is built as the value's runtime type, whereas Unity uses the field's
            // declared type. A class that is neither from the engine assembly nor marked
            // Serializable falls through to the next line and is shared by the original and the
            // clone, whereas in Unity the clone's field keeps its constructor value.
            if (type.Assembly == s_Engine || (type.Assembly != typeof(object).Assembly && type.IsDefined(typeof(SerializableAttribute), false))) return CopyObject(value);
            return value;
        }

        private static readonly Dictionary<Type, bool> s_Deep = new Dictionary<Type, bool>();

        private static bool NeedsDeepCopy(Type type)
        {
            if (s_Deep.TryGetValue(type, out bool deep)) return deep;
            s_Deep[type] = false;
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                Type t = f.FieldType;
                if (t.IsPrimitive || t.IsEnum) continue;
                if (!t.IsValueType || NeedsDeepCopy(t)) deep = true;
            }
            s_Deep[type] = deep;
            return deep;
        }
    }
}
