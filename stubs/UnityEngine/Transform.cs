// Stand-in for the engine's Transform: local position, rotation and scale under an optional
// parent; world values are worked out through the parents.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// World position, rotation and scale are worked out recursively from the local values up the
    /// chain of parents; SetParent is the one place where parent and child lists are relinked.
    /// </summary>
    public class Transform : Component
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        Vector3 m_LocalPosition;
        Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;

        /// <summary>Set by every change of the transform; only the user clears it.</summary>
        public bool hasChanged { get; set; } = true;

        /// <summary>
        /// In this stub the parent can only be changed through SetParent; Unity's parent property
        /// also has a setter.
        /// </summary>
        public Transform parent
        {
            get { return m_Parent; }
        }

        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; hasChanged = true; }
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = value; hasChanged = true; }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; hasChanged = true; }
        }

        public Vector3 position
        {
            get { return (object)m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { localPosition = (object)m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return (object)m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { localRotation = (object)m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        /// <summary>The world scale, taken as the product of the scales up the parents.</summary>
        public Vector3 lossyScale
        {
            get { return (object)m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
        }

        /// <summary>
        /// This stub gives up a getter only, unlike Unity, where setting up rotates the transform.
        /// </summary>
        public Vector3 up { get { return rotation * new Vector3(0f, 1f, 0f); } }

        /// <summary>With worldPositionStays the world position, rotation and scale are kept.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            var p = position;
            var r = rotation;
            var s = lossyScale;
            if ((object)m_Parent != null)
                m_Parent.m_Children.Remove(this);
            m_Parent = parent;
            if ((object)parent != null)
                parent.m_Children.Add(this);
            if (worldPositionStays)
            {
                position = p;
                rotation = r;
                localScale = (object)parent == null ? s : Vector3.Divide(s, parent.lossyScale);
            }
            hasChanged = true;
        }

        /// <summary>Rotates by angle degrees about the world axis through point.</summary>
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        Vector3 TransformPoint(Vector3 aPoint)
        {
            var p = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, aPoint);
            return (object)m_Parent == null ? p : m_Parent.TransformPoint(p);
        }

        Vector3 InverseTransformPoint(Vector3 aPoint)
        {
            var p = (object)m_Parent == null ? aPoint : m_Parent.InverseTransformPoint(aPoint);
            return Vector3.Divide(Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition), m_LocalScale);
        }
    }
}
