/*
 * Stores the coordinates of one OHLC tick and draws them into three reusable figures, each made of
 * a single line segment. The setters only store values; nothing moves until UpdateFigures runs. On
 * its first call UpdateFigures creates the figures; each call then either animates every end point
 * to its target or sets it at once. Callers add the figures from GetFigures to their own
 * geometries, so the same instances are kept across updates.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

/// <summary>
/// Holds the three figures of one OHLC tick: a vertical high-low line, an open tick to the left of
/// centre at openY, and a close tick to the right at closeY. For example, left 10 and width 8 put the
/// vertical line at x 14, the open tick from 10 to 14 and the close tick from 14 to 18.
/// </summary>
internal class OhlcFigureSet
{
	/// <summary>
	/// Created by EnsureFigures; null until the first UpdateFigures.
	/// </summary>
	private PathFigure highLowFigure;

	private PathFigure openFigure;

	private PathFigure closeFigure;

	private LineSegment highLowSegment;

	private LineSegment openSegment;

	private LineSegment closeSegment;

	private double openY;

	private double highY;

	private double closeY;

	private double lowY;

	private double width;

	private double left;

	public double GetOpenY() => openY;

	public void SetOpenY(double value)
	{
		openY = value;
	}

	public double GetHighY()
	{
		return highY;
	}

	public void SetHighY(double value)
	{
		highY = value;
	}

	public double GetCloseY()
	{
		return closeY;
	}

	public void SetCloseY(double value)
	{
		closeY = value;
	}

	public double GetLowY()
	{
		return lowY;
	}

	public void SetLowY(double value)
	{
		lowY = value;
	}

	public double GetWidth()
	{
		return width;
	}

	public void SetWidth(double value)
	{
		width = value;
	}

	public double GetLeft()
	{
		return left;
	}

	public void SetLeft(double value)
	{
		left = value;
	}

	/// <summary>
	/// Returns a new array on each call, but always the same three figure objects. All three are
	/// null before the first UpdateFigures.
	/// </summary>
	public PathFigure[] GetFigures()
	{
		return new PathFigure[3] { highLowFigure, openFigure, closeFigure };
	}

	/// <summary>
	/// Must run once before GetFigures is handed to a geometry, or null figures are passed out.
	/// </summary>
	public void UpdateFigures(bool animate, TimeSpan speed)
	{
		EnsureFigures();
		if (animate)
		{
			// Each end point animates from its current value to the computed target over speed;
			// the base values are not written.
			highLowFigure.BeginAnimation(PathFigure.StartPointProperty, new PointAnimation(new Point(GetLeft() + GetWidth() / 2.0, GetHighY()), speed));
			highLowSegment.BeginAnimation(LineSegment.PointProperty, new PointAnimation(new Point(GetLeft() + GetWidth() / 2.0, GetLowY()), speed));
			openFigure.BeginAnimation(PathFigure.StartPointProperty, new PointAnimation(new Point(GetLeft(), GetOpenY()), speed));
			openSegment.BeginAnimation(LineSegment.PointProperty, new PointAnimation(new Point(GetLeft() + GetWidth() / 2.0, GetOpenY()), speed));
			closeFigure.BeginAnimation(PathFigure.StartPointProperty, new PointAnimation(new Point(GetLeft() + GetWidth() / 2.0, GetCloseY()), speed));
			closeSegment.BeginAnimation(LineSegment.PointProperty, new PointAnimation(new Point(GetLeft() + GetWidth(), GetCloseY()), speed));
			return;
		}
		// Animations of an earlier animated call hold their end values over what is set below.
		highLowFigure.BeginAnimation(PathFigure.StartPointProperty, null);
		highLowSegment.BeginAnimation(LineSegment.PointProperty, null);
		openFigure.BeginAnimation(PathFigure.StartPointProperty, null);
		openSegment.BeginAnimation(LineSegment.PointProperty, null);
		closeFigure.BeginAnimation(PathFigure.StartPointProperty, null);
		closeSegment.BeginAnimation(LineSegment.PointProperty, null);
		highLowFigure.StartPoint = new Point(GetLeft() + GetWidth() / 2.0, GetHighY());
		highLowSegment.Point = new Point(GetLeft() + GetWidth() / 2.0, GetLowY());
		openFigure.StartPoint = new Point(GetLeft(), GetOpenY());
		openSegment.Point = new Point(GetLeft() + GetWidth() / 2.0, GetOpenY());
		closeFigure.StartPoint = new Point(GetLeft() + GetWidth() / 2.0, GetCloseY());
		closeSegment.Point = new Point(GetLeft() + GetWidth(), GetCloseY());
	}

	/// <summary>
	/// One null check is enough because all six objects are created together. Later calls keep the
	/// existing instances, so figures already added to a geometry stay in it.
	/// </summary>
	private void EnsureFigures()
	{
		if (highLowFigure == null)
		{
			highLowSegment = new LineSegment();
			openSegment = new LineSegment();
			closeSegment = new LineSegment();
			highLowFigure = new PathFigure
			{
				Segments = new PathSegmentCollection(1) { highLowSegment }
			};
			openFigure = new PathFigure
			{
				Segments = new PathSegmentCollection(1) { openSegment }
			};
			closeFigure = new PathFigure
			{
				Segments = new PathSegmentCollection(1) { closeSegment }
			};
		}
	}
}
