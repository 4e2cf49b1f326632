/*
 * Three listener lists, for zero, one or two arguments, that are added to with +=, removed from
 * with -= and fired with Invoke. Each operator changes its own copy of the struct and returns it,
 * so a compound assignment writes the new list back into the caller's field. Copies taken earlier
 * keep the listeners they had then.
 */
using System;

namespace BelmeZa
{
    /// <summary>
    /// Listener list kept in a struct, so an uninitialised field takes += and -= and an Invoke with
    /// no listeners does nothing.
    /// </summary>
    public struct AllalorEvent
    {
        /// <summary>
        /// Null until the first listener is added, and null again once the last one is removed.
        /// </summary>
        Action m_Listeners;

        public static AllalorEvent operator +(AllalorEvent aEvent, Action aListener)
        {
            aEvent.m_Listeners += aListener;
            return aEvent;
        }

        public static AllalorEvent operator -(AllalorEvent aEvent, Action aListener)
        {
            aEvent.m_Listeners -= aListener;
            return aEvent;
        }

        public void Invoke()
        {
            // An empty list is a null delegate, so this check is what makes Invoke on an unused
            // event do nothing.
            if (m_Listeners != null)
            {
                // Listeners run in the order they were added, and an exception in one stops the
                // ones after it.
                m_Listeners();
            }
        }
    }

    public struct AllalorEvent<T>
    {
        Action<T> m_Listeners;

        public static AllalorEvent<T> operator +(AllalorEvent<T> aEvent, Action<T> aListener)
        {
            aEvent.m_Listeners += aListener;
            return aEvent;
        }

        public static AllalorEvent<T> operator -(AllalorEvent<T> aEvent, Action<T> aListener)
        {
            aEvent.m_Listeners -= aListener;
            return aEvent;
        }

        public void Invoke(T aArg)
        {
            if (m_Listeners != null)
            {
                m_Listeners(aArg);
            }
        }
    }

    public struct AllalorEvent<T1, T2>
    {
        Action<T1, T2> m_Listeners;

        public static AllalorEvent<T1, T2> operator +(AllalorEvent<T1, T2> aEvent, Action<T1, T2> aListener)
        {
            aEvent.m_Listeners += aListener;
            return aEvent;
        }

        public static AllalorEvent<T1, T2> operator -(AllalorEvent<T1, T2> aEvent, Action<T1, T2> aListener)
        {
            aEvent.m_Listeners -= aListener;
            return aEvent;
        }

        public void Invoke(T1 aArg1, T2 aArg2)
        {
            if (m_Listeners != null)
            {
                m_Listeners(aArg1, aArg2);
            }
        }
    }
}
