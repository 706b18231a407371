// Stand-in for the Unity engine, not the engine: objects, components and their lifecycle, with only
// the members this project's scripts and the host's part use.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_destroyed;

        public virtual string name { get; set; }

        // Destroys at once; a GameObject goes with its components and children.
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            obj.MarkDestroyed();
            // Scripts that were running get their OnDisable before they go, as in the engine.
            EngineLoop.Refresh();
            EngineLoop.Sweep();
        }

        internal virtual void MarkDestroyed() { m_destroyed = true; }

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.m_destroyed, bNull = b is null || b.m_destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        bool m_activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            m_components.Add(new Transform { m_gameObject = this });
            EngineLoop.s_objects.Add(this);
        }

        public Transform transform => (Transform)m_components[0];
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => m_activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        // As in the engine, a script added to an active object gets its Awake and OnEnable here.
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { m_gameObject = this };
            m_components.Add(component);
            EngineLoop.Refresh();
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (var component in m_components)
                if (component is T found) return found;
            return default(T);
        }

        public void SetActive(bool value)
        {
            m_activeSelf = value;
            EngineLoop.Refresh();
        }

        internal override void MarkDestroyed()
        {
            base.MarkDestroyed();
            foreach (var component in m_components) component.MarkDestroyed();
            foreach (var child in transform.m_children) child.gameObject.MarkDestroyed();
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;
        public override string name { get => m_gameObject.name; set => m_gameObject.name = value; }

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();

        // This object first, then each parent in turn.
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        // This object and every object below it, depth first.
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            foreach (var component in t.gameObject.m_components)
                if (component is T match) found.Add(match);
            foreach (var child in t.m_children) Collect(child, includeInactive, found);
        }
    }

    public class Behaviour : Component
    {
        bool m_enabled = true;

        public bool enabled
        {
            get => m_enabled;
            set { m_enabled = value; EngineLoop.Refresh(); }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        // What the engine has told this script so far: Awake, OnEnable without OnDisable since, Start.
        internal bool m_awoken, m_live, m_started;

        public void Invoke(string methodName, float time) => EngineLoop.s_invokes.Add((this, methodName, Time.time + time));

        public void CancelInvoke() => EngineLoop.s_invokes.RemoveAll(i => i.target == this);

        // Calls the script's own method of that name, private or not, the nearest up the class chain.
        internal void Send(string method)
        {
            for (var type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var found = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (found == null) continue;
                try { found.Invoke(this, null); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                return;
            }
        }
    }
}
