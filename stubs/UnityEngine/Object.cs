// Stand-in for Unity's object model: objects, game objects, components and behaviours. Every live
// object is kept in a registry that Resources and the player loop (Engine) walk.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> Live = new List<Object>();

        bool _destroyed;

        public Object()
        {
            Live.Add(this);
        }

        public string name { get; set; }

        /// <summary>
        /// Destruction takes effect at once: the object leaves the registry and its callbacks run
        /// inside this call, whereas Unity defers Destroy until the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null)
            {
                return;
            }

            obj._destroyed = true;
            Live.Remove(obj);
            obj.OnDestroyed();
        }

        internal virtual void OnDestroyed()
        {
        }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            return IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        static bool IsNull(Object obj)
        {
            return ReferenceEquals(obj, null) || obj._destroyed;
        }
    }

    public sealed class GameObject : Object
    {
        readonly List<Component> _components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
        }

        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            // Copied once, so a later rename of the game object doesn't reach the component,
            // unlike Unity.
            component.name = name;
            _components.Add(component);

            // Unity runs Awake as soon as a behaviour is added to an active object.
            if (component is Behaviour && activeSelf)
            {
                // Only Awake runs here; Unity follows it with OnEnable for an enabled behaviour.
                Engine.Invoke(component, "Awake");
            }

            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return _components.OfType<T>().FirstOrDefault(component => component != null);
        }

        internal override void OnDestroyed()
        {
            foreach (Component component in _components.ToArray())
            {
                Destroy(component);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;

        public bool isActiveAndEnabled => enabled && !ReferenceEquals(gameObject, null) && gameObject.activeSelf;

        internal override void OnDestroyed()
        {
            if (isActiveAndEnabled)
            {
                Engine.Invoke(this, "OnDisable");
            }

            Engine.Invoke(this, "OnDestroy");
        }
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Object.Live.OfType<T>().ToArray();
        }
    }
}
