using UnityEngine;

namespace BelmeZa
{
    /// <summary>
    /// One live component of type T: it becomes the instance when it wakes, and runs Init.
    /// </summary>
    public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
    {
        static T s_Instance;

        public static T Instance { get { return s_Instance; } }

        protected void Awake()
        {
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
