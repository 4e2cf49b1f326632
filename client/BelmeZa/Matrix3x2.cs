using UnityEngine;

namespace BelmeZa
{
	//!< Matrix transform for vertex positions: 
	//!< newPos.x = a*pos.x + c*pos.y + tx;
	//!< newPos.y = b*pos.x + d*pos.y + ty;
	[System.Diagnostics.DebuggerDisplay ("a = {a}, b = {b}, c = {c}, d = {d}, tx = {tx}, ty = {ty}")]
	public struct Matrix3x2
	{
		public	float	a;
		public	float	c;
		public	float	tx;
		public	float	b;
		public	float	d;
		public	float	ty;

		public void	ToTransform (ref Transform2D t, bool scaleXF, bool scaleYF)
		{
			t.x = tx;
			t.y = ty;
			// Sqrt is never negative, so the sign of each scale comes from the flags.
			t.scaleX = Mathf.Sqrt (a * a + b * b) * (scaleXF ? 1 : -1);
			t.scaleY = Mathf.Sqrt (c * c + d * d) * (scaleYF ? 1 : -1);

			// Basically Skew consists of 4 begin/end points: two points (a,d) - from start till end, two points (b,c) - from end till start
			// We want to choose only two points: one from the begin to begin (sa) and another from the end till the end (sb)
			// To do this, begin/end points transposed to the coordinate system (y for (a,d)) and then the correct tangent will give the angle of the skew value
			float skewXAngle = (float)System.Math.Acos (d / t.scaleY); // begin to begin (sa)			
			float skewYAngle = (float)System.Math.Asin (-c / t.scaleY); // end to end (sb). Note that line has symmetry relation, so we can use y component, NOT x, just take it only with minus.
			float skewYAngleSymmetric = skewYAngle >= 0 ? Mathf.PI - skewYAngle : skewYAngle - Mathf.PI; // end to end, but with symmetric pair

			// safe export from unity, which may have floating point precision problem (e.g. 1.57075 vs 1,57075).
			if (System.Math.Round(skewXAngle, 4).Equals(System.Math.Round(skewYAngle, 4)) || System.Math.Round(skewXAngle, 4).Equals(System.Math.Round(skewYAngleSymmetric, 4)))
				t.skewX = skewXAngle;
			else
				t.skewX = -skewXAngle;
			
			// Same calculations for the Y skew
			
			float skewYAngle1 = (float)System.Math.Acos (a / t.scaleX); // begin to begin			
			float skewXAngle1 = (float)System.Math.Asin (b / t.scaleX); // end to end
			float skewXAngle1Symmetric = skewXAngle1 >= 0 ? Mathf.PI - skewXAngle1 : skewXAngle1 - Mathf.PI; // end to end, but with symmetric pair
			
			// safe export from unity, which may have floating point precision problem (e.g. 1.57075 vs 1,57075).
			if (System.Math.Round(skewYAngle1, 4).Equals(System.Math.Round(skewXAngle1, 4)) || System.Math.Round(skewYAngle1, 4).Equals(System.Math.Round(skewXAngle1Symmetric, 4)))
				t.skewY = skewYAngle1;
			else
				t.skewY = -skewYAngle1;
		}

		//!< Concat another matrix with this matrix, changing all variables: a = this*m;
		public void	Concat (ref Matrix3x2 m)
		{
			// cache variables
			float ta  = a,
			tb  = b,
			tc  = c,
			td  = d,
			ttx = tx,
			tty = ty;

			// update this matrix
			a   = ta *m.a + tb*m.c;
			b   = ta *m.b+ tb *m.d;
			c   = tc *m.a + td*m.c;
			d   = tc *m.b + td *m.d;
			tx  = ttx*m.a + tty*m.c + m.tx;
			ty  = ttx*m.b + tty*m.d + m.ty;
		}

		/// <summary>
		/// z is left unchanged.
		/// </summary>
		public	void	Transform (ref Vector3 v)
		{
			float x = v.x;
			float y = v.y;
			v.x = a*x + c*y + tx;
			v.y = b*x + d*y + ty;
		}

		//!< Inverts this Matrix3x2, changing a,b,c,d,tx,ty
		public	void	Invert ()
		{
			float u = a * d - c * b;

			// no way to invert? zero the matrix and negate the translation
			if (u.Equals (0.0f))
			{
				a = b = c = d = 0;
				tx = -tx;
				ty = -ty;
				return;
			}
			// For example, a=2, d=4, b=c=0, tx=6 gives a=0.5, d=0.25, tx=-3.
			u = 1.0f / u;

			// cache matrix elements
			float newA = d * u;
			float newB = -b * u;
			float newC = -c * u;
			float newD = a * u;

			d = newD;
			b = newB;
			c = newC;
			a = newA;

			// update tx and ty
			float tx_ = tx;
			tx = -newA * tx - newC * ty;
			ty = -newD * ty - newB * tx_;
		}

		public	void	Identity ()
		{
			a = d = 1;
			b = c = tx = ty = 0;
		}

		public	void	Translate (float dx, float dy)
		{
			tx += dx;
			ty += dy;
		}

		public	void	Rotate (float theta)
		{
			float cos = Mathf.Cos (theta);
			float sin = Mathf.Sin (theta);

			// Old values are cached because each pair reads the other's previous value.
			float a1 = a;
			a   = a*cos - b*sin;
			b   = a1*sin + b*cos;
			float c1 = c;
			c   = c*cos - d*sin;
			d   = c1*sin + d*cos;
			// The rotation is applied after the existing transform, so translation rotates too.
			float tx1 = tx;
			tx  = tx*cos - ty*sin;
			ty  = tx1*sin + ty*cos;
		}

		public	void	Scale (float sX, float sY)
		{
			// Output x is scaled by sX and output y by sY, including the translation.
			a 	*= sX;  b	*= sY;
			c 	*= sX;  d	*= sY;
			tx 	*= sX;  ty	*= sY;
		}
	}	
}
