using System.Collections.Generic;
using System.Linq;
using LiveCharts.Definitions.Points;
using LiveCharts.Wpf;

namespace LiveCharts.Geared
{
    /// <summary>
    /// A candle series whose candles are figures in shared paths: <see cref="Paths"/> holds the
    /// rising path and then the falling one, or, with <see cref="ColoringRules"/>, one path a rule.
    /// </summary>
    public class GCandleSeries : CandleSeries
    {
        internal List<SeriesLinePath> Paths { get; } = new List<SeriesLinePath>();

        /// <summary>
        /// Null, or the rules a candle is coloured by: the first whose condition holds picks the
        /// path, painted with the rule's brush.
        /// </summary>
        public List<ColoringRule> ColoringRules { get; set; }

        public override void OnSeriesUpdateStart()
        {
            var brushes = ColoringRules == null
                ? new[] { IncreaseBrush, DecreaseBrush }
                : ColoringRules.Select(rule => rule.Brush).ToArray();

            for (var i = 0; i < brushes.Length; i++)
            {
                if (i == Paths.Count) Paths.Add(new SeriesLinePath());
                Paths[i].UpdateSeries(brushes[i], brushes[i], this);
            }
        }

        public override IChartPointView GetPointView(ChartPoint point, string label)
        {
            return PointViews.Get(this, point, label, () =>
            {
                var candle = new CandlestickPointView();
                candle.SetFigureSet(new BarFigures());
                return candle;
            });
        }
    }
}
