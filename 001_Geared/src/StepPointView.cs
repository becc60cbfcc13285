/*
 * Draws one point of a step line as two LineSegments inside a PathFigure shared with the other
 * points, plus an optional marker and data label. DrawOrMove first places the point's pair of
 * segments at positions index*2 and index*2+1 of the figure. It then moves the base segment to (X,
 * Y − DeltaY) and the value segment to (X, Y). New points start on the bottom edge of the draw
 * margin, so with animations on they rise to their place. Hover thickens the series stroke and
 * fills the marker, and RemoveFromView takes the label, marker and both segments away. The figure
 * and both segments must be set before DrawOrMove.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using LiveCharts;
using LiveCharts.Charts;
using LiveCharts.Definitions.Points;
using LiveCharts.Dtos;
using LiveCharts.Geared;
using LiveCharts.Wpf.Points;

internal class StepPointView : PointView, IChartPointView, IStepPointView
{
	public double DeltaX
	{
		get;
		set;
	}
	public double DeltaY
	{
		get;
		set;
	}
	public LineSegment GetValueSegment()
	{
		return this.valueSegment;
	}
	public void SetValueSegment(LineSegment segment)
	{
		this.valueSegment = segment;
	}
	public LineSegment GetBaseSegment()
	{
		return this.baseSegment;
	}
	public void SetBaseSegment(LineSegment segment)
	{
		this.baseSegment = segment;
	}
	public Path GetMarkerPath()
	{
		return this.markerPath;
	}
	public void SetMarkerPath(Path path)
	{
		this.markerPath = path;
	}
	public PathFigure GetFigure()
	{
		return this.figure;
	}
	public void SetFigure(PathFigure pathFigure)
	{
		this.figure = pathFigure;
	}
	public override void DrawOrMove(ChartPoint previousDrawn, ChartPoint current, int index, ChartCore chart)
	{
		// The hit area is a fixed 15-pixel square centered on the point.
		base.ValidArea = new CoreRectangle(current.ChartLocation.X - 7.5, current.ChartLocation.Y - 7.5, 15.0, 15.0);
		// Removing both segments before reinserting them keeps a redrawn point from appearing
		// twice and lets its index change.
		this.GetFigure().Segments.Remove(this.GetValueSegment());
		this.GetFigure().Segments.Remove(this.GetBaseSegment());
		// The pair is inserted only when earlier points already fill the positions before it. For
		// example, index 3 needs at least 6 segments left and goes to positions 6 and 7; otherwise
		// this call leaves the pair out of the figure.
		if (this.GetFigure().Segments.Count >= index * 2)
		{
			this.GetFigure().Segments.Insert(index * 2, this.GetBaseSegment());
			this.GetFigure().Segments.Insert(index * 2 + 1, this.GetValueSegment());
		}
		base.ValidArea = new CoreRectangle(current.ChartLocation.X - 7.5, current.ChartLocation.Y - 7.5, 15.0, 15.0);
		if (base.IsNew)
		{
			// DrawMargin.Height is the bottom edge in Y-down coordinates, so a new point's
			// segments, marker and label start on the bottom line.
			this.GetBaseSegment().Point = new Point(current.ChartLocation.X, chart.DrawMargin.Height);
			this.GetValueSegment().Point = new Point(current.ChartLocation.X, chart.DrawMargin.Height);
			if (this.GetMarkerPath() != null)
			{
				Canvas.SetLeft(this.GetMarkerPath(), current.ChartLocation.X - this.GetMarkerPath().Width / 2.0);
				Canvas.SetTop(this.GetMarkerPath(), chart.DrawMargin.Height);
			}
			if (base.DataLabel != null)
			{
				Canvas.SetTop(base.DataLabel, chart.DrawMargin.Height);
				Canvas.SetLeft(base.DataLabel, current.ChartLocation.X);
			}
		}
		if (chart.View.DisableAnimations)
		{
			// Animations of an earlier animated call hold their end values over what is set below.
			this.GetBaseSegment().BeginAnimation(LineSegment.PointProperty, null);
			this.GetValueSegment().BeginAnimation(LineSegment.PointProperty, null);
			// With Y 50 and DeltaY 20, the base point is (X, 30) and the value point is (X, 50),
			// so the value segment is a vertical run of DeltaY that ends at the point.
			this.GetBaseSegment().Point = new Point(current.ChartLocation.X, current.ChartLocation.Y - this.DeltaY);
			this.GetValueSegment().Point = new Point(current.ChartLocation.X, current.ChartLocation.Y);
			if (this.GetMarkerPath() != null)
			{
				this.GetMarkerPath().BeginAnimation(Canvas.LeftProperty, null);
				this.GetMarkerPath().BeginAnimation(Canvas.TopProperty, null);
				// The marker is centered on the point using its Width and Height rather than its
				// ActualWidth and ActualHeight.
				Canvas.SetLeft(this.GetMarkerPath(), current.ChartLocation.X - this.GetMarkerPath().Width / 2.0);
				Canvas.SetTop(this.GetMarkerPath(), current.ChartLocation.Y - this.GetMarkerPath().Height / 2.0);
			}
			if (base.DataLabel != null)
			{
				// UpdateLayout refreshes the label's actual size, which the clamping below reads.
				base.DataLabel.UpdateLayout();
				double left = this.ClampLabelX(current.ChartLocation.X - base.DataLabel.ActualWidth * 0.5, chart);
				double top = this.ClampLabelY(current.ChartLocation.Y - base.DataLabel.ActualHeight * 0.5, chart);
				Canvas.SetLeft(base.DataLabel, left);
				Canvas.SetTop(base.DataLabel, top);
			}
			return;
		}
		// In the animated branch only the segments and marker animate; the label is moved at once
		// to its clamped place.
		TimeSpan animationsSpeed = chart.View.AnimationsSpeed;
		this.GetBaseSegment().BeginAnimation(LineSegment.PointProperty, new PointAnimation(new Point(current.ChartLocation.X, current.ChartLocation.Y - this.DeltaY), animationsSpeed));
		this.GetValueSegment().BeginAnimation(LineSegment.PointProperty, new PointAnimation(new Point(current.ChartLocation.X, current.ChartLocation.Y), animationsSpeed));
		if (this.GetMarkerPath() != null)
		{
			this.GetMarkerPath().BeginAnimation(Canvas.LeftProperty, new DoubleAnimation(current.ChartLocation.X - this.GetMarkerPath().Width / 2.0, animationsSpeed));
			this.GetMarkerPath().BeginAnimation(Canvas.TopProperty, new DoubleAnimation(current.ChartLocation.Y - this.GetMarkerPath().Height / 2.0, animationsSpeed));
		}
		if (base.DataLabel != null)
		{
			base.DataLabel.UpdateLayout();
			double animatedLeft = this.ClampLabelX(current.ChartLocation.X - base.DataLabel.ActualWidth * 0.5, chart);
			double animatedTop = this.ClampLabelY(current.ChartLocation.Y - base.DataLabel.ActualHeight * 0.5, chart);
			Canvas.SetLeft(base.DataLabel, animatedLeft);
			Canvas.SetTop(base.DataLabel, animatedTop);
		}
	}
	public override void RemoveFromView(ChartCore chart)
	{
		// Removes the label and marker from the draw margin and both of this point's segments from
		// the shared figure.
		chart.View.RemoveFromDrawMargin(this.GetMarkerPath());
		chart.View.RemoveFromDrawMargin(base.DataLabel);
		this.GetFigure().Segments.Remove(this.GetValueSegment());
		this.GetFigure().Segments.Remove(this.GetBaseSegment());
	}
	public override void OnHover(ChartPoint point)
	{
		// Expects a GStepLineSeries: it fills the marker with the marker's own stroke brush and
		// thickens the series stroke by 1, which OnHoverLeave undoes.
		GStepLineSeries gstepLineSeries = (GStepLineSeries)point.SeriesView;
		if (this.GetMarkerPath() != null)
		{
			this.GetMarkerPath().Fill = this.GetMarkerPath().Stroke;
		}
		gstepLineSeries.ShapesStroke.Path.StrokeThickness = gstepLineSeries.StrokeThickness + 1.0;
	}
	public override void OnHoverLeave(ChartPoint point)
	{
		GStepLineSeries gstepLineSeries = (GStepLineSeries)point.SeriesView;
		if (this.GetMarkerPath() != null)
		{
			// When restoring, the point's own Fill takes precedence over the series'
			// PointForeground.
			this.GetMarkerPath().Fill = ((point.Fill == null) ? gstepLineSeries.PointForeground : (Brush)point.Fill);
		}
		gstepLineSeries.ShapesStroke.Path.StrokeThickness = gstepLineSeries.StrokeThickness;
	}
	protected double ClampLabelX(double left, ChartCore chart)
	{
		// When the label's center lies left of the margin (beyond a 0.1 tolerance), the label is
		// moved fully off to the left at −ActualWidth, and the floor at 0 is skipped.
		if (left + base.DataLabel.ActualWidth * 0.5 < -0.1)
		{
			return 0.0 - base.DataLabel.ActualWidth;
		}
		// Right overflow is pulled back to leave 2 px: left 90, width 20 and margin width 100 give
		// 90 − (110 − 100 + 2) = 78, so the right edge sits at 98.
		if (left + base.DataLabel.ActualWidth > chart.DrawMargin.Width)
		{
			left -= left + base.DataLabel.ActualWidth - chart.DrawMargin.Width + 2.0;
		}
		if (left < 0.0)
		{
			left = 0.0;
		}
		return left;
	}
	protected double ClampLabelY(double top, ChartCore chart)
	{
		// Lifts the label from the point's center to sit above the marker. With Y 100, label
		// height 20 and marker height 10, the input is 90; subtracting 5 + 10 + 2 gives 73, so the
		// label ends at 93, 2 px above the marker top at 95.
		top -= ((this.GetMarkerPath() == null) ? 0.0 : (this.GetMarkerPath().ActualHeight * 0.5)) + base.DataLabel.ActualHeight * 0.5 + 2.0;
		if (top + base.DataLabel.ActualHeight > chart.DrawMargin.Height)
		{
			// Bottom overflow is pulled up with the same 2 px gap, and top is then floored at 0.
			top -= top + base.DataLabel.ActualHeight - chart.DrawMargin.Height + 2.0;
		}
		if (top < 0.0)
		{
			top = 0.0;
		}
		return top;
	}
	private LineSegment valueSegment;

	private LineSegment baseSegment;

	private Path markerPath;

	/// <summary>
	/// The figure is shared by all points of the series; positions index*2 and index*2+1 hold this
	/// point's base and value segments.
	/// </summary>
	private PathFigure figure;
}
