using LiveCharts.Definitions.Points;
using LiveCharts.Geared.Geometries;
using LiveCharts.Wpf;

namespace LiveCharts.Geared
{
    /// <summary>
    /// A scatter series whose markers are figures in one shared path, <see cref="ShapesStroke"/>.
    /// </summary>
    public class GScatterSeries : ScatterSeries
    {
        internal SeriesLinePath ShapesStroke { get; } = new SeriesLinePath();

        public override void OnSeriesUpdateStart()
        {
            ShapesStroke.UpdateSeries(Fill, Stroke, this);
        }

        public override IChartPointView GetPointView(ChartPoint point, string label)
        {
            return PointViews.Get(this, point, label, () =>
            {
                var marker = new ScatterPointView();
                marker.SetGeometryShape(new GeometryShape());
                return marker;
            });
        }
    }
}
