using UnityEngine;

namespace BelmeZa
{
    /// <summary>
    /// Base of the BelmeZa components. Subclasses that need their own OnDestroy hide this one and
    /// call it first.
    /// </summary>
    public class UnityBehaviour : MonoBehaviour
    {
        protected void OnDestroy()
        {
            StopAllCoroutines();
        }
    }
}
