using LiveCharts.Definitions.Points;
using LiveCharts.Wpf;

namespace LiveCharts.Geared
{
    /// <summary>
    /// A column series whose bars are outlines in one shared path, <see cref="ShapesStroke"/>.
    /// </summary>
    public class GColumnSeries : ColumnSeries
    {
        internal SeriesLinePath ShapesStroke { get; } = new SeriesLinePath();

        public override void OnSeriesUpdateStart()
        {
            ShapesStroke.UpdateSeries(Fill, Stroke, this);
        }

        public override IChartPointView GetPointView(ChartPoint point, string label)
        {
            var view = PointViews.Get(this, point, label, () =>
            {
                var bar = new BarPointView();
                bar.SetRectangleShape(new RectangleShape());
                return bar;
            });
            view.SetLabelPosition(LabelsPosition);
            return view;
        }
    }
}
