using UnityEngine;

namespace BelmeZa
{
	//!< MovieClip joint, instance of any MovieClip animation
	public struct Joint
	{
		public	ColorTransform	color;          //!< color transform
		public	Transform2D		transform;      //!< instance transform
		public  Vector2         pivot;          //!< pivots are parameters which also should be taken into the account while animations are played
		public	ushort			skeletonId;     //!< link to skeleton
		public	byte			boneId;         //!< bone in skeleton (skeleton.bones[] array index)

		//!< init joint with skeletonId and boneId, set transform scale to 1
		internal void Init (ushort skeletonId_, byte boneId_)
		{
			// A default struct has scale 0, which would collapse the bone. Position, skew and
			// pivot stay at zero.
			transform.scaleX = transform.scaleY = 1;
			skeletonId  = skeletonId_;
			boneId      = boneId_;
			// Starts with no colour change.
			color       = ColorTransform.originalColor;
		}
	}
}
