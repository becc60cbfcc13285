// Stand-in for the WPF half of 001_Geared's chart library, which no registry serves: the
// chart control, the series base classes and the point view base that 001_Geared calls, with
// plain bodies. Nothing here draws; the host's layout and rendering are not rebuilt.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using LiveCharts.Charts;
using LiveCharts.Definitions;
using LiveCharts.Definitions.Points;
using LiveCharts.Definitions.Series;
using LiveCharts.Dtos;
using LiveCharts.SeriesAlgorithms;

namespace LiveCharts.Wpf
{
    public abstract class Series : FrameworkElement, ISeriesView
    {
        public SeriesAlgorithm Model { get; protected set; }
        public IChartValues Values { get; set; }
        public IChartValues ActualValues => Values;
        public object Configuration { get; set; }
        public int ScalesXAt { get; set; }
        public int ScalesYAt { get; set; }
        public string Title { get; set; }
        public Brush Stroke { get; set; }
        public Brush Fill { get; set; }
        public double StrokeThickness { get; set; }
        public DoubleCollection StrokeDashArray { get; set; }
        public Geometry PointGeometry { get; set; }
        public bool DataLabels { get; set; }

        public virtual void OnSeriesUpdateStart() { }

        public abstract IChartPointView GetPointView(ChartPoint point, string label);
    }

    public abstract class ColumnSeries : Series
    {
        protected ColumnSeries() { Model = new ColumnAlgorithm(); }

        public BarLabelPosition LabelsPosition { get; set; }
    }

    public abstract class FinancialSeries : Series, IFinancialSeriesView
    {
        public Brush IncreaseBrush { get; set; }
        public Brush DecreaseBrush { get; set; }
    }

    public abstract class CandleSeries : FinancialSeries
    {
        protected CandleSeries() { Model = new CandleAlgorithm(); }
    }

    public abstract class OhlcSeries : FinancialSeries
    {
        protected OhlcSeries() { Model = new OhlcAlgorithm(); }
    }

    public abstract class ScatterSeries : Series, IScatterSeriesView
    {
        protected ScatterSeries() { Model = new ScatterAlgorithm(); }
    }

    public abstract class StepLineSeries : Series, IFondeable
    {
        protected StepLineSeries() { Model = new StepLineAlgorithm(); }

        public Brush PointForeground { get; set; }
        public double PointGeometrySize { get; set; } = 8;
    }

    public interface IChartTooltip
    {
        TooltipData Data { get; set; }
        TooltipSelectionMode? SelectionMode { get; set; }
    }

    public class TooltipData
    {
        public Func<double, string> XFormatter { get; set; }
        public Func<double, string> YFormatter { get; set; }
        public double? SharedValue { get; set; }
        public TooltipSelectionMode SelectionMode { get; set; }
        public List<DataPointViewModel> Points { get; set; }
    }

    public class DataPointViewModel
    {
        public ChartPoint ChartPoint { get; set; }
        public SeriesViewModel Series { get; set; }
    }

    public class SeriesViewModel
    {
        public Geometry PointGeometry { get; set; }
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
        public string Title { get; set; }
    }
}

namespace LiveCharts.Wpf.Charts.Base
{
    using LiveCharts.Wpf.Components;

    /// <summary>
    /// The chart control: a canvas holding the draw margin, the series and the tooltip.
    /// </summary>
    public class Chart : UserControl, IChartView
    {
        private readonly Canvas chartCanvas = new Canvas();

        public Chart()
        {
            Model = new ChartCore(this);
            chartCanvas.Children.Add(DrawMargin);
            Content = chartCanvas;
            TooltipTimeoutTimer.Tick += (sender, e) =>
            {
                TooltipTimeoutTimer.Stop();
                if (TooltipContainer != null) TooltipContainer.IsOpen = false;
            };
        }

        public event Action<object, ChartPoint> DataClick;
        public event Action<object, ChartPoint> DataHover;

        public ChartCore Model { get; }
        public Canvas DrawMargin { get; } = new Canvas();
        public SeriesCollection Series { get; set; } = new SeriesCollection();
        public IEnumerable<Series> ActualSeries => Series.OfType<Series>().Where(s => s.Visibility == Visibility.Visible);
        public bool Hoverable { get; set; } = true;
        public bool DisableAnimations { get; set; }
        public TimeSpan AnimationsSpeed { get; set; } = TimeSpan.FromMilliseconds(300);
        public UserControl DataTooltip { get; set; }
        public Popup TooltipContainer { get; set; }
        public DispatcherTimer TooltipTimeoutTimer { get; } = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(800) };

        public void OnDataClick(object sender, ChartPoint point) => DataClick?.Invoke(sender, point);

        public void OnDataHover(object sender, ChartPoint point) => DataHover?.Invoke(sender, point);

        public void AddToView(object element) => chartCanvas.Children.Add((UIElement) element);

        public void EnsureElementBelongsToCurrentDrawMargin(object element)
        {
            var child = (FrameworkElement) element;
            if (child.Parent == DrawMargin) return;
            (child.Parent as Panel)?.Children.Remove(child);
            DrawMargin.Children.Add(child);
        }

        public void RemoveFromDrawMargin(object element)
        {
            if (element != null) DrawMargin.Children.Remove((UIElement) element);
        }

        /// <summary>
        /// The host lays out its legend here; this stand-in has none.
        /// </summary>
        public void LoadLegend() { }

        public Point GetTooltipPosition(ChartPoint point) => new Point(point.ChartLocation.X, point.ChartLocation.Y);

        /// <summary>
        /// Maps a pixel of the draw margin to values of the first X and Y axes.
        /// </summary>
        public Point ConvertToChartValues(Point screenPoint)
        {
            var x = Model.AxisX[0];
            var y = Model.AxisY[0];
            return new Point(
                x.BotLimit + screenPoint.X / Model.DrawMargin.Width * (x.TopLimit - x.BotLimit),
                y.BotLimit + (1 - screenPoint.Y / Model.DrawMargin.Height) * (y.TopLimit - y.BotLimit));
        }
    }
}

namespace LiveCharts.Wpf.Components
{
    public class ChartUpdater
    {
        /// <summary>
        /// The host redraws its chart here; this stand-in draws nothing.
        /// </summary>
        public virtual void Run(bool restartView = false, bool force = false) { }
    }
}

namespace LiveCharts.Wpf.Points
{
    public abstract class PointView : IChartPointView
    {
        public bool IsNew { get; set; }
        public CoreRectangle ValidArea { get; set; }
        public FrameworkElement DataLabel { get; set; }

        public abstract void DrawOrMove(ChartPoint previousDrawn, ChartPoint current, int index, ChartCore chart);

        public abstract void RemoveFromView(ChartCore chart);

        public virtual void OnHover(ChartPoint point) { }

        public virtual void OnHoverLeave(ChartPoint point) { }
    }
}
