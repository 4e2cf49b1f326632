using UnityEngine;

namespace BelmeZa
{
	//!< 3D transform of a bone
	public class BoneTransform3D
	{
		/// <summary>
		/// m_Rotation defaults to all zeros, not Quaternion.identity, until assigned.
		/// </summary>
		public	Vector3		m_Position;
		public	Vector3		m_Scale;
		public	Quaternion	m_Rotation;
	}
}
