// Stand-in for the engine's coroutine handles and yield instructions: what a coroutine yields
// decides when the engine's frame step resumes it.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A running coroutine. Yielded, the caller resumes when it ends; yielding null or any other
    /// object waits one frame.
    /// </summary>
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();
        internal bool m_Done;
        internal object m_Wait;
        internal int m_Frame;
        internal double m_Until;

        internal Coroutine(MonoBehaviour aOwner, IEnumerator aRoutine)
        {
            m_Owner = aOwner;
            m_Routine = aRoutine;
        }

        internal bool IsReady
        {
            get
            {
                if (m_Done || m_Wait is Coroutine || Time.frameCount <= m_Frame)
                    return false;
                return !(m_Wait is WaitForSeconds) || Engine.s_Time >= m_Until;
            }
        }
    }

    /// <summary>Resumes the coroutine at the first frame at least that many seconds later.</summary>
    public sealed class WaitForSeconds
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    /// <summary>Finishes at the start of the next frame step; yielded, it resumes the coroutine then.</summary>
    public class AsyncOperation
    {
        internal Action m_OnDone;
    }
}
