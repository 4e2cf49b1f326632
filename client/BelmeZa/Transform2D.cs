using UnityEngine;

namespace BelmeZa
{
	//!< 2D transform of a bone or slot: position, skew (radians) and scale
	[System.Serializable, System.Diagnostics.DebuggerDisplay ("x = {x}, y = {y}, skewX = {skewX}, skewY = {skewY}, scaleX = {scaleX}, scaleY = {scaleY}")]
	public struct Transform2D
	{
		public	float	x;
		public	float	y;
		public	float	skewX;
		public	float	skewY;
		public	float	scaleX;
		public	float	scaleY;

		//!< Writes this transform into m; Matrix3x2.ToTransform is the inverse
		public void ToMatrix (ref Matrix3x2 m)
		{
			// skewY turns the x axis and skewX the y axis; equal skews give a plain rotation.
			m.a  =  scaleX * Mathf.Cos (skewY);
			m.b  =  scaleX * Mathf.Sin (skewY);
			m.c  = -scaleY * Mathf.Sin (skewX);
			m.d  =  scaleY * Mathf.Cos (skewX);
			m.tx = x;
			m.ty = y;
		}

		//!< Adds position and skew of t, multiplies the scale by t's scale
		public void Add (ref Transform2D t)
		{
			x      += t.x;
			y      += t.y;
			skewX  += t.skewX;
			skewY  += t.skewY;
			scaleX *= t.scaleX;
			scaleY *= t.scaleY;
		}
	}
}
