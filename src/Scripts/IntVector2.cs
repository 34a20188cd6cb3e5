/*
 * Integer 2D coordinate with value semantics: arithmetic returns new instances, and Equals,
 * GetHashCode and == compare x and y rather than references.
 */
using System;
using UnityEngine;

[Serializable]
public class IntVector2
{
	public int x, y;

	public IntVector2 (int X, int Y)
	{
		this.x = X;
		this.y = Y;
	}

	public IntVector2(IntVector2 orig)
	{
		this.x = orig.x;
		this.y = orig.y;
	}

	/// <summary>
	/// Rounds each component to the nearest integer, e.g. (1.4, 2.6) becomes (1, 3).
	/// </summary>
	public IntVector2 (Vector2 orig)
	{
		this.x = Mathf.RoundToInt (orig.x);
		this.y = Mathf.RoundToInt (orig.y);
	}

	public static IntVector2 zero()
	{
		return new IntVector2 (0, 0);
	}

	public string printableProperties()
	{
		return "(" + x + ", " + y + ")";
	}

	/// <summary>
	/// Unlike the arithmetic methods, this changes the instance in place.
	/// </summary>
	public void abs()
	{
		x = Mathf.Abs(x);
		y = Mathf.Abs(y);
	}

	public IntVector2 plus(IntVector2 intVector)
	{
		return new IntVector2(x + intVector.x, y + intVector.y);
	}

	public IntVector2 minus(IntVector2 intVector)
	{
		return new IntVector2(x - intVector.x, y - intVector.y);
	}

	public IntVector2 multiply(IntVector2 intVector)
	{
		return new IntVector2(x * intVector.x, y * intVector.y);
	}

	/// <summary>
	/// Integer division truncates toward zero, e.g. (7, -7) / (2, 2) gives (3, -3); a zero
	/// component throws DivideByZeroException.
	/// </summary>
	public IntVector2 divide(IntVector2 intVector)
	{
		return new IntVector2(x / intVector.x, y / intVector.y);
	}

	public override bool Equals (object obj)
	{
		return this.Equals (obj as IntVector2);
	}

	public bool Equals(IntVector2 v)
	{
		// If parameter is null return false:
		if ((object)v == null)
		{
			return false;
		}
		if ((object)this == (object)v)
		{
			return true;
		}

		// If run-time types are not exactly the same, return false.
		if (this.GetType () != v.GetType ())
		{
			return false;
		}

		// Return true if the fields match:
		return (x == v.x) && (y == v.y);
	}

	public override int GetHashCode()
	{
		// Scales x by 65536 and adds y, e.g. (1, 2) hashes to 65538.
		return (x*65536) + y;
	}

	public static bool operator == (IntVector2 lhs, IntVector2 rhs)
	{
		// Two nulls are equal and a null left side differs from any instance; otherwise Equals
		// handles a null right side.
		if ((object)lhs == null) {
			if ((object)rhs == null) {
				return true;
			}
			return false;
		} 

		return lhs.Equals (rhs);
	}

	public static bool operator != (IntVector2 lhs, IntVector2 rhs)
	{
		return !(lhs == rhs);
	}
}
