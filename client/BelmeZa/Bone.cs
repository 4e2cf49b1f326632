using UnityEngine;
using System;

namespace BelmeZa
{
	//!< MovieClip bone, which is generated from BoneData
	public struct Bone
	{
		/// <summary>
		/// Bone is a mutable struct. Updates must go through ref or the array element, because
		/// copies do not write back.
		/// </summary>
		public	Transform2D originTransformSlot;	//!< slot transform (local)
		public	Transform2D globalTransformSlot;//!< slot transform (global)
		public	Transform2D originTransformBone;//!< bone transform (local)
		public	Transform2D globalTransformBone;//!< bone transform (global)
		public  Matrix3x2   globalTransformMatrix;
		public	byte	parentId;			//!< parent bone
		//!< Create MovieClip internal Bone from MovieClipData class
		public void Init (ref BoneData bone, ref BoneFlag flags)
		{
			parentId 			= bone.parentId;
			originTransformBone = bone.transform;
			globalTransformBone = bone.transform;

			// additional flags
			if (bone.inheritRotation)
				flags |= BoneFlag.animFlagInheritRotation;
			if (bone.inheritScale)
				flags |= BoneFlag.animFlagInheritScale;
		}
		//!< update bone (transforms) with all joints
		internal void Update (Bone[] bones, ref Joint joint, ref Slot slot, BoneFlag flags)
		{
			// update global transform
			UpdateGlobal (bones, ref joint, ref slot, flags);
			// update color transform
			slot.color = joint.color;
		}
		//!< 更新插槽/骨骼的动作及方位
		void UpdateGlobal (Bone[] bones, ref Joint joint, ref Slot slot, BoneFlag flags)
		{
			// Each update starts from the origin values plus the joint, so results do not
			// accumulate across frames.
			CalculateRelativeParentTransform (ref joint);
			// update relative to parent only if parentId not NULL
			if (parentId != MovieClip.invalidDataId)
			{
				// support for inheritance black list/white list
				bool inheritRotation = (flags & BoneFlag.animFlagInheritRotation) != 0;
				bool inheritScale = (flags & BoneFlag.animFlagInheritScale) != 0;
				
				// use new calculation for parent bone transformation
				Transform2D parentTransform;
				Matrix3x2 parentMatrix;
				// Reads the parent's global values as they stand, so the parent should be updated
				// earlier in the same pass.
				CalculateParentTransform (inheritRotation, inheritScale, ref bones[parentId], out parentTransform, out parentMatrix);
				
				// cache x y scale (nonuniform)
				float x = globalTransformBone.x;
				float y = globalTransformBone.y;
				
				// apply parent matrix
				globalTransformBone.x = parentMatrix.a * x + parentMatrix.c * y + parentMatrix.tx;
				globalTransformBone.y = parentMatrix.d * y + parentMatrix.b * x + parentMatrix.ty;
				
				// apply skew
				if (inheritRotation)
				{
					globalTransformBone.skewX += parentTransform.skewX;
					globalTransformBone.skewY += parentTransform.skewY;
				}
				
				// apply scale
				if (inheritScale)
				{
					globalTransformBone.scaleX *= parentTransform.scaleX;
					globalTransformBone.scaleY *= parentTransform.scaleY;
				}
			}

			globalTransformBone.ToMatrix (ref globalTransformMatrix);
			globalTransformSlot.ToMatrix (ref slot.globalTransformMatrix);
			// The slot matrix applies the slot's own transform first, then the bone's global one.
			slot.globalTransformMatrix.Concat (ref globalTransformMatrix);
		}

		static void CalculateParentTransform (bool inheritRotation, bool inheritScale, ref Bone parent, out Transform2D t, out Matrix3x2 m)
		{
			// if parent <bone> doesn't have inheritance to the parent, but has transform (skew, scale), then
			// it must be applied to the current <bone> anyway.
			
			// If no inheritance, and the parent transform was changed, then recalculate the parent transformation matrix for the current <bone>
			bool rotationChanges = !inheritRotation && (!parent.globalTransformBone.skewX.Equals (0) || !parent.globalTransformBone.skewY.Equals (0));
			bool scaleChanges = !inheritScale && (!parent.globalTransformBone.scaleX.Equals (1) || !parent.globalTransformBone.scaleY.Equals (1));
			
			// get parents transform "as is" by default
			t = parent.globalTransformBone;
			
			// apply new transformation to the parent is needed
			if (rotationChanges || scaleChanges)
			{
				// new bone transform
				if (!inheritRotation) {
					t.skewX = t.skewY = 0.0f;
				}
				
				if (!inheritScale) {
					t.scaleX = t.scaleY = 1.0f;
				}
				
				// calculate new husked transformation matrix
				m = new Matrix3x2 ();
				t.ToMatrix (ref m);
			}
			else
			{
				// Reuses the parent's cached global matrix when nothing needs stripping.
				m = parent.globalTransformMatrix;
			}
		}
		
		/// Calculate global transform = joint.transform + this.transform
		void CalculateRelativeParentTransform (ref Joint joint)
		{
			globalTransformBone = originTransformBone;
			globalTransformSlot = originTransformSlot;

			globalTransformBone.Add (ref joint.transform);
			globalTransformSlot.x += joint.pivot.x;
			globalTransformSlot.y += joint.pivot.y;
		}
		#region HELPER
		// Keep radian value from -pi to pi 
		internal static float NormalizeRadian(float value)
		{
			// Wraps only once, so only inputs within (-3π, 3π) land in [-π, π]. For example, 4
			// becomes 4 - 2π ≈ -2.28.
			if (value > Mathf.PI)
				return value - Mathf.PI * 2f;

			if (value < -Mathf.PI)
				return value + Mathf.PI * 2f;

			return value;
		}
		#endregion
	}
}
