/*
 * Lays a step line series out as a single shared path figure that every point's view draws into.
 * OnSeriesUpdateStart refreshes that shared path with the series Stroke. GetPointView returns a
 * point's existing view or, through PointViews.Get, builds one tied to the shared figure.
 */
using System.Windows.Media;
using System.Windows.Shapes;
using LiveCharts.Definitions.Points;
using LiveCharts.Wpf;

namespace LiveCharts.Geared
{
    /// <summary>
    /// A step line series drawn as one figure, <see cref="ShapesStroke"/>, into which each point
    /// puts its two segments; a point gets a marker while the series has a PointGeometry.
    /// </summary>
    public class GStepLineSeries : StepLineSeries
    {
        internal SeriesLinePath ShapesStroke { get; } = new SeriesLinePath();

        public override void OnSeriesUpdateStart()
        {
            ShapesStroke.UpdateSeries(null, Stroke, this);
        }

        public override IChartPointView GetPointView(ChartPoint point, string label)
        {
            // The factory runs only for a point that has no view yet, so a view built earlier
            // keeps its segments and marker even if PointGeometry changes later.
            return PointViews.Get(this, point, label, () =>
            {
                var step = new StepPointView();
                step.SetFigure(ShapesStroke.Figure);
                step.SetBaseSegment(new LineSegment());
                step.SetValueSegment(new LineSegment());
                if (PointGeometry != null)
                {
                    // The marker uses the point's own Fill when it is set, and otherwise
                    // PointForeground.
                    var marker = new Path
                    {
                        Data = PointGeometry,
                        Width = PointGeometrySize,
                        Height = PointGeometrySize,
                        Stretch = Stretch.Fill,
                        Stroke = Stroke,
                        StrokeThickness = StrokeThickness,
                        Fill = (Brush) point.Fill ?? PointForeground
                    };
                    Model.Chart.View.EnsureElementBelongsToCurrentDrawMargin(marker);
                    step.SetMarkerPath(marker);
                }

                return step;
            });
        }
    }
}
