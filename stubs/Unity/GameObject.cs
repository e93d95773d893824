// Part of the stand-in of the Unity engine (stubs/Unity): GameObject. Scenes and prefabs are not written, so
// Find, the tag lookups and GetComponent<T> of a concrete component type give a blank on first request (none when
// the object holds another class of T's own base in the project, as one presenter player holds not the other).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool asset;
        internal bool wasActive;
        internal bool active = true;
        string tagName = "Untagged";

        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            this.asset = asset;
            Transform transform = new RectTransform();
            transform.go = this;
            components.Add(transform);
            Engine.objects.Add(this);
            wasActive = activeInHierarchy;
        }

        public Transform transform { get { return (Transform)components[0]; } }

        public GameObject gameObject { get { return this; } }

        public string tag { get { return tagName; } set { tagName = value; } }

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get
            {
                Transform parent = transform.parent;
                return active && (parent != null ? parent.gameObject.activeInHierarchy : !asset);
            }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            Engine.RefreshActive(this);
        }

        public Component GetComponent(Type type)
        {
            Component found = FindComponent(type);
            if (found == null && IsBlankable(type) && !HoldsSibling(type))
                found = AddComponent(type);
            return found;
        }

        // An object is one kind of a family of the project's classes: holding a component of another
        // class on the base of T (one presenter player, not the other) means its prefab has no T, so
        // there is no blank T and the answer is null, as in Unity.
        bool HoldsSibling(Type type)
        {
            Type family = type.BaseType;
            if (family == null || family.Assembly == typeof(GameObject).Assembly) return false;
            foreach (Component component in components)
                if (!component.destroyed && family.IsInstanceOfType(component) && component.GetType() != family && !type.IsInstanceOfType(component))
                    return true;
            return false;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public T GetComponentInChildren<T>()
        {
            Component found = FindInChildren(typeof(T));
            if (found == null && IsBlankable(typeof(T)))
                found = AddComponent(typeof(T));
            return (T)(object)found;
        }

        Component FindInChildren(Type type)
        {
            if (!active) return null;
            Component found = FindComponent(type);
            foreach (Transform child in transform.children)
            {
                if (found != null) break;
                found = child.gameObject.FindInChildren(type);
            }
            return found;
        }

        internal Component FindComponent(Type type)
        {
            foreach (Component component in components)
                if (type.IsInstanceOfType(component) && !component.destroyed)
                    return component;
            return null;
        }

        // No blank is added beside a component whose class allows no other of its kind
        // ([DisallowMultipleComponent]): such a request finds nothing, as in Unity.
        bool IsBlankable(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
                if (t.IsDefined(typeof(DisallowMultipleComponent), false) && FindComponent(t) != null)
                    return false;
            return typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.ContainsGenericParameters
                && type.GetConstructor(Type.EmptyTypes) != null;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
                return transform;
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.go = this;
            components.Add(component);
            Engine.ComponentAdded(component);
            return component;
        }

        public static GameObject Find(string name) { return Engine.Find(name); }

        public static GameObject FindGameObjectWithTag(string tag) { return Engine.FindWithTag(tag); }
    }
}
