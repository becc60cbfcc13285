using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using LiveCharts;
using LiveCharts.Wpf;
using LiveCharts.Definitions.Series;
using System.Linq;

/// <summary>
/// One path and figure per series, shared by the step points that insert segments into Figure.
/// </summary>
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
	/// brush_0 is used as the fill and brush_1 as the stroke. The figure start follows the first
	/// point, or a default ChartPoint when the series has none.
	/// </summary>
	public void UpdateSeries(Brush brush_0, Brush brush_1, LiveCharts.Wpf.Series series_0)
	{
		if (this.Figure != null && series_0.Values != null)
		{
            // Runs before the Drawn check, so on the first call Figure is still null and this
            // block is skipped; the start point is set directly at the end instead.
            ChartPoint chartPoint = series_0.ActualValues.GetPoints(series_0).FirstOrDefault<ChartPoint>() ?? new ChartPoint();
            double x = LiveCharts.ChartFunctions.ToDrawMargin(chartPoint.X, AxisOrientation.X, series_0.Model.Chart, series_0.ScalesXAt);
            double y = LiveCharts.ChartFunctions.ToDrawMargin(chartPoint.Y, AxisOrientation.Y, series_0.Model.Chart, series_0.ScalesYAt);
            if (series_0.Model.Chart.View.DisableAnimations)
			{
				this.Figure.BeginAnimation(PathFigure.StartPointProperty, null);
				this.Figure.StartPoint = new Point(x, y);
			}
			else
			{
				this.Figure.BeginAnimation(PathFigure.StartPointProperty, new PointAnimation(new Point(x, y), series_0.Model.Chart.View.AnimationsSpeed));
			}
		}
		if (this.Drawn)
		{
			// Re-attaches the existing path in case the chart swapped its draw margin, then
			// refreshes its styling from the series.
			series_0.Model.Chart.View.EnsureElementBelongsToCurrentDrawMargin(this.Path);
			this.Path.Stroke = brush_1;
			this.Path.StrokeThickness = series_0.StrokeThickness;
			this.Path.Fill = brush_0;
			this.Path.Visibility = series_0.Visibility;
			this.Path.StrokeDashArray = series_0.StrokeDashArray;
			// The path takes the series z-index so series overlap in the same order as their
			// controls.
			Panel.SetZIndex(this.Path, Panel.GetZIndex(series_0));
			this.Drawn = true;
			return;
		}
		this.Path = new System.Windows.Shapes.Path
		{
			Stroke = brush_1,
			StrokeThickness = series_0.StrokeThickness,
			Fill = brush_0,
			Visibility = series_0.Visibility,
			StrokeDashArray = series_0.StrokeDashArray
		};
		Panel.SetZIndex(this.Path, Panel.GetZIndex(series_0));
		PathGeometry pathGeometry = new PathGeometry
		{
			FillRule = System.Windows.Media.FillRule.Nonzero
		};
		this.Figure = new PathFigure();
		pathGeometry.Figures.Add(this.Figure);
		this.Path.Data = pathGeometry;
		series_0.Model.Chart.View.EnsureElementBelongsToCurrentDrawMargin(this.Path);
        ChartPoint chartPoint2 = series_0.ActualValues.GetPoints(series_0).FirstOrDefault<ChartPoint>() ?? new ChartPoint();
        double x2 = LiveCharts.ChartFunctions.ToDrawMargin(chartPoint2.X, AxisOrientation.X, series_0.Model.Chart, series_0.ScalesXAt);
        double y2 = LiveCharts.ChartFunctions.ToDrawMargin(chartPoint2.Y, AxisOrientation.Y, series_0.Model.Chart, series_0.ScalesYAt);
		this.Figure.StartPoint = new Point(x2, y2);
		this.Drawn = true;
	}
}
