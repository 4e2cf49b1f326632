using System.Collections;
using UnityEngine;

namespace BelmeZa
{
    public static class MonoBehaviourExt
    {
        /// <summary>
        /// Runs aRoutine on aOwner and keeps, as Value, the last T it yielded; T values are kept
        /// rather than handed to the engine, other yields wait as usual.
        /// </summary>
        public static Coroutine<T> StartCoroutine<T>(this MonoBehaviour aOwner, IEnumerator aRoutine)
        {
            var result = new Coroutine<T>();
            result.coroutine = aOwner.StartCoroutine(result.Run(aRoutine));
            return result;
        }

        /// <summary>
        /// StartCoroutine where a yielded IEnumerator runs as a nested routine before the outer one
        /// goes on.
        /// </summary>
        public static UnityEngine.Coroutine StartCoroutineAdvanced(this MonoBehaviour aOwner, IEnumerator aRoutine)
        {
            return aOwner.StartCoroutine(Flatten(aRoutine));
        }

        static IEnumerator Flatten(IEnumerator aRoutine)
        {
            while (aRoutine.MoveNext())
            {
                var nested = aRoutine.Current as IEnumerator;
                if (nested == null)
                {
                    yield return aRoutine.Current;
                    continue;
                }
                var inner = Flatten(nested);
                while (inner.MoveNext())
                {
                    yield return inner.Current;
                }
            }
        }
    }

    /// <summary>
    /// A coroutine with a result: yield <see cref="coroutine"/> to wait for it, then read Value.
    /// </summary>
    public class Coroutine<T>
    {
        public UnityEngine.Coroutine coroutine { get; internal set; }

        public T Value { get; private set; }

        internal IEnumerator Run(IEnumerator aRoutine)
        {
            while (aRoutine.MoveNext())
            {
                if (aRoutine.Current is T)
                {
                    Value = (T)aRoutine.Current;
                }
                else
                {
                    yield return aRoutine.Current;
                }
            }
        }
    }
}
