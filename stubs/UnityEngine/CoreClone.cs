// Stand-in for the Unity engine (UnityEngine): Unity's field serialization rules and the hierarchy cloning behind Instantiate, for running the project's code outside Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>Which fields and types Unity serializes (used by Instantiate and JsonUtility).</summary>
    internal static class Serialization
    {
        private const BindingFlags DeclaredFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<Type, bool> plainValueCache = new Dictionary<Type, bool>();
        private static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

        /// <summary>Serialized fields of a type, base classes first, stopping at the engine's own base classes.</summary>
        internal static List<FieldInfo> SerializedFields(Type type)
        {
            lock (fieldCache)
            {
                if (!fieldCache.TryGetValue(type, out List<FieldInfo> cached))
                {
                    cached = FindSerializedFields(type);
                    fieldCache[type] = cached;
                }
                return cached;
            }
        }

        private static List<FieldInfo> FindSerializedFields(Type type)
        {
            var chain = new List<Type>();
            for (Type current = type; current != null && current != typeof(object) && !IsFrameworkBase(current); current = current.BaseType)
            {
                chain.Insert(0, current);
            }
            var fields = new List<FieldInfo>();
            foreach (Type declaring in chain)
            {
                bool isEngineType = IsEngineType(declaring);
                foreach (FieldInfo field in declaring.GetFields(DeclaredFields))
                {
                    if (isEngineType ? IsCopiedEngineField(field) : IsSerializedField(field))
                    {
                        fields.Add(field);
                    }
                }
            }
            return fields;
        }

        private static bool IsFrameworkBase(Type type)
        {
            return type == typeof(Object) || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour)
                || type == typeof(ScriptableObject) || type == typeof(Transform) || type == typeof(RectTransform);
        }

        /// <summary>Stand-in components (engine, TMPro) keep all their state, as Unity serializes built-in components fully.</summary>
        internal static bool IsEngineType(Type type)
        {
            string ns = type.Namespace ?? "";
            return ns.StartsWith("UnityEngine", StringComparison.Ordinal) || ns.StartsWith("TMPro", StringComparison.Ordinal);
        }

        private static bool IsSerializedField(FieldInfo field)
        {
            if (field.IsStatic || field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false))
            {
                return false;
            }
            if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
            {
                return false;
            }
            return IsSerializableType(field.FieldType);
        }

        private static bool IsCopiedEngineField(FieldInfo field)
        {
            if (field.IsStatic || field.IsInitOnly || field.IsLiteral || typeof(Delegate).IsAssignableFrom(field.FieldType))
            {
                return false;
            }
            return field.FieldType.IsValueType || IsSerializableType(field.FieldType);
        }

        internal static bool IsSerializableType(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            Type element = CollectionElement(type);
            if (element != null)
            {
                return CollectionElement(element) == null && IsSerializableType(element);
            }
            if (type.IsValueType)
            {
                return type.IsDefined(typeof(SerializableAttribute), false) || IsEngineType(type);
            }
            return type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract && !typeof(Delegate).IsAssignableFrom(type);
        }

        /// <summary>The element type of a one-dimensional array or a List&lt;T&gt;, else null.</summary>
        internal static Type CollectionElement(Type type)
        {
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 ? type.GetElementType() : null;
            }
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
        }

        /// <summary>Value types holding no references can be copied as they are.</summary>
        internal static bool IsPlainValue(Type type)
        {
            lock (plainValueCache)
            {
                return IsPlainStruct(type);
            }
        }

        private static bool IsPlainStruct(Type type)
        {
            if (type.IsPrimitive || type.IsEnum)
            {
                return true;
            }
            if (!type.IsValueType)
            {
                return false;
            }
            if (!plainValueCache.TryGetValue(type, out bool plain))
            {
                plain = true;
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    plain &= IsPlainStruct(field.FieldType);
                }
                plainValueCache[type] = plain;
            }
            return plain;
        }

        internal static object CreateInstance(Type type)
        {
            return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
        }
    }

    /// <summary>
    /// Instantiate: clones a GameObject hierarchy with every component (new instances, then their
    /// serialized fields copied deeply, references into the hierarchy remapped to the clones).
    /// </summary>
    internal static class Cloner
    {
        private const int MaxDepth = 10;

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceRoot = original is GameObject gameObject ? gameObject : (original as Component)?.gameObject;
            if (sourceRoot is null)
            {
                return CloneObject(original);
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component source, Component clone)>();
            GameObject cloneRoot = CloneTree(sourceRoot, null, map, pairs);
            cloneRoot.name = sourceRoot.name + "(Clone)";
            Transform source = sourceRoot.transform;
            Transform clone = cloneRoot.transform;
            if (position.HasValue)
            {
                clone.SetParent(parent, false);
                clone.SetPositionAndRotation(position.Value, rotation.Value);
            }
            else if (parent is null || worldPositionStays)
            {
                clone.SetPositionAndRotation(source.position, source.rotation);
                clone.SetParent(parent, true);
            }
            else
            {
                clone.SetParent(parent, false);
            }
            foreach ((Component sourceComponent, Component cloneComponent) in pairs)
            {
                CopyFields(sourceComponent, cloneComponent, sourceComponent.GetType(), map, 0);
                if (sourceComponent is Behaviour sourceBehaviour)
                {
                    ((Behaviour)cloneComponent).enabledFlag = sourceBehaviour.enabledFlag;
                }
            }
            cloneRoot.assetFlag = false;
            HostLoop.RefreshTree(cloneRoot);
            return map[original];
        }

        private static GameObject CloneTree(GameObject source, GameObject parentClone, Dictionary<Object, Object> map,
            List<(Component, Component)> pairs)
        {
            var clone = new GameObject(source.name, source.transform.GetType(), parentClone is null);
            if (parentClone is not null)
            {
                clone.transform.SetParent(parentClone.transform, false);
            }
            clone.activeSelfFlag = source.activeSelfFlag;
            clone.transform.CopyLocalFrom(source.transform);
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (Component component in source.components)
            {
                if (component is not Transform)
                {
                    Component componentClone = clone.AddComponentSilently(component.GetType());
                    map[component] = componentClone;
                    pairs.Add((component, componentClone));
                }
            }
            foreach (Transform child in source.transform.children)
            {
                CloneTree(child.gameObject, clone, map, pairs);
            }
            return clone;
        }

        /// <summary>Clones an asset-like object (ScriptableObject, material...): a new instance with its fields copied.</summary>
        private static Object CloneObject(Object original)
        {
            var clone = (Object)Serialization.CreateInstance(original.GetType());
            CopyFields(original, clone, original.GetType(), new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance), 0);
            clone.name = original.name + "(Clone)";
            if (clone is ScriptableObject)
            {
                HostLoop.SendMessage(clone, "Awake");
                HostLoop.SendMessage(clone, "OnEnable");
            }
            return clone;
        }

        private static void CopyFields(object source, object target, Type type, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo field in Serialization.SerializedFields(type))
            {
                bool unityRules = !Serialization.IsEngineType(field.DeclaringType);
                field.SetValue(target, CopyValue(field.GetValue(source), field.FieldType, map, unityRules, depth));
            }
        }

        /// <summary>
        /// Deep copy as Unity's serializer does: arrays, lists and serializable classes/structs are
        /// copied (null becoming empty or default under Unity's rules); Object references are remapped
        /// into the clone when they point inside the cloned hierarchy and shared otherwise.
        /// </summary>
        private static object CopyValue(object value, Type type, Dictionary<Object, Object> map, bool unityRules, int depth)
        {
            if (value is Object reference)
            {
                return map.TryGetValue(reference, out Object mapped) ? mapped : reference;
            }
            if (typeof(Object).IsAssignableFrom(type) || type.IsPrimitive || type.IsEnum || Serialization.IsPlainValue(type))
            {
                return value;
            }
            if (type == typeof(string))
            {
                return value ?? (unityRules ? "" : null);
            }
            Type element = Serialization.CollectionElement(type);
            if (element != null)
            {
                if (value == null)
                {
                    return unityRules ? (type.IsArray ? Array.CreateInstance(element, 0) : Activator.CreateInstance(type)) : null;
                }
                var items = (IList)value;
                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++)
                    {
                        array.SetValue(CopyValue(items[i], element, map, unityRules, depth + 1), i);
                    }
                    return array;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in items)
                {
                    list.Add(CopyValue(item, element, map, unityRules, depth + 1));
                }
                return list;
            }
            if (depth >= MaxDepth || (value == null && !unityRules))
            {
                return type.IsValueType ? value : null;
            }
            object copy = type.IsValueType ? RuntimeHelpers.GetUninitializedObject(type) : Serialization.CreateInstance(type);
            if (value != null)
            {
                CopyFields(value, copy, type, map, depth + 1);
            }
            return copy;
        }
    }
}
