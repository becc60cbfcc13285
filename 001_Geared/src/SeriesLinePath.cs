/*
 * Owns the WPF Path and the single PathFigure that a series draws into, and keeps the figure's
 * start point on the series' first value. The first UpdateSeries call builds the Path, gives it a
 * Nonzero-filled PathGeometry with one figure, adds it to the draw margin and sets the start
 * point. Later calls move the start point, animated unless animations are disabled. They also copy
 * brushes, stroke, dashes, visibility and Z index from the series onto the existing Path. Drawn
 * decides which of these two routes runs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using LiveCharts;
using LiveCharts.Wpf;
using LiveCharts.Definitions.Series;
using System.Linq;

internal class SeriesLinePath 
{
	public PathFigure Figure
	{
		get;
		set;
	}
	public System.Windows.Shapes.Path Path
	{
		get;
		set;
	}
	public bool Drawn
	{
		get;
		set;
	}
	/// <summary>
	/// The figure start follows the first point, or a default ChartPoint when the series has none.
	/// </summary>
	public void UpdateSeries(Brush fill, Brush stroke, LiveCharts.Wpf.Series series)
	{
		// On the first call Figure is still null, so this block is skipped and the creation branch
		// below sets the start point instead.
		if (this.Figure != null && series.Values != null)
		{
            // The point's values are mapped from chart units to draw-margin pixels on the series'
            // own axes (ScalesXAt, ScalesYAt) before they become figure coordinates.
            ChartPoint chartPoint = series.ActualValues.GetPoints(series).FirstOrDefault<ChartPoint>() ?? new ChartPoint();
            double x = LiveCharts.ChartFunctions.ToDrawMargin(chartPoint.X, AxisOrientation.X, series.Model.Chart, series.ScalesXAt);
            double y = LiveCharts.ChartFunctions.ToDrawMargin(chartPoint.Y, AxisOrientation.Y, series.Model.Chart, series.ScalesYAt);
            if (series.Model.Chart.View.DisableAnimations)
			{
				// The animation is cleared first so that the direct assignment shows; an earlier
				// PointAnimation would otherwise keep holding its value.
				this.Figure.BeginAnimation(PathFigure.StartPointProperty, null);
				this.Figure.StartPoint = new Point(x, y);
			}
			else
			{
				this.Figure.BeginAnimation(PathFigure.StartPointProperty, new PointAnimation(new Point(x, y), series.Model.Chart.View.AnimationsSpeed));
			}
		}
		if (this.Drawn)
		{
			// Re-adds the Path to the current draw margin, then refreshes every style property,
			// since any of them may have changed on the series.
			series.Model.Chart.View.EnsureElementBelongsToCurrentDrawMargin(this.Path);
			this.Path.Stroke = stroke;
			this.Path.StrokeThickness = series.StrokeThickness;
			this.Path.Fill = fill;
			this.Path.Visibility = series.Visibility;
			this.Path.StrokeDashArray = series.StrokeDashArray;
			Panel.SetZIndex(this.Path, Panel.GetZIndex(series));
			this.Drawn = true;
			return;
		}
		this.Path = new System.Windows.Shapes.Path
		{
			Stroke = stroke,
			StrokeThickness = series.StrokeThickness,
			Fill = fill,
			Visibility = series.Visibility,
			StrokeDashArray = series.StrokeDashArray
		};
		// The path takes the series' Z index so that its stacking follows the series.
		Panel.SetZIndex(this.Path, Panel.GetZIndex(series));
		PathGeometry pathGeometry = new PathGeometry
		{
			FillRule = System.Windows.Media.FillRule.Nonzero
		};
		this.Figure = new PathFigure();
		pathGeometry.Figures.Add(this.Figure);
		this.Path.Data = pathGeometry;
		series.Model.Chart.View.EnsureElementBelongsToCurrentDrawMargin(this.Path);
        ChartPoint chartPoint2 = series.ActualValues.GetPoints(series).FirstOrDefault<ChartPoint>() ?? new ChartPoint();
        double x2 = LiveCharts.ChartFunctions.ToDrawMargin(chartPoint2.X, AxisOrientation.X, series.Model.Chart, series.ScalesXAt);
        double y2 = LiveCharts.ChartFunctions.ToDrawMargin(chartPoint2.Y, AxisOrientation.Y, series.Model.Chart, series.ScalesYAt);
		this.Figure.StartPoint = new Point(x2, y2);
		this.Drawn = true;
	}
}
