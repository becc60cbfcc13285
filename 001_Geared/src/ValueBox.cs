using System;

/// <summary>
/// Plain holder of a point's X and Y with the value it was evaluated from (Tag) and its index.
/// </summary>
internal class ValueBox<T> 
{
	public ValueBox() { }
	/// <summary>
	/// Copies field by field, so a reference-type Tag ends up shared with the source rather than
	/// duplicated.
	/// </summary>
	public ValueBox(ValueBox<T> point)
	{
		this.X = point.X;
		this.Y = point.Y;
		this.Tag = point.Tag;
		this.Index = point.Index;
	}
	private double x;

	private double y;

	private T tag;

	private int index;

	public double X
	{
		get
		{
			return this.x;
		}
		set
		{
			this.x = value;
		}
	}

	public double Y
	{
		get
		{
			return this.y;
		}
		set
		{
			this.y = value;
		}
	}

	public T Tag
	{
		get
		{
			return this.tag;
		}
		set
		{
			this.tag = value;
		}
	}

	public int Index
	{
		get
		{
			return this.index;
		}
		set
		{
			this.index = value;
		}
	}
}
