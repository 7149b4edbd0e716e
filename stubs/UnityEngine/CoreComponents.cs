// Stand-in for the Unity engine (UnityEngine): Component, Behaviour, MonoBehaviour (with coroutines) and ScriptableObject, for running the project's code outside Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        private GameObject owner;

        internal bool awoken;
        internal bool started;
        internal bool destroying;

        /// <summary>True between the OnEnable and the OnDisable the loop sent.</summary>
        internal bool enabledState;

        public GameObject gameObject => owner;

        public Transform transform => owner?.transform;

        internal override string GetName() => owner is null ? base.GetName() : owner.name;

        internal override void SetName(string value)
        {
            if (owner is null)
            {
                base.SetName(value);
            }
            else
            {
                owner.name = value;
            }
        }

        internal void Attach(GameObject gameObject)
        {
            owner = gameObject;
            HostLoop.Register(this);
        }

        /// <summary>Whether the component should be receiving messages now (live, active and enabled).</summary>
        internal virtual bool WantsEnabled => IsLive;

        internal bool IsLive => !isDestroyed && !destroying && owner is not null && !owner.destroying
            && owner.activeInHierarchy && !owner.IsAssetInHierarchy;

        public T GetComponent<T>() => owner.GetComponent<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInChildren<T>()
        {
            T[] found = owner.GetComponentsInChildren<T>();
            return found.Length > 0 ? found[0] : default;
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value)
                {
                    return;
                }
                enabledFlag = value;
                HostLoop.Refresh(this);
            }
        }

        public bool isActiveAndEnabled => enabledFlag && IsLive;

        internal override bool WantsEnabled => enabledFlag && IsLive;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                // Unity throws a NullReferenceException for a null routine, but this stub only
                // logs an error and returns null.
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (!IsLive)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            coroutine.Run();
            return coroutine;
        }

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            MethodInfo method = HostLoop.FindMethod(GetType(), methodName);
            if (method == null)
            {
                Debug.LogError($"Coroutine '{methodName}' couldn't be started on '{name}'");
                return null;
            }
            object[] arguments = method.GetParameters().Length == 0 ? null : new[] { value };
            var routine = method.Invoke(this, arguments) as IEnumerator;
            return StartCoroutine(routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this)
            {
                routine.Stop();
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutine.routine == routine)
                {
                    coroutine.Stop();
                }
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                coroutine.Stop();
            }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.name = "";
            HostLoop.SendMessage(instance, "Awake");
            HostLoop.SendMessage(instance, "OnEnable");
            return instance;
        }
    }
}
