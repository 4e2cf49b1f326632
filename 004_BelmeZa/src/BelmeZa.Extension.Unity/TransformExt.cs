using UnityEngine;

namespace BelmeZa.Extension.Unity
{
    public static class TransformExt
    {
        /// <summary>
        /// Moves aTransform under aParent (null for the scene root). With aWorldPositionStays the world
        /// pose is kept, otherwise the local values are.
        /// </summary>
        public static void ChangeParentExt(this Transform aTransform, Transform aParent, bool aWorldPositionStays)
        {
            aTransform.SetParent(aParent, aWorldPositionStays);
        }
    }
}
