using UnityEngine;

namespace BelmeZa
{
	// Color transform is appropriate for MovieClip animation
	[System.Serializable, System.Diagnostics.DebuggerDisplay ("offset = {offset}, multiplier = {multiplier}")]
	public struct ColorTransform
	{
		public	Color	offset;     // adding color values     (offset + newPix = dstPix)
		public	Vector4 multiplier; // multiplying color values (multiplier * newPix = dstPix)

		//!< Identity color transform, which leaves the image unchanged
		public	static ColorTransform originalColor	=
			new ColorTransform () 
			{ offset = new Color (0, 0, 0, 0), multiplier = new Vector4 (1, 1, 1, 1) };

		//!< Sets this = a - b (all parameters)
		public void Minus (ref ColorTransform a, ref ColorTransform b)
		{
			// Unity Color arithmetic does not clamp, so offsets may go negative.
			offset = a.offset - b.offset;
			multiplier = a.multiplier - b.multiplier;
		}

		public bool IsEqual (ref ColorTransform rhs)
		{
			// Unity's == on Color and Vector4 is approximate, so tiny differences count as equal.
			return offset == rhs.offset &&
					multiplier == rhs.multiplier;
		}

		//!< Adds rhs.offset to offset and multiplies multiplier by rhs.multiplier component-wise
		public void Concat (ref ColorTransform rhs)
		{
			// Offsets add and multipliers multiply independently. For example, offset 0.1 with
			// multiplier 0.5, combined with offset 0.2 and multiplier 0.5, gives offset 0.3 and
			// multiplier 0.25.
			offset += rhs.offset;
			multiplier.x *= rhs.multiplier.x;
			multiplier.y *= rhs.multiplier.y;
			multiplier.z *= rhs.multiplier.z;
			multiplier.w *= rhs.multiplier.w;
		}
	}	
}
