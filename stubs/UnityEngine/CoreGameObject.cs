// Stand-in for the Unity engine (UnityEngine): GameObject with its components, activation and hierarchy lookups, for running the project's code outside Unity.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool assetFlag;
        internal bool destroying;
        private Transform transformComponent;

        public GameObject(string name) : this(name, typeof(Transform), false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, Type transformType, bool asAsset)
        {
            this.name = name;
            assetFlag = asAsset;
            HostLoop.Register(this);
            transformComponent = (Transform)AddComponentSilently(transformType);
        }

        public Transform transform => transformComponent;

        public bool activeSelf => activeSelfFlag;

        public bool activeInHierarchy
        {
            get
            {
                Transform parent = transformComponent.parent;
                return activeSelfFlag && (parent is null || parent.gameObject.activeInHierarchy);
            }
        }

        /// <summary>True for prefabs marked by the host (and everything under them): they get no messages.</summary>
        internal bool IsAssetInHierarchy
        {
            get
            {
                Transform parent = transformComponent.parent;
                return assetFlag || (parent is not null && parent.gameObject.IsAssetInHierarchy);
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value)
            {
                return;
            }
            activeSelfFlag = value;
            HostLoop.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type != transformComponent.GetType() && type.IsSubclassOf(transformComponent.GetType()))
                {
                    ReplaceTransform(type);
                    return transformComponent;
                }
                return null;
            }
            // Only the first type named by each RequireComponent is checked and added here, while
            // Unity adds every type the attribute names (it takes up to three).
            foreach (RequireComponent require in type.GetCustomAttributes<RequireComponent>(true))
            {
                if (GetComponent(require.m_Type0) == null)
                {
                    AddComponent(require.m_Type0);
                }
            }
            Component component = AddComponentSilently(type);
            HostLoop.Refresh(component);
            return component;
        }

        /// <summary>Creates and attaches a component without sending any message.</summary>
        internal Component AddComponentSilently(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.Attach(this);
            components.Add(component);
            return component;
        }

        /// <summary>A RectTransform added to a plain GameObject takes over its Transform, as in Unity.</summary>
        private void ReplaceTransform(Type type)
        {
            Transform old = transformComponent;
            var replacement = (Transform)Activator.CreateInstance(type, true);
            replacement.Attach(this);
            replacement.TakeOver(old);
            components[components.FindIndex(entry => ReferenceEquals(entry, old))] = replacement;
            transformComponent = replacement;
            old.isDestroyed = true;
            HostLoop.RemoveReference(HostLoop.components, old);
            HostLoop.Refresh(replacement);
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in components)
            {
                if (type.IsInstanceOfType(component))
                {
                    return component;
                }
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            CollectInChildren(includeInactive, found);
            return found.ToArray();
        }

        private void CollectInChildren<T>(bool includeInactive, List<T> found)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (Component component in components)
            {
                if (component is T match)
                {
                    found.Add(match);
                }
            }
            foreach (Transform child in transformComponent.children)
            {
                child.gameObject.CollectInChildren(includeInactive, found);
            }
        }
    }
}
