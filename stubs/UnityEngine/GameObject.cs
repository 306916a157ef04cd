// Stand-in for the Unity engine: GameObject and Transform, a plain hierarchy with components,
// an active flag and the scene of its root.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal SceneData sceneData;
        bool active = true;

        /// <summary>
        /// sceneData starts null, so a new object is in no scene here, while Unity places it in the
        /// active scene.
        /// </summary>
        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Scene scene => new Scene(transform.parent == null ? sceneData : transform.parent.gameObject.scene.data);

        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.owner = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            CollectInChildren(found, includeInactive);
            return found.ToArray();
        }

        void CollectInChildren<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                return;
            found.AddRange(components.OfType<T>());
            foreach (var child in transform.children)
                child.gameObject.CollectInChildren(found, includeInactive);
        }

        /// <summary>
        /// An active object of that name in a loaded scene, or null.
        /// </summary>
        public static GameObject Find(string name)
        {
            return SceneManager.loadedScenes
                .SelectMany(scene => scene.roots)
                .SelectMany(root => root.GetComponentsInChildren<Transform>())
                .Select(t => t.gameObject)
                .FirstOrDefault(go => go.name == name);
        }

        internal GameObject Clone()
        {
            // Unlike Unity's Instantiate, child copies get the (Clone) suffix too, the copy is in
            // no scene, and references between copied components still point at the originals,
            // which Unity remaps to the copies.
            var copy = new GameObject(name + "(Clone)") { active = active };
            foreach (var component in components.Where(c => !(c is Transform)))
            {
                var componentCopy = (Component)component.CloneObject();
                componentCopy.owner = copy;
                copy.components.Add(componentCopy);
            }
            foreach (var child in transform.children)
                child.gameObject.Clone().transform.SetParent(copy.transform, false);
            return copy;
        }

        internal override void OnDestroyed()
        {
            foreach (var child in transform.children.ToArray())
                DestroyImmediate(child.gameObject);
            transform.SetParent(null, false);
            foreach (var component in components)
                component.destroyed = true;
            sceneData?.roots.Remove(this);
            sceneData = null;
            destroyed = true;
        }
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Transform parent => parentTransform;
        public int childCount => children.Count;

        /// <summary>
        /// A child leaves the scene's roots and reports its root's scene; there is no world position.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            // Unparenting leaves the object in no scene here, while Unity makes it a root of its
            // scene again.
            if (newParent == null)
                return;
            newParent.children.Add(this);
            owner.sceneData?.roots.Remove(owner);
            owner.sceneData = null;
        }
    }
}
