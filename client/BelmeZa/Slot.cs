using UnityEngine;

namespace BelmeZa
{
	//!< MovieClip slot: what Bone.Update hands to the renderer for one bone's display
	public struct Slot
	{
		public	ColorTransform	color;                  //!< color transform of the joint
		public	Matrix3x2		globalTransformMatrix;  //!< slot transform followed by the bone's global transform
	}
}
