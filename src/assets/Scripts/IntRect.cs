/*
 * Integer rectangle that stores x, y, width and height both as plain fields and as position and
 * size vectors.
 */
using UnityEngine;

public class IntRect
{
	public int x, y, width, height;

	public IntVector2 position;
	public IntVector2 size;

	public IntRect(int X, int Y, int Width, int Height)
	{
		this.x = X;
		this.y = Y;
		this.width = Width;
		this.height = Height;

		// position and size are separate objects filled at construction; later changes to x, y,
		// width or height do not update them.
		this.position = new IntVector2(x, y);
		this.size = new IntVector2(Width, Height);
	}

	public IntRect(IntVector2 Position, IntVector2 Size)
	{
		this.x = Position.x;
		this.y = Position.y;
		this.width = Size.x;
		this.height = Size.y;

		this.position = new IntVector2(x, y);
		this.size = new IntVector2(width, height);
	}

	/// <summary>
	/// Copies values only, so the new rectangle shares no vectors with orig.
	/// </summary>
	public IntRect(IntRect orig)
	{
		this.x = orig.x;
		this.y = orig.y;
		this.width = orig.width;
		this.height = orig.height;

		this.position = new IntVector2(x, y);
		this.size = new IntVector2(width, height);
	}

	public IntRect(Rect orig)
	{
		// Each Rect field is rounded to the nearest integer on its own.
		this.x = Mathf.RoundToInt(orig.x);
		this.y = Mathf.RoundToInt(orig.y);
		this.width = Mathf.RoundToInt(orig.width);
		this.height = Mathf.RoundToInt(orig.height);

		this.position = new IntVector2(x, y);
		this.size = new IntVector2(width, height);
	}

	public static IntRect zero()
	{
		return new IntRect(0, 0, 0, 0);
	}

	public string printableProperties()
	{
		return "(" + x + ", " + y + ", " + width + ", " + height + ")";
	}
}
