// Stand-in for the Unity engine (UnityEngine): the base Object with Unity's null semantics, Instantiate and Destroy, for running the project's code outside Unity.
using System;

namespace UnityEngine
{
    public class Object
    {
        private static int lastInstanceId;

        private readonly int instanceId = ++lastInstanceId;
        private string objectName = "";

        /// <summary>Set once the object is destroyed; from then on it compares equal to null.</summary>
        internal bool isDestroyed;

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => objectName;

        internal virtual void SetName(string value) => objectName = value;

        public override string ToString() => $"{name} ({GetType().FullName})";

        public override bool Equals(object other)
        {
            if (other is Object otherObject)
            {
                return this == otherObject;
            }
            return other == null && isDestroyed;
        }

        public override int GetHashCode() => instanceId;

        public static bool operator ==(Object a, Object b)
        {
            bool aIsNull = a is null || a.isDestroyed;
            bool bIsNull = b is null || b.isDestroyed;
            if (aIsNull || bIsNull)
            {
                return aIsNull && bIsNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object obj) => obj != null;

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, true, position, rotation);
        }

        /// <summary>Destroys the object at the end of the frame (or of the first frame t seconds later).</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj is null)
            {
                return;
            }
            HostLoop.QueueDestroy(obj, t);
        }
    }
}
