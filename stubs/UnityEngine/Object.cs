// Stand-in for the Unity engine: base objects. A destroyed object compares equal to null, as in
// the engine; no engine callback (Awake, Start, OnDestroy) is called from here.
using System;

namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0,
        HideInInspector = 2,
    }

    public class Object
    {
        string objectName;
        HideFlags flags;
        internal bool destroyed;

        public string name { get => objectName; set => objectName = value; }
        public HideFlags hideFlags { get => flags; set => flags = value; }

        /// <summary>
        /// Destroy takes effect at once here; Unity defers it to the end of the frame, so there the
        /// object still compares unequal to null until then.
        /// </summary>
        public static void Destroy(Object obj) => DestroyImmediate(obj, false);

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!IsNull(obj))
                obj.OnDestroyed();
        }

        /// <summary>
        /// Position and rotation are ignored, as objects here have no placement.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) => original.Clone();

        internal virtual void OnDestroyed() => destroyed = true;

        internal Object CloneObject() => (Object)MemberwiseClone();

        static bool IsNull(Object obj) => ReferenceEquals(obj, null) || obj.destroyed;

        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object obj ? this == obj : other == null && destroyed;

        public override int GetHashCode() => base.GetHashCode();

        public override string ToString() => $"{objectName} ({GetType().FullName})";
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject
        {
            get
            {
                if (destroyed)
                    throw new MissingReferenceException($"The {GetType().Name} has been destroyed.");
                return owner;
            }
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal override void OnDestroyed()
        {
            base.OnDestroyed();
            owner.components.Remove(this);
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }
}
