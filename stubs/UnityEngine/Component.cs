// Stand-in for the engine's Component, Behaviour and MonoBehaviour: parts of a GameObject; a
// MonoBehaviour's Awake, OnEnable, Start, Update, OnDisable and OnDestroy are found by name
// (private too) and run by the engine, and it runs coroutines.
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }

        public Transform transform { get { return m_GameObject.transform; } }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }

        internal override string GetName() { return m_GameObject.name; }

        internal override void SetName(string aName) { m_GameObject.name = aName; }
    }

    public class Behaviour : Component
    {
        internal bool m_Awoken;
        internal bool m_Started;

        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine up to its first yield now, the rest in later frame steps.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }

        /// <summary>Starts this object's method of that name (private too) taking no argument.</summary>
        public Coroutine StartCoroutine(string methodName)
        {
            return Engine.StartCoroutine(this, methodName, new object[0]);
        }

        /// <summary>Starts this object's method of that name (private too) taking one argument.</summary>
        public Coroutine StartCoroutine(string methodName, object value)
        {
            return Engine.StartCoroutine(this, methodName, new[] { value });
        }

        public void StopAllCoroutines()
        {
            Engine.StopCoroutines(this);
        }
    }
}
