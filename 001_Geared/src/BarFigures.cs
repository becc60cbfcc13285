/*
 * Builds the three path figures of one bar: a rectangle body between the start and end values, and
 * two vertical wick lines through the body's horizontal center. One wick runs from TopBound down
 * to the body and the other from the body down to BottomBound. Callers set the six values, then
 * call DrawBar, which creates the figures once. It then either animates every point to its new
 * place or clears old animations and sets the points directly. GetFigures returns the same figure
 * objects each time, so a geometry holding them follows later DrawBar calls.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

internal class BarFigures
{
	public double GetStartValue()
	{
		return this.startValue;
	}
	public void SetStartValue(double value)
	{
		this.startValue = value;
	}
	public double GetTopBound()
	{
		return this.topBound;
	}
	public void SetTopBound(double value)
	{
		this.topBound = value;
	}
	public double GetEndValue()
	{
		return this.endValue;
	}
	public void SetEndValue(double value)
	{
		this.endValue = value;
	}
	public double GetBottomBound()
	{
		return this.bottomBound;
	}
	public void SetBottomBound(double value)
	{
		this.bottomBound = value;
	}
	public double GetBarWidth()
	{
		return this.barWidth;
	}
	public void SetBarWidth(double value)
	{
		this.barWidth = value;
	}
	public double GetOriginX()
	{
		return this.originX;
	}
	public void SetOriginX(double value)
	{
		this.originX = value;
	}
	public PathFigure[] GetFigures()
	{
		// Call DrawBar at least once before this, because the rectangle and wick figures are only
		// created there; until then rectangle is null.
		return new PathFigure[] { this.rectangle.GetOutline(), this.topFigure, this.bottomFigure };
	}
	public void DrawBar(bool animate, TimeSpan speed)
	{
		this.EnsureFigures();
		// Y grows downward, so the smaller of start and end is the top of the body. With start 40
		// and end 10, the origin Y is 10 and the height is 30.
		this.rectangle.SetOrigin(new Point(this.GetOriginX(), (this.GetStartValue() > this.GetEndValue()) ? this.GetEndValue() : this.GetStartValue()));
		this.rectangle.SetWidth(this.GetBarWidth());
		this.rectangle.SetHeight(Math.Abs(this.GetStartValue() - this.GetEndValue()));
		this.rectangle.DrawRectangle(animate, speed);
		// Each PointAnimation gives only a target value, so it runs from the point's current
		// value, and the early return leaves the base values untouched.
		if (animate)
		{
			// Both paths split the wick at the body.
			this.topFigure.BeginAnimation(PathFigure.StartPointProperty, new PointAnimation(new Point(this.GetOriginX() + this.GetBarWidth() / 2.0, this.GetTopBound()), speed));
			// The top wick ends at the body's top (the smaller value) and the bottom wick starts
			// at its bottom (the larger value); in the 40/10 example they meet the body at 10 and
			// 40.
			this.topSegment.BeginAnimation(LineSegment.PointProperty, new PointAnimation(new Point(this.GetOriginX() + this.GetBarWidth() / 2.0, (this.GetStartValue() < this.GetEndValue()) ? this.GetStartValue() : this.GetEndValue()), speed));
			this.bottomFigure.BeginAnimation(PathFigure.StartPointProperty, new PointAnimation(new Point(this.GetOriginX() + this.GetBarWidth() / 2.0, (this.GetStartValue() > this.GetEndValue()) ? this.GetStartValue() : this.GetEndValue()), speed));
			this.bottomSegment.BeginAnimation(LineSegment.PointProperty, new PointAnimation(new Point(this.GetOriginX() + this.GetBarWidth() / 2.0, this.GetBottomBound()), speed));
			return;
		}
		// Animations of an earlier animated call hold their end values over what is set below.
		this.topFigure.BeginAnimation(PathFigure.StartPointProperty, null);
		this.topSegment.BeginAnimation(LineSegment.PointProperty, null);
		this.bottomFigure.BeginAnimation(PathFigure.StartPointProperty, null);
		this.bottomSegment.BeginAnimation(LineSegment.PointProperty, null);
		this.topFigure.StartPoint = new Point(this.GetOriginX() + this.GetBarWidth() / 2.0, this.GetTopBound());
		this.topSegment.Point = new Point(this.GetOriginX() + this.GetBarWidth() / 2.0, (this.GetStartValue() < this.GetEndValue()) ? this.GetStartValue() : this.GetEndValue());
		this.bottomFigure.StartPoint = new Point(this.GetOriginX() + this.GetBarWidth() / 2.0, (this.GetStartValue() > this.GetEndValue()) ? this.GetStartValue() : this.GetEndValue());
		this.bottomSegment.Point = new Point(this.GetOriginX() + this.GetBarWidth() / 2.0, this.GetBottomBound());
	}
	private void EnsureFigures()
	{
		// topFigure doubles as the "already built" flag: all five objects are created together on
		// the first call, and each wick figure keeps its single segment for life.
		if (this.topFigure == null)
		{
			this.topSegment = new LineSegment();
			this.bottomSegment = new LineSegment();
			this.rectangle = new RectangleShape();
			this.topFigure = new PathFigure
			{
				Segments = new PathSegmentCollection(1)
				{
					this.topSegment
				}
			};
			this.bottomFigure = new PathFigure
			{
				Segments = new PathSegmentCollection(1)
				{
					this.bottomSegment
				}
			};
		}
	}
	/// <summary>
	/// Its start point is the top end of the top wick; topSegment is its only segment.
	/// </summary>
	private PathFigure topFigure;

	/// <summary>
	/// Its start point is the lower edge of the body; bottomSegment runs from there to BottomBound.
	/// </summary>
	private PathFigure bottomFigure;

	private RectangleShape rectangle;

	private LineSegment topSegment;

	private LineSegment bottomSegment;

	private double startValue;

	private double topBound;

	private double endValue;

	private double bottomBound;

	private double barWidth;

	private double originX;
}
