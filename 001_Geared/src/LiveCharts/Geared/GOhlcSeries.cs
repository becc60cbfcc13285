using LiveCharts.Definitions.Points;
using LiveCharts.Wpf;

namespace LiveCharts.Geared
{
    /// <summary>
    /// An OHLC series whose ticks are figures in two shared paths: rising ticks in
    /// <see cref="AltShapesStroke"/>, falling ones in <see cref="ShapesStroke"/>.
    /// </summary>
    public class GOhlcSeries : OhlcSeries
    {
        internal SeriesLinePath AltShapesStroke { get; } = new SeriesLinePath();

        internal SeriesLinePath ShapesStroke { get; } = new SeriesLinePath();

        public override void OnSeriesUpdateStart()
        {
            AltShapesStroke.UpdateSeries(null, IncreaseBrush, this);
            ShapesStroke.UpdateSeries(null, DecreaseBrush, this);
        }

        public override IChartPointView GetPointView(ChartPoint point, string label)
        {
            return PointViews.Get(this, point, label, () =>
            {
                var tick = new OhlcPointView();
                tick.SetFigureSet(new OhlcFigureSet());
                return tick;
            });
        }
    }
}
