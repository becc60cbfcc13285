/*
 * Places one scatter point's shape inside a PathGeometry that belongs to its series, and positions
 * the point's data label. On the first DrawOrMove the geometry is taken from the series'
 * ShapesStroke path and the shape is drawn there at once. Later calls redraw it at the new chart
 * location, directly when animations are off and animated otherwise. The GeometryShape must be set
 * before the first DrawOrMove, and RemoveFromView erases the shape from the same shared geometry.
 * Labels are centered on the point, then pushed back inside the draw margin.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using LiveCharts;
using LiveCharts.Charts;
using LiveCharts.Definitions.Points;
using LiveCharts.Dtos;
using LiveCharts.Geared;
using LiveCharts.Geared.Geometries;
using LiveCharts.Wpf.Points;

internal class ScatterPointView : PointView, IChartPointView, IScatterPointView
{
	public double Diameter
	{
		get;
		set;
	}
	public GeometryShape GetGeometryShape()
	{
		return this.geometryShape;
	}
	public void SetGeometryShape(GeometryShape shape)
	{
		this.geometryShape = shape;
	}
	public override void DrawOrMove(ChartPoint previousDrawn, ChartPoint current, int index, ChartCore chart)
	{
		// The hit area is a Diameter-wide square centered on the point: Diameter 10 at (50,20)
		// gives a box from (45,15) to (55,25).
		base.ValidArea = new CoreRectangle(current.ChartLocation.X - this.Diameter / 2.0, current.ChartLocation.Y - this.Diameter / 2.0, this.Diameter, this.Diameter);
		if (base.IsNew)
		{
			// The casts expect a GScatterSeries whose stroke path data is a PathGeometry; each
			// point of that series draws into this one geometry.
			this.geometry = (PathGeometry)((GScatterSeries)current.SeriesView).ShapesStroke.Path.Data;
			this.GetGeometryShape().Diameter = this.Diameter;
			// A new point is drawn straight at its location without animation.
			this.GetGeometryShape().Draw(this.geometry, new Point(current.ChartLocation.X, current.ChartLocation.Y), false, default(TimeSpan));
			if (base.DataLabel != null)
			{
				Canvas.SetTop(base.DataLabel, current.ChartLocation.Y);
				Canvas.SetLeft(base.DataLabel, current.ChartLocation.X);
			}
		}
		// Diameter is copied on every call so that size changes made after creation reach the
		// shape.
		this.GetGeometryShape().Diameter = this.Diameter;
		if (chart.View.DisableAnimations)
		{
			this.GetGeometryShape().Draw(this.geometry, new Point(current.ChartLocation.X, current.ChartLocation.Y), false, default(TimeSpan));
			if (base.DataLabel != null)
			{
				// UpdateLayout refreshes ActualWidth and ActualHeight, which the centering and
				// clamping below read.
				base.DataLabel.UpdateLayout();
				double left = this.ClampLabelLeft(current.ChartLocation.X - base.DataLabel.ActualWidth * 0.5, chart);
				double top = this.ClampLabelTop(current.ChartLocation.Y - base.DataLabel.ActualHeight * 0.5, chart);
				// Clearing the label animations first matters, because an earlier animated call
				// would otherwise keep Canvas.Left and Canvas.Top at its end values.
				base.DataLabel.BeginAnimation(Canvas.LeftProperty, null);
				base.DataLabel.BeginAnimation(Canvas.TopProperty, null);
				Canvas.SetTop(base.DataLabel, top);
				Canvas.SetLeft(base.DataLabel, left);
			}
			return;
		}
		TimeSpan animationsSpeed = chart.View.AnimationsSpeed;
		if (base.DataLabel != null)
		{
			base.DataLabel.UpdateLayout();
			double animatedLeft = this.ClampLabelLeft(current.ChartLocation.X - base.DataLabel.ActualWidth * 0.5, chart);
			double animatedTop = this.ClampLabelTop(current.ChartLocation.Y - base.DataLabel.ActualHeight * 0.5, chart);
			base.DataLabel.BeginAnimation(Canvas.LeftProperty, new DoubleAnimation(animatedLeft, animationsSpeed));
			base.DataLabel.BeginAnimation(Canvas.TopProperty, new DoubleAnimation(animatedTop, animationsSpeed));
		}
		this.GetGeometryShape().Draw(this.geometry, new Point(current.ChartLocation.X, current.ChartLocation.Y), true, animationsSpeed);
	}
	public override void RemoveFromView(ChartCore chart)
	{
		chart.View.RemoveFromDrawMargin(base.DataLabel);
		this.GetGeometryShape().Erase(this.geometry);
	}
	protected double ClampLabelLeft(double left, ChartCore chart)
	{
		// A label whose right edge passes the draw margin is shifted back to end on the edge, then
		// left is floored at 0. Left 95 with width 20 in a margin 100 wide becomes 80; a label
		// wider than the margin ends at 0.
		if (left + base.DataLabel.ActualWidth > chart.DrawMargin.Width)
		{
			left -= left + base.DataLabel.ActualWidth - chart.DrawMargin.Width;
		}
		if (left < 0.0)
		{
			left = 0.0;
		}
		return left;
	}
	protected double ClampLabelTop(double top, ChartCore chart)
	{
		// The same rule applies vertically: overflow past the bottom is pulled up, then top is
		// floored at 0, so the top edge wins when the label is taller than the margin.
		if (top + base.DataLabel.ActualHeight > chart.DrawMargin.Height)
		{
			top -= top + base.DataLabel.ActualHeight - chart.DrawMargin.Height;
		}
		if (top < 0.0)
		{
			top = 0.0;
		}
		return top;
	}
	public override void OnHover(ChartPoint point){}
	public override void OnHoverLeave(ChartPoint point){}
	private PathGeometry geometry;

	private GeometryShape geometryShape;
}
