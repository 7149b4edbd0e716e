// Stand-in for the Unity engine (UnityEngine): the host's entry point that runs the engine loop (messages, coroutines, input, destroys), for running the project's code outside Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The engine loop, driven by the host. Each RunFrame: time advances; pending Starts; Update;
    /// coroutines waiting on null, seconds or operations; Tick; LateUpdate; OnGUI once per queued
    /// input event; WaitForEndOfFrame coroutines; end-of-frame destroys; then the key-down state clears.
    /// </summary>
    public static class HostLoop
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(Object target, double due)> pendingDestroys = new List<(Object, double)>();
        private static readonly List<Event> queuedEvents = new List<Event>();
        private static readonly HashSet<KeyCode> pressedKeys = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        private static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();

        internal static double time;
        internal static float deltaTime;
        internal static int frameCount;
        private static bool inFrame;
        private static bool atEndOfFrame;

        /// <summary>Invoked once per frame with deltaTime, after Update and coroutines, before LateUpdate.</summary>
        public static event Action<float> Tick;

        /// <summary>The frame whose end-of-frame pass resumes a WaitForEndOfFrame yielded now.</summary>
        internal static int EndOfFrameTarget => inFrame && !atEndOfFrame ? frameCount : frameCount + 1;

        /// <summary>
        /// Unlike Unity, which caps Time.deltaTime at Time.maximumDeltaTime, this uses the given
        /// step as it is. A large value advances time, second-based coroutine waits and due
        /// destroys by that whole amount in a single frame.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            frameCount++;
            time += deltaTime;
            HostLoop.deltaTime = deltaTime;
            inFrame = true;
            atEndOfFrame = false;
            keysDown.Clear();
            keysDown.UnionWith(pressedKeys);
            pressedKeys.Clear();
            Event[] events = queuedEvents.ToArray();
            queuedEvents.Clear();
            try
            {
                RunStarts();
                SendToRunning("Update");
                foreach (Coroutine coroutine in coroutines.ToArray())
                {
                    if (!coroutine.done && coroutine.IsReadyAfterUpdate(frameCount, time))
                    {
                        coroutine.Run();
                    }
                }
                InvokeTick(deltaTime);
                SendToRunning("LateUpdate");
                // OnGUI runs only once per queued input event, so a frame with no queued event
                // calls no OnGUI at all. Unity also calls OnGUI for its layout and repaint events
                // every frame.
                foreach (Event inputEvent in events)
                {
                    Event.current = inputEvent;
                    SendToRunning("OnGUI");
                }
                Event.current = null;
                atEndOfFrame = true;
                foreach (Coroutine coroutine in coroutines.ToArray())
                {
                    if (!coroutine.done && coroutine.IsReadyAtEndOfFrame(frameCount))
                    {
                        coroutine.Run();
                    }
                }
                ProcessDestroys();
            }
            finally
            {
                Event.current = null;
                keysDown.Clear();
                inFrame = false;
                atEndOfFrame = false;
            }
        }

        /// <summary>Queues a KeyDown event with no key code and that character, for the next frame's OnGUI.</summary>
        public static void TypeCharacter(char c) => queuedEvents.Add(new Event(EventType.KeyDown, KeyCode.None, c));

        /// <summary>Makes Input.GetKeyDown(key) true during the next frame and queues its KeyDown event.</summary>
        public static void PressKey(KeyCode key)
        {
            pressedKeys.Add(key);
            queuedEvents.Add(new Event(EventType.KeyDown, key, '\0'));
        }

        /// <summary>
        /// Marks a prefab: the object and its children get no messages until instantiated. Call it right
        /// after creating the root, before adding components (Awake of components added earlier has run).
        /// </summary>
        public static void MarkAsAsset(GameObject gameObject)
        {
            gameObject.assetFlag = true;
            RefreshTree(gameObject);
        }

        /// <summary>Destroys all objects and clears all loop state, time and input (for tests).</summary>
        public static void Reset()
        {
            foreach (GameObject gameObject in gameObjects.ToArray())
            {
                if (!gameObject.isDestroyed && gameObject.transform.parent is null)
                {
                    DestroyNow(gameObject);
                }
            }
            gameObjects.Clear();
            components.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            queuedEvents.Clear();
            pressedKeys.Clear();
            keysDown.Clear();
            time = 0;
            deltaTime = 0f;
            frameCount = 0;
            inFrame = false;
            atEndOfFrame = false;
            Event.current = null;
        }

        internal static void Register(GameObject gameObject) => gameObjects.Add(gameObject);

        internal static void Register(Component component) => components.Add(component);

        private static void RunStarts()
        {
            bool startedAny = true;
            while (startedAny)
            {
                startedAny = false;
                foreach (Component component in components.ToArray())
                {
                    if (!component.started && component.enabledState && !component.destroying)
                    {
                        component.started = true;
                        startedAny = true;
                        Send(component, "Start");
                    }
                }
            }
        }

        private static void SendToRunning(string message)
        {
            foreach (Component component in components.ToArray())
            {
                if (component.started && component.enabledState && !component.destroying)
                {
                    Send(component, message);
                }
            }
        }

        private static void InvokeTick(float deltaTime)
        {
            if (Tick == null)
            {
                return;
            }
            foreach (Action<float> handler in Tick.GetInvocationList())
            {
                try
                {
                    handler(deltaTime);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }

        /// <summary>Brings a component's Awake/OnEnable/OnDisable state in line with its object.</summary>
        internal static void Refresh(Component component)
        {
            if (component.isDestroyed || component.destroying || component.gameObject is null)
            {
                return;
            }
            GameObject gameObject = component.gameObject;
            if (gameObject.IsAssetInHierarchy || !gameObject.activeInHierarchy)
            {
                if (component.enabledState)
                {
                    component.enabledState = false;
                    if (!gameObject.IsAssetInHierarchy)
                    {
                        Send(component, "OnDisable");
                    }
                }
                if (component is MonoBehaviour behaviour)
                {
                    behaviour.StopAllCoroutines();
                }
                return;
            }
            if (!component.awoken)
            {
                component.awoken = true;
                Send(component, "Awake");
            }
            bool wanted = component.WantsEnabled;
            if (wanted && !component.enabledState)
            {
                component.enabledState = true;
                Send(component, "OnEnable");
            }
            else if (!wanted && component.enabledState)
            {
                component.enabledState = false;
                Send(component, "OnDisable");
            }
        }

        /// <summary>Refreshes every component of the object and its descendants, parents first.</summary>
        internal static void RefreshTree(GameObject gameObject)
        {
            foreach (Component component in gameObject.components.ToArray())
            {
                Refresh(component);
            }
            foreach (Transform child in gameObject.transform.children.ToArray())
            {
                RefreshTree(child.gameObject);
            }
        }

        internal static void SendToLiveComponents(GameObject gameObject, string message)
        {
            foreach (Component component in gameObject.components.ToArray())
            {
                if (component.awoken && component.WantsEnabled)
                {
                    Send(component, message);
                }
            }
        }

        internal static void SendMessage(Object target, string message) => Send(target, message);

        /// <summary>Calls a message method (any access level, declared in the class or a base) if it exists.</summary>
        private static void Send(Object target, string message)
        {
            Type type = target.GetType();
            if (!messageCache.TryGetValue((type, message), out MethodInfo method))
            {
                method = FindMethod(type, message, 0);
                messageCache[(type, message)] = method;
            }
            if (method == null)
            {
                return;
            }
            try
            {
                object result = method.Invoke(target, null);
                if (result is IEnumerator routine && target is MonoBehaviour behaviour)
                {
                    behaviour.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogException(exception.InnerException ?? exception);
            }
        }

        internal static MethodInfo FindMethod(Type type, string name, int parameterCount = -1)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type current = type; current != null && current != typeof(Object); current = current.BaseType)
            {
                foreach (MethodInfo method in current.GetMethods(flags))
                {
                    if (method.Name == name && (parameterCount < 0 || method.GetParameters().Length == parameterCount))
                    {
                        return method;
                    }
                }
            }
            return null;
        }

        internal static void QueueDestroy(Object target, float delay) => pendingDestroys.Add((target, time + delay));

        private static void ProcessDestroys()
        {
            while (true)
            {
                List<(Object target, double due)> dueNow = pendingDestroys.FindAll(pending => pending.due <= time);
                if (dueNow.Count == 0)
                {
                    return;
                }
                pendingDestroys.RemoveAll(pending => pending.due <= time);
                foreach ((Object target, double _) in dueNow)
                {
                    DestroyNow(target);
                }
            }
        }

        internal static void DestroyNow(Object target)
        {
            if (target.isDestroyed)
            {
                return;
            }
            switch (target)
            {
                case GameObject gameObject:
                    DestroyGameObject(gameObject);
                    break;
                case Transform:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component component:
                    DestroyComponent(component);
                    break;
                case ScriptableObject:
                    Send(target, "OnDisable");
                    Send(target, "OnDestroy");
                    target.isDestroyed = true;
                    break;
                default:
                    target.isDestroyed = true;
                    break;
            }
        }

        private static void DestroyGameObject(GameObject root)
        {
            if (root.destroying)
            {
                return;
            }
            var tree = new List<GameObject>();
            CollectTree(root, tree);
            var treeComponents = new List<Component>();
            foreach (GameObject gameObject in tree)
            {
                gameObject.destroying = true;
                treeComponents.AddRange(gameObject.components);
            }
            foreach (Component component in treeComponents)
            {
                component.destroying = true;
            }
            foreach (Component component in treeComponents)
            {
                StopForDestroy(component);
            }
            foreach (Component component in treeComponents)
            {
                if (component.awoken && !IsInAsset(component))
                {
                    Send(component, "OnDestroy");
                }
                component.isDestroyed = true;
            }
            root.transform.DetachFromParent();
            foreach (GameObject gameObject in tree)
            {
                gameObject.isDestroyed = true;
                RemoveReference(gameObjects, gameObject);
            }
            components.RemoveAll(component => component.isDestroyed);
        }

        private static bool IsInAsset(Component component) => component.gameObject.IsAssetInHierarchy;

        private static void DestroyComponent(Component component)
        {
            if (component.destroying)
            {
                return;
            }
            component.destroying = true;
            StopForDestroy(component);
            if (component.awoken && !IsInAsset(component))
            {
                Send(component, "OnDestroy");
            }
            component.isDestroyed = true;
            RemoveReference(component.gameObject.components, component);
            RemoveReference(components, component);
        }

        private static void StopForDestroy(Component component)
        {
            if (component.enabledState)
            {
                component.enabledState = false;
                Send(component, "OnDisable");
            }
            if (component is MonoBehaviour behaviour)
            {
                behaviour.StopAllCoroutines();
            }
        }

        /// <summary>Removes by reference: destroyed objects compare equal to each other, so List.Remove is unsafe.</summary>
        internal static void RemoveReference<T>(List<T> list, T item) where T : class
        {
            int index = list.FindIndex(entry => ReferenceEquals(entry, item));
            if (index >= 0)
            {
                list.RemoveAt(index);
            }
        }

        private static void CollectTree(GameObject gameObject, List<GameObject> tree)
        {
            tree.Add(gameObject);
            foreach (Transform child in gameObject.transform.children)
            {
                CollectTree(child.gameObject, tree);
            }
        }
    }
}
