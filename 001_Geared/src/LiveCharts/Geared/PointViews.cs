using System;
using System.Windows.Controls;
using LiveCharts.Wpf;
using LiveCharts.Wpf.Points;

namespace LiveCharts.Geared
{
    /// <summary>
    /// What each geared series does when the host asks it for the view of a point.
    /// </summary>
    internal static class PointViews
    {
        /// <summary>
        /// A point without a view gets a new one, marked new; a point that has one keeps it. While
        /// the series shows data labels, the view has a label with the text in the draw margin.
        /// </summary>
        public static TView Get<TView>(Series series, ChartPoint point, string label, Func<TView> create)
            where TView : PointView
        {
            var view = point.View as TView;
            if (view == null)
            {
                view = create();
                view.IsNew = true;
            }
            else
            {
                view.IsNew = false;
            }

            if (series.DataLabels)
            {
                var text = view.DataLabel as TextBlock ?? new TextBlock();
                text.Text = label;
                view.DataLabel = text;
                series.Model.Chart.View.EnsureElementBelongsToCurrentDrawMargin(text);
            }

            return view;
        }
    }
}
