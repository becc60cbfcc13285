using System;
using System.Windows.Media;

namespace LiveCharts.Geared
{
    /// <summary>
    /// A rule of <see cref="GCandleSeries.ColoringRules"/>: a candle whose Condition(current,
    /// previous) holds is drawn in the path of this rule, painted with Brush.
    /// </summary>
    public class ColoringRule
    {
        public Func<ChartPoint, ChartPoint, bool> Condition { get; set; }

        public Brush Brush { get; set; }
    }
}
