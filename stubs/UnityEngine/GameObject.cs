// Stand-in for UnityEngine.GameObject: the scene graph's objects, their components and their active state.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        private bool active = true;
        private bool keepOnLoad;

        internal bool IsAsset { get; }
        internal int SceneHandle { get; set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            IsAsset = Engine.BuildingAssets;
            SceneHandle = Engine.ActiveScene.handle;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(transform);
            Engine.Register(this);
            foreach (Type type in components)
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
        }

        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is stored here, while Unity accepts only layers 0 to 31 and reports an error for
        /// any other value.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is stored as the tag in this stub, while Unity's setter throws when the tag
        /// is not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public Scene scene => IsAsset ? default : Engine.SceneOf(transform.root.gameObject);

        internal bool KeepOnLoad
        {
            get => keepOnLoad;
            set => keepOnLoad = value;
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool before = activeInHierarchy;
            active = value;
            if (before != activeInHierarchy) Engine.SyncHierarchy(this);
        }

        /// <summary>
        /// A tag that is not defined simply compares unequal here, while Unity logs an error for
        /// it.
        /// </summary>
        public bool CompareTag(string value) => tag == value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                if (!(transform is RectTransform)) ReplaceTransform(new RectTransform());
                return transform;
            }
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                    if (needed != null && GetComponent(needed) == null) AddComponent(needed);
            }
            // No DisallowMultipleComponent check is made here, so a second instance of such a
            // component is still created, while Unity refuses to add it.
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            Engine.Added(component);
            return component;
        }

        internal void Attach(Component component)
        {
            component.gameObject = this;
            Components.Add(component);
        }

        private void ReplaceTransform(Transform replacement)
        {
            Transform old = transform;
            replacement.CopyFrom(old);
            Components[Components.IndexOf(old)] = replacement;
            replacement.gameObject = this;
            transform = replacement;
            old.IsDestroyed = true;
        }

        internal void SetTransform(Transform replacement) => ReplaceTransform(replacement);

        public T GetComponent<T>()
        {
            foreach (Component c in Components)
                if (c is T t && !c.IsDestroyed) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in Components)
                if (type.IsInstanceOfType(c) && !c.IsDestroyed) return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => Components.Where(c => !c.IsDestroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => InChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => InChildren<T>(includeInactive).ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        private IEnumerable<T> InChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (T c in GetComponents<T>()) yield return c;
            foreach (Transform child in transform.Children.ToArray())
                foreach (T c in child.gameObject.InChildren<T>(includeInactive)) yield return c;
        }
    }
}
