/*
 * Wraps Transform.SetParent: true keeps the world position, false keeps the local one.
 */
using UnityEngine;

namespace BelmeZa.Extension.Unity
{
    public static class TransformExt
    {
        public static void ChangeParentExt(this Transform aTransform, Transform aParent, bool aWorldPositionStays)
        {
            aTransform.SetParent(aParent, aWorldPositionStays);
        }
    }
}
