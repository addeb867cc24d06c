// Stand-in for the Unity engine, not the engine: the object tree and its components, with the
// activation, cloning and destroying that the scripts rely on (see ../../README.md).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        static bool alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        // A destroyed object tests false and equals null, as in the engine.
        public static implicit operator bool(Object o) => alive(o);

        public static bool operator ==(Object a, Object b) =>
            ReferenceEquals(a, b) || ((ReferenceEquals(a, null) || ReferenceEquals(b, null)) && !alive(a) && !alive(b));

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => base.Equals(other);

        public override int GetHashCode() => base.GetHashCode();

        public static GameObject Instantiate(GameObject original, Transform parent) => Engine.clone(original, parent);

        public static void Destroy(Object obj) => Engine.destroyLater(obj);

        public static void DestroyImmediate(Object obj) => Engine.destroyNow(obj);

        public static T FindObjectOfType<T>() where T : Object =>
            Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().FirstOrDefault();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        internal bool active = true;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            // Every new object gets a RectTransform here, whereas Unity gives a new GameObject a
            // plain Transform.
            transform = attach(new RectTransform());
            Engine.objects.Add(this);
        }

        public string tag { get; set; } = "Untagged";

        public Transform transform { get; }

        public GameObject gameObject => this;

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Switching an object off calls nothing here, whereas Unity calls OnDisable on its active
        /// scripts.
        /// </summary>
        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            active = value;
            if (!was && activeInHierarchy)
                Engine.activate(this);
        }

        internal T attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = attach(new T());
            if (activeInHierarchy)
                Engine.awake(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        /// <summary>
        /// This object and, depth first, every child whose own activeSelf is true (all of them
        /// with includeInactive), even when this object is switched off.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>(components.OfType<T>());
            foreach (var child in transform.children)
                if (includeInactive || child.gameObject.activeSelf)
                    found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            return found.ToArray();
        }
    }

    public class Component : Object
    {
        internal bool awoken;

        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Transform : Component
    {
        Transform parentTransform;

        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent => parentTransform;

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        internal void attachTo(Transform newParent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
        }

        public void SetParent(Transform newParent)
        {
            bool was = gameObject.activeInHierarchy;
            attachTo(newParent);
            if (!was && gameObject.activeInHierarchy)
                Engine.activate(gameObject);
        }

        /// <summary>
        /// With no parent nothing moves here, whereas Unity reorders the object among the scene's
        /// root objects.
        /// </summary>
        public void SetAsLastSibling() => attachTo(parentTransform);
    }

    /// <summary>
    /// Every object here is UI, so every transform is a RectTransform. No layout: sizes and
    /// positions are only what is written.
    /// </summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 anchoredPosition;
        public Vector3 position;

        public Rect rect => new Rect(0, 0, sizeDelta.x, sizeDelta.y);
    }

    public class MonoBehaviour : Component
    {
        public void StartCoroutine(IEnumerator routine) => Engine.startCoroutine(this, routine);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class RequireComponent : Attribute
    {
        /// <summary>
        /// The type is ignored and AddComponent reads no attributes, so no required component is
        /// added, unlike Unity, which adds it.
        /// </summary>
        public RequireComponent(Type type) { }
    }
}
