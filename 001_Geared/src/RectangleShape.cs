/*
 * Keeps one closed PathFigure for an axis-aligned rectangle and moves its corners to match Origin,
 * Width and Height. The figure starts at Origin, which is the top-left corner because Y grows
 * downward. It then runs through bottom-left, bottom-right and top-right, and IsClosed draws the
 * last edge back. DrawRectangle creates the figure on first use and either animates each corner or
 * clears earlier animations and sets it. GetOutline returns null until that first call.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

internal class RectangleShape
{
	public Point GetOrigin()
	{
		return this.origin;
	}
	public void SetOrigin(Point point)
	{
		this.origin = point;
	}
	public double GetWidth()
	{
		return this.width;
	}
	public void SetWidth(double value)
	{
		this.width = value;
	}
	public double GetHeight()
	{
		return this.height;
	}
	public void SetHeight(double value)
	{
		this.height = value;
	}
	public PathFigure GetOutline()
	{
		return this.outline;
	}
	public void DrawRectangle(bool animate, TimeSpan speed)
	{
		this.EnsureFigure();
		// The animations give only targets, so each corner moves from wherever it currently is,
		// and the return skips the direct assignments below.
		if (animate)
		{
			this.outline.BeginAnimation(PathFigure.StartPointProperty, new PointAnimation(this.GetOrigin(), speed));
			// With origin (5,10), width 8 and height 30, the corners go to (5,40), (13,40) and
			// (13,10).
			this.bottomLeftSegment.BeginAnimation(LineSegment.PointProperty, new PointAnimation(new Point(this.GetOrigin().X, this.GetOrigin().Y + this.GetHeight()), speed));
			this.bottomRightSegment.BeginAnimation(LineSegment.PointProperty, new PointAnimation(new Point(this.GetOrigin().X + this.GetWidth(), this.GetOrigin().Y + this.GetHeight()), speed));
			this.topRightSegment.BeginAnimation(LineSegment.PointProperty, new PointAnimation(new Point(this.GetOrigin().X + this.GetWidth(), this.GetOrigin().Y), speed));
			return;
		}
		// Animations of an earlier animated call hold their end values over what is set below.
		this.outline.BeginAnimation(PathFigure.StartPointProperty, null);
		this.bottomLeftSegment.BeginAnimation(LineSegment.PointProperty, null);
		this.bottomRightSegment.BeginAnimation(LineSegment.PointProperty, null);
		this.topRightSegment.BeginAnimation(LineSegment.PointProperty, null);
		this.outline.StartPoint = this.GetOrigin();
		this.bottomLeftSegment.Point = new Point(this.GetOrigin().X, this.GetOrigin().Y + this.GetHeight());
		this.bottomRightSegment.Point = new Point(this.GetOrigin().X + this.GetWidth(), this.GetOrigin().Y + this.GetHeight());
		this.topRightSegment.Point = new Point(this.GetOrigin().X + this.GetWidth(), this.GetOrigin().Y);
	}
	private void EnsureFigure()
	{
		if (this.outline == null)
		{
			this.bottomLeftSegment = new LineSegment();
			this.topRightSegment = new LineSegment();
			this.bottomRightSegment = new LineSegment();
			// The order in the collection sets the drawing order: origin, bottom-left,
			// bottom-right, top-right. The fourth edge comes from IsClosed, so three segments
			// suffice.
			this.outline = new PathFigure
			{
				Segments = new PathSegmentCollection(4)
				{
					this.bottomLeftSegment,
					this.bottomRightSegment,
					this.topRightSegment
				},
				IsClosed = true
			};
		}
	}
	private PathFigure outline;

	private LineSegment bottomLeftSegment;

	private LineSegment topRightSegment;

	private LineSegment bottomRightSegment;

	private Point origin;

	private double width;

	private double height;
}
