using System;

/// <summary>
/// Plain holder of a start/end range with a tag and an index; nothing checks that Start is not
/// greater than End.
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
		this.Start = point.Start;
		this.End = point.End;
		this.Tag = point.Tag;
		this.Index = point.Index;
	}
	private double start;

	private double end;

	private T tag;

	private int index;

	public double Start
	{
		get
		{
			return this.start;
		}
		set
		{
			this.start = value;
		}
	}

	public double End
	{
		get
		{
			return this.end;
		}
		set
		{
			this.end = value;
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
