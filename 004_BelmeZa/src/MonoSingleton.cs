using UnityEngine;

namespace BelmeZa
{
    /// <summary>
    /// One live component of type T. The first one to wake becomes the instance and runs Init; a later
    /// one is destroyed. Instance creates a GameObject holding T when none is alive.
    /// </summary>
    public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
    {
        static T s_Instance;

        public static T Instance
        {
            get
            {
                // A destroyed instance compares equal to null, so a new one is made.
                if (s_Instance == null)
                {
                    new GameObject(typeof(T).Name).AddComponent<T>();
                }
                return s_Instance;
            }
        }

        protected void Awake()
        {
            if (s_Instance != null && s_Instance != this)
            {
                Debug.LogWarning(typeof(T).Name + " already has an instance, destroying the new one.");
                Destroy(this);
                return;
            }

            s_Instance = (T)this;
            Init();
        }

        /// <summary>
        /// Called once, when this component becomes the instance.
        /// </summary>
        protected virtual void Init()
        {
        }
    }
}
