// Stand-in for the engine's GameObject: a named holder of components, a Transform first, that can
// be switched on and off. Adding a component wakes it (Awake, OnEnable) when the object is active.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_DontDestroyOnLoad;

        public GameObject(string name)
        {
            this.name = name;
            m_Components.Add(new Transform { m_GameObject = this });
            Engine.Register(this);
        }

        public Transform transform { get { return (Transform)m_Components[0]; } }

        public bool activeInHierarchy
        {
            get
            {
                var parent = transform.m_Parent;
                return m_ActiveSelf && ((object)parent == null || parent.gameObject.activeInHierarchy);
            }
        }

        /// <summary>Turning an object off runs OnDisable and stops coroutines below it; on, it wakes them.</summary>
        public void SetActive(bool value)
        {
            bool wasActive = activeInHierarchy;
            m_ActiveSelf = value;
            if (wasActive != activeInHierarchy)
                Engine.ActivationChanged(this, !wasActive);
        }

        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            component.m_GameObject = this;
            m_Components.Add(component);
            var behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                Engine.Register(behaviour);
                if (activeInHierarchy)
                    Engine.Wake(behaviour);
            }
            return component;
        }

        /// <summary>The first live component that is a T (a class or an interface), else null.</summary>
        public T GetComponent<T>()
        {
            foreach (var component in m_Components)
                if (IsAlive(component) && component is T)
                    return (T)(object)component;
            return default(T);
        }
    }
}
