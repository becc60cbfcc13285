/*
 * Turns the items of a collection into ChartPoints for one or more series, caching each converted
 * point per series in a PointTracker and thinning the output according to Quality before the chart
 * draws it. Initialize attaches mouse hover and click handlers once per chart and, unless
 * SetLimits was called, scans every item to compute the X, Y and weight limits. InitializeStep
 * advances the tracker's Gci generation, and GetPoints stamps each point it yields with that
 * generation. CollectGarbage then removes cached points whose stamp is older, or whose X or Y is
 * NaN, so GetPoints must be fully enumerated between InitializeStep and CollectGarbage for visible
 * points to survive. Changes to the collection or to observable items run the updater of the chart
 * of each tracked series.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using LiveCharts.Charts;
using LiveCharts.Configurations;
using LiveCharts.Definitions;
using LiveCharts.Definitions.Series;
using LiveCharts.Dtos;
using LiveCharts.Helpers;
using LiveCharts.SeriesAlgorithms;
using LiveCharts.Wpf;
using LiveCharts.Wpf.Charts.Base;
using LiveCharts.Wpf.Components;
using Point = System.Windows.Point;

namespace LiveCharts.Geared
{
    /// <summary>
    /// A highly optimized collection that serves to plot millions of data points,
    /// it tracks individually instances of type T, 
    /// so evaluations to convert from type T to <see cref="ChartPoint"/> only occurs once, 
    /// plus, it garanties rendering over a specific "Quality"
    /// </summary>
    /// <typeparam name="T">Type of the collection</typeparam>
    public class GearedValues<T> : NoisyCollection<T>, IChartValues, IGearedValues, IDisposable
    {
        /// <summary>
        /// Static and shared by every GearedValues of every T, so it holds the chart of the
        /// collection initialized most recently. Dispose only detaches that one chart's handlers.
        /// </summary>
        private static Chart Chart;

        /// <summary>
        /// Holds, for each chart whose mouse handlers are already attached, the action that
        /// detaches them, so that a second series or a redraw does not attach them again.
        /// </summary>
        private static readonly Dictionary<Chart, Action> ChartSuscriptions = 
            new Dictionary<Chart, Action>();

        /// <summary>
        /// Initializes an instance of type <see cref="GearedValues{T}"/>
        /// </summary>
        public GearedValues()
        {
            // MinValue makes the first mouse move always pass the 50 ms throttle in the handler
            // that Initialize attaches.
            _lastMouseMove = DateTime.MinValue;
            _random = new Random();
            Trackers = new Dictionary<ISeriesView, PointTracker>();
            // Adding or removing items raises this event, which asks every tracked chart to
            // update.
            NoisyCollectionChanged += OnNoisyCollectionChanged;
            // While true, Initialize computes the limits from the data. SetLimits turns it off and
            // RemoveLimits turns it back on.
            EvaluatesLimits = true;
            // High sets a 2-pixel minimum distance for the line reducers and 2-pixel cells for the
            // scatter reducer.
            Quality = Quality.High;
        }

        /// <summary>
        /// Initializes an instance of type <see cref="GearedValues{T}"/> with the specified initial elements
        /// </summary>
        /// <param name="collection"></param>
        public GearedValues(IEnumerable<T> collection) : base(collection)
        {
            // The setup is the same as in the parameterless constructor. The handler is subscribed
            // only after the base constructor has taken the initial items.
            _lastMouseMove = DateTime.MinValue;
            _random = new Random();
            Trackers = new Dictionary<ISeriesView, PointTracker>();
            NoisyCollectionChanged += OnNoisyCollectionChanged;
            EvaluatesLimits = true;
            Quality = Quality.High;
        }

        /// <summary>
        /// Holds one tracker per series view, created on demand by GetTracker. Dispose sets it to
        /// null, so every method that reaches GetTracker or iterates Trackers must not be called
        /// after Dispose.
        /// </summary>
        private Dictionary<ISeriesView, PointTracker> Trackers { get; set; }
        /// <summary>
        /// GetEvaluator fills this once, when neither the series nor its collection supplies an
        /// evaluator for T. It is then reused for any orientation passed in later calls.
        /// </summary>
        private IPointEvaluator<T> DefaultConfiguration { get; set; }
        /// <summary>
        /// Holds the point the mouse handler last hovered, so that its leave state can be applied
        /// before another point is hovered.
        /// </summary>
        private ChartPoint PreviousPointMoved;
        /// <summary>
        /// Holds the time of the last mouse move the handler processed. Moves arriving within 50 ms
        /// of it are ignored.
        /// </summary>
        private DateTime _lastMouseMove;
        /// <summary>
        /// This flag belongs to the whole collection, not to one series, so SetLimits on any view
        /// stops limit evaluation for all of them.
        /// </summary>
        private bool EvaluatesLimits { get; set; }

        /// <summary>
        /// Gets or sets the quality of this collection
        /// </summary>
        public Quality Quality { get; set; }
        /// <summary>
        /// Stores the series' own PointGeometry while the line reducers hide the markers, so it can
        /// be put back once the output is small again.
        /// </summary>
        private Geometry PointGeometry { get; set; }
        private Random _random;

        /// <summary>
        /// Initiates colleting garbage
        /// </summary>
        /// <param name="seriesView">The series to remove its garbage</param>
        public void CollectGarbage(ISeriesView seriesView)
        {
            // The point lives in the same dictionary that GetObservedChartPoint used to create it:
            // Referenced for reference types, Indexed for value types.
            var isClass = typeof (T).IsClass;
            var state = GetTracker(seriesView);

            // ToList materializes the lazy query first, because removing entries from the
            // dictionaries while their Values are being enumerated would throw
            // InvalidOperationException.
            var toRemove = GetAllPoints(seriesView).ToList();

            foreach (var point in toRemove)
            {
                // A cached point that was never drawn has no View, so only the tracker entry is
                // removed.
                if (point.View != null)
                {
                    // Takes the point's visual off the series' chart before the cache entry is
                    // dropped, so no orphan shape stays on screen.
                    point.View.RemoveFromView(seriesView.Model.Chart);
                }

                if (isClass)
                {
                    state.Referenced.Remove(point.Instance);
                }
                else
                {
                    state.Indexed.Remove(point.Key);
                }
            }
        }

        /// <summary>
        /// Disposes the collection
        /// </summary>
        public void Dispose()
        {
            Trackers = null;

            // The handlers are detached only for the chart held in the static Chart field, which
            // is the chart passed most recently to Initialize by any GearedValues of this T.
            Action detach;
            if (Chart != null && ChartSuscriptions.TryGetValue(Chart, out detach)) detach();
            // Removing the entry lets a later Initialize on the same chart attach fresh handlers.
            if (Chart != null) ChartSuscriptions.Remove(Chart);
            Chart = null;
        }

        /// <summary>
        /// Gets the points to draw in the specified series
        /// </summary>
        /// <param name="series">the series</param>
        /// <returns></returns>
        public IEnumerable<ChartPoint> GetPoints(ISeriesView series)
        {
            // ToArray runs the lazy reducer to the end right away. Because of that, the Gci
            // stamps, the item event subscriptions and the geometry and legend changes at the end
            // of the line reducers all happen during this call. Each call runs the reducer again.
            return GetPointsSeries(series).ToArray();
        }

        /// <summary>
        /// Gets the point tracker of the specified series
        /// </summary>
        /// <param name="view">the series</param>
        /// <returns></returns>
        public PointTracker GetTracker(ISeriesView view)
        {
            PointTracker state;
            // The first request for a view creates its tracker. Later requests return the same
            // instance, so its Gci and cached points persist across redraws.
            if (!Trackers.TryGetValue(view, out state))
            {
                state = new PointTracker();
                Trackers[view] = state;
            }

            return state;
        }

        /// <summary>
        /// Initializes the collection for the specified series
        /// </summary>
        /// <param name="seriesView">the series</param>
        public void Initialize(ISeriesView seriesView)
        {
            // The cast requires the chart view to be the WPF Chart. This view is also the key for
            // the shared subscription table.
            var chart = (Chart)seriesView.Model.Chart.View;
            Chart = chart;

            // Handlers are attached once per chart. A second series or a second Initialize on the
            // same chart finds the entry and skips this block.
            if (!ChartSuscriptions.ContainsKey(chart))
            {
                MouseEventHandler onMouseMove = (sender, e) =>
                {
                    // Example of the throttle: with moves at 0, 30 and 55 ms, the first and third
                    // are handled. The lambda captures this instance, so its _lastMouseMove and
                    // PreviousPointMoved serve every series on the chart.
                    if ((DateTime.Now - _lastMouseMove).TotalMilliseconds < 50) return;
                    _lastMouseMove = DateTime.Now;
                    var viewer = (Chart) sender;
                    // The hit test uses coordinates relative to DrawMargin, the same space as the
                    // points' ValidArea.
                    var hoverableChartPoint = GetHoverableChartPoint(viewer, e.GetPosition(viewer.DrawMargin));

                    if (hoverableChartPoint != null)
                    {
                        // The previous point is left and the new one hovered even when both are
                        // the same point. LeavePreviousPoint restarts the tooltip timer and
                        // HoverCurrentPoint stops it again.
                        LeavePreviousPoint(PreviousPointMoved, viewer);
                        HoverCurrentPoint(hoverableChartPoint, viewer);
                        PreviousPointMoved = hoverableChartPoint;
                        return;
                    }
                    // With no point under the mouse, only the leave step runs and the hover memory
                    // is cleared.
                    if (PreviousPointMoved != null)
                    {
                        LeavePreviousPoint(PreviousPointMoved, viewer);
                    }
                    PreviousPointMoved = null;
                };

                // A press over a point raises the chart's data-click with that point. A press
                // elsewhere is ignored.
                MouseButtonEventHandler onMouseDown = (sender, e) =>
                {
                    var viewer = (Chart)sender;
                    var downChartPoint = GetHoverableChartPoint(viewer, e.GetPosition(viewer.DrawMargin));

                    if (downChartPoint != null) viewer.OnDataClick(downChartPoint.View, downChartPoint);
                };

                chart.MouseMove += onMouseMove;
                chart.MouseDown += onMouseDown;
                // The detach action captures the same delegate instances that were attached, which
                // -= needs in order to remove them.
                ChartSuscriptions[chart] = () =>
                {
                    chart.MouseMove -= onMouseMove;
                    chart.MouseDown -= onMouseDown;
                };
            }

            // After SetLimits the forced limits stay in the tracker and the scan below is skipped.
            if (!EvaluatesLimits) return;

            // Without an evaluator for T no point can be converted, so the tracker's limits are
            // left as they were.
            var evaluator = GetEvaluator(seriesView);
            if (evaluator == null) return;

            // The limits start at the opposite infinities so that the first point that passes the
            // filter sets both ends of each range.
            var xMin = double.PositiveInfinity;
            var xMax = double.NegativeInfinity;
            var yMin = double.PositiveInfinity;
            var yMax = double.NegativeInfinity;
            var wMin = double.PositiveInfinity;
            var wMax = double.NegativeInfinity;
            var state = GetTracker(seriesView);

            // One scratch point is reused for every item to avoid an allocation per item. It is
            // never cached.
            var cp = new ChartPoint();

            var xAxis = seriesView.Model.Chart.AxisX[seriesView.ScalesXAt];
            var yAxis = seriesView.Model.Chart.AxisY[seriesView.ScalesYAt];

            // NaN means the axis bound is unset. Treating it as an infinity lets every value pass
            // that side of the filter.
            var minX = double.IsNaN(xAxis.MinValue) ? double.NegativeInfinity : xAxis.MinValue;
            var maxX = double.IsNaN(xAxis.MaxValue) ? double.PositiveInfinity : xAxis.MaxValue;
            var minY = double.IsNaN(yAxis.MinValue) ? double.NegativeInfinity : yAxis.MinValue;
            var maxY = double.IsNaN(yAxis.MaxValue) ? double.PositiveInfinity : yAxis.MaxValue;

            // Horizontal series are filtered on X and all others on Y. The remaining coordinate is
            // scanned without any range check.
            var isInHorizontalOrientation = seriesView.Model.SeriesOrientation == SeriesOrientation.Horizontal;

            var i = -1;
            foreach (var gparam in this)
            {
                i++;
                evaluator.Evaluate(i, gparam, cp);

                if (isInHorizontalOrientation)
                {
                    if (cp.X < minX || cp.X > maxX) continue;
                }
                else
                {
                    if (cp.Y < minY || cp.Y > maxY) continue;
                }

                if (seriesView is IFinancialSeriesView)
                {
                    // Financial series take the Y range from Low and High rather than from Y, so
                    // the whole candle fits. Example: Low 8 and High 15 widen the Y limit to at
                    // least 8..15.
                    if (cp.X < xMin) xMin = cp.X;
                    if (cp.X > xMax) xMax = cp.X;

                    if (cp.Low < yMin) yMin = cp.Low;
                    if (cp.High > yMax) yMax = cp.High;

                    if (cp.Weight < wMin) wMin = cp.Weight;
                    if (cp.Weight > wMax) wMax = cp.Weight;
                }
                else if (!(seriesView is IScatterSeriesView) && !(seriesView is IHeatSeriesView))
                {
                    // Series that are neither financial, scatter nor heat leave wMin and wMax
                    // untouched, so their WLimit falls back to 0..1 below.
                    if (cp.X < xMin) xMin = cp.X;
                    if (cp.X > xMax) xMax = cp.X;

                    if (cp.Y < yMin) yMin = cp.Y;
                    if (cp.Y > yMax) yMax = cp.Y;
                }
                else
                {
                    //scatter or heat
                    if (cp.X < xMin) xMin = cp.X;
                    // Scatter and heat series also track the point's Weight.
                    if (cp.X > xMax) xMax = cp.X;

                    if (cp.Y < yMin) yMin = cp.Y;
                    if (cp.Y > yMax) yMax = cp.Y;

                    if (cp.Weight < wMin) wMin = cp.Weight;
                    if (cp.Weight > wMax) wMax = cp.Weight;
                }
            }

            // A bound that is still infinite means no item passed the filter, for example an empty
            // collection. The fallback is then 0..1, giving XLimit (0, 1).
            state.XLimit = new CoreLimit(
                double.IsInfinity(xMin) ? 0 : xMin,
                double.IsInfinity(xMax) ? 1 : xMax);
            state.YLimit = new CoreLimit(
                double.IsInfinity(yMin) ? 0 : yMin,
                double.IsInfinity(yMax) ? 1 : yMax);
            state.WLimit = new CoreLimit(
                double.IsInfinity(wMin) ? 0 : wMin,
                double.IsInfinity(wMax) ? 1 : wMax);
        }

        /// <summary>
        /// Starts a new garbage collection step for the specified series
        /// </summary>
        /// <param name="series">the series</param>
        public void InitializeStep(ISeriesView series)
        {
            // The wrap-around check runs before the increment, so the counter never goes past
            // int.MaxValue.
            AssertGciIntegrity(series);
            var state = GetTracker(series);
            // Every point yielded after this step carries the new value. Points not re-yielded
            // keep an older stamp and become removable by CollectGarbage.
            state.Gci++;
        }

        private void AssertGciIntegrity(ISeriesView series)
        {
            var tracker = GetTracker(series);
            // Only the int.MaxValue case needs work. A further increment would overflow to
            // int.MinValue, and every cached stamp would then compare as newer than the tracker.
            if (tracker.Gci != int.MaxValue) return;

            // The tracker and every cached point are reset to 0, and InitializeStep then raises
            // the tracker to 1. Until they are re-stamped, all old points count as older than the
            // tracker, which keeps the generation order consistent.
            tracker.Gci = 0;
            foreach (var point in tracker.Indexed.Values.Concat(tracker.Referenced.Values))
            {
                point.Gci = 0;
            }
        }

        private void OnNoisyCollectionChanged(IEnumerable<T> oldItems, IEnumerable<T> newItems)
        {
            // The charts update only if every tracked view still has a chart. If any view lacks
            // one, none of them is updated. With no trackers at all, All is true and ForEach
            // visits nothing.
            if (Trackers.Keys.All(x => x != null && x.Model.Chart != null))
            {
                Trackers.Keys.ForEach(x => x.Model.Chart.Updater.Run(false, false));
            }
        }

        private IEnumerable<ChartPoint> GetPointsSeries(ISeriesView series)
        {

            // With no series there is nothing to convert, so an empty sequence is returned.
            if (series == null) return Enumerable.Empty<ChartPoint>();

            //empty collection, no series, no axes... nothing to do
            if (series.Model == null ||
                series.Model.Chart == null ||
                series.Model.Chart.AxisX == null ||
                series.Model.Chart.AxisY == null ||
                series.Model.Chart.AxisX.Any(axis => axis == null))
            {
                // In design mode the method continues even without a chart or axes, so GetPoints
                // can return its sample points.
                if (!DesignerProperties.GetIsInDesignMode((Series) series)) return Enumerable.Empty<ChartPoint>();
            }

            var isClass = typeof (T).IsClass;
            var evaluator = GetEvaluator(series);
            // Event hooks apply only to reference types. A value type has no instance that could
            // be subscribed to.
            var ip = isClass && typeof (IObservableChartPoint).IsAssignableFrom(typeof (T));
            var pc = isClass && typeof (INotifyPropertyChanged).IsAssignableFrom(typeof (T));

            return GetPoints(series, evaluator, isClass, ip, pc);
        }

        private IEnumerable<ChartPoint> GetPoints(
            ISeriesView series, 
            IPointEvaluator<T> evaluator, 
            bool isClass, 
            bool isObservable, 
            bool isPropertyChanged)
        {
            // Dispatch compares the exact runtime type of the model algorithm. A subclass of any
            // listed algorithm goes to GetPointsOthers.
            var seriesType = series.Model.GetType();

            // The designer gets five fresh points with X 0 to 4 and random Y from 0 to 99, since
            // Next's upper bound is exclusive. They are neither cached nor stamped.
            if (DesignerProperties.GetIsInDesignMode((Series) series))
            {
                var random = new Random();
                return new []
                {
                    new ChartPoint{ X = 0, Y = random.Next(0,100) },
                    new ChartPoint{ X = 1, Y = random.Next(0,100) },
                    new ChartPoint{ X = 2, Y = random.Next(0,100) },
                    new ChartPoint{ X = 3, Y = random.Next(0,100) },
                    new ChartPoint{ X = 4, Y = random.Next(0,100) }
                };
            }

            // The horizontal line family is thinned by pixel distance along the X axis.
            if (seriesType == typeof (LineAlgorithm) ||
                seriesType == typeof (StackedAreaAlgorithm) ||
                seriesType == typeof (StepLineAlgorithm))
            {
                return GetPointsLine(series, evaluator, isClass, isObservable, isPropertyChanged);
            }

            // The vertical line family is thinned by pixel distance along the Y axis.
            if (seriesType == typeof (VerticalLineAlgorithm) ||
                seriesType == typeof (VerticalStackedAreaAlgorithm))
            {
                return GetPointsVerticalLine(series, evaluator, isClass, isObservable, isPropertyChanged);
            }

            // The scatter reducer keeps at most one point per pixel cell.
            if (seriesType == typeof (ScatterAlgorithm))
            {
                return GetPointsScatter(series, evaluator, isClass, isObservable, isPropertyChanged);
            }

            // Columns and financial series are only filtered by the X range. Every point in view
            // is yielded.
            if (seriesType == typeof (ColumnAlgorithm) ||
                seriesType == typeof (StackedColumnAlgorithm) ||
                seriesType == typeof (OhlcAlgorithm) ||
                seriesType == typeof (CandleAlgorithm))
            {
                return GetPointsCandleOhlc(series, evaluator, isClass, isObservable, isPropertyChanged);
            }

            // Every other algorithm is filtered by the Y range, and no PropertyChanged
            // subscription is made for its items.
            return GetPointsOthers(series, evaluator, isClass, isObservable);
        }

        private IEnumerable<ChartPoint> GetPointsCandleOhlc(
            ISeriesView series, 
            IPointEvaluator<T> evaluator,
            bool isClass, 
            bool isObservable, 
            bool isPropertyChanged)
        {
            // This is an iterator, so nothing here runs until the result is enumerated.
            if (series == null) yield break;

            var tracker = GetTracker(series);
            // The generation is read once, when enumeration starts, and every point yielded in
            // this pass is stamped with it.
            var gci = tracker.Gci;

            var xAxis = series.Model.Chart.AxisX[series.ScalesXAt];

            //for performance storing limits should be faster than getting chart.AxisX[x].Min/Max properties
            var minX = double.IsNaN(xAxis.MinValue - xAxis.S) ? double.MinValue : xAxis.MinValue - xAxis.S;
            // The visible range is widened by the axis S on each side. Example: MinValue 10,
            // MaxValue 50 and S 1 give 9 to 51. An unset bound gives NaN, which is replaced by the
            // full double range.
            var maxX = double.IsNaN(xAxis.MaxValue + xAxis.S) ? double.MaxValue : xAxis.MaxValue + xAxis.S;

            // This scratch point decides the range test before the cache is touched, so items out
            // of view create no cache entries.
            var chartPoint = new ChartPoint();

            var j = -1;

            foreach (var gparam in this)
            {
                j++;

                if (isObservable)
                {
                    var obGeared = gparam as IObservableChartPoint;
                    if (obGeared != null)
                    {
                        // Removing the handler before adding it leaves exactly one subscription
                        // per item, however many times the points are enumerated.
                        obGeared.PointChanged -= Geared_PointChanged;
                        obGeared.PointChanged += Geared_PointChanged;
                    }
                }

                if (isPropertyChanged)
                {
                    var npcGeared = gparam as INotifyPropertyChanged;
                    if (npcGeared != null)
                    {
                        npcGeared.PropertyChanged -= GearedOnPropertyChanged;
                        npcGeared.PropertyChanged += GearedOnPropertyChanged;
                    }
                }

                evaluator.Evaluate(j, gparam, chartPoint);

                if (chartPoint.X < minX || chartPoint.X > maxX) continue; //continue because we might have other geared values with x values inside the range

                // Only items in view are fetched and stamped. Items that scroll out keep their old
                // Gci and become removable by CollectGarbage.
                var c1 = GetObservedChartPoint(isClass, tracker, j, gparam);
                c1.Gci = gci;
                c1.Instance = gparam;
                c1.Key = j;
                c1.SeriesView = series;

                // The cached point is evaluated again because a reused instance may hold values
                // from an earlier pass.
                evaluator.Evaluate(j, gparam, c1);

                yield return c1;
            }
        }

        private IEnumerable<ChartPoint> GetPointsScatter(
            ISeriesView series,
            IPointEvaluator<T> evaluator,
            bool isClass,
            bool isObservable,
            bool isPropertyChanged)
        {
            if (series == null) yield break;

            var divAreasX = 10.0;
            var divAreasY = 10.0;

            // Cell size in pixels: Low 10, Medium 5, High 2 and Highest 1. Any other Quality
            // throws when enumeration starts, not when the method is called.
            switch (Quality)
            {
                case Quality.Low:
                    divAreasX = divAreasY = 10;
                    break;
                case Quality.Medium:
                    divAreasX = divAreasY = 5;
                    break;
                case Quality.High:
                    divAreasX = divAreasY = 2;
                    break;
                case Quality.Highest:
                    divAreasX = divAreasY = 1;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            var pointTracker = GetTracker(series);
            var gci = pointTracker.Gci;

            // The snapshot allows indexed access in the loop, whose bound is Count.
            var listKeys = this.ToList();

            var xAxis = series.Model.Chart.AxisX[series.ScalesXAt];
            var yAxis = series.Model.Chart.AxisY[series.ScalesYAt];

            var minX = double.IsNaN(xAxis.MinValue - xAxis.S)
                ? double.MinValue
                : xAxis.MinValue - xAxis.S;
            var maxX = double.IsNaN(xAxis.MaxValue + xAxis.S)
                ? double.MaxValue
                : xAxis.MaxValue + xAxis.S;
            // The Y range is widened by S the same way as X. Both coordinates must be inside for a
            // point to be considered.
            var minY = double.IsNaN(yAxis.MinValue - yAxis.S)
                ? double.MinValue
                : yAxis.MinValue - yAxis.S;
            var maxY = double.IsNaN(yAxis.MaxValue + yAxis.S)
                ? double.MaxValue
                : yAxis.MaxValue + yAxis.S;

            // Converting the pixel offsets (d, d) and (0, 0) to chart values and subtracting gives
            // the cell size in data units. Y is subtracted in reverse because screen Y grows
            // downward.
            var model = ((Chart) series.Model.Chart.View);
            var ptPoint = model.ConvertToChartValues(new Point(divAreasX, divAreasY));
            var pt0 = model.ConvertToChartValues(new Point(0, 0));
            ptPoint = new Point(ptPoint.X - pt0.X, pt0.Y - ptPoint.Y);
            // This is the number of cells across the axis span plus S on each side. Example: a
            // span of 100 units and a cell of 2 units give 50, and the array is 51 wide so a point
            // exactly on the top edge still fits.
            var maxWX = (int) ((xAxis.S*2 + xAxis.TopLimit - xAxis.BotLimit)/ptPoint.X);
            var maxWY = (int) ((yAxis.S*2 + yAxis.TopLimit - yAxis.BotLimit)/ptPoint.Y);

            var selected = new bool[maxWX + 1, maxWY + 1]; //true if the area is already selected

            var cp = new ChartPoint();

            for (var j = 0; j < Count; j++)
            {
                var gparam = listKeys[j];

                if (isObservable)
                {
                    var obGeared = gparam as IObservableChartPoint;
                    if (obGeared != null)
                    {
                        obGeared.PointChanged -= Geared_PointChanged;
                        obGeared.PointChanged += Geared_PointChanged;
                    }
                }

                if (isPropertyChanged)
                {
                    var npcGeared = gparam as INotifyPropertyChanged;
                    if (npcGeared != null)
                    {
                        npcGeared.PropertyChanged -= GearedOnPropertyChanged;
                        npcGeared.PropertyChanged += GearedOnPropertyChanged;
                    }
                }

                // Items are always evaluated into the scratch point first, and cached ones only
                // after the range and cell tests.
                evaluator.Evaluate(j, gparam, cp);

                //lets evaluate if the point is outside the view and move on to the next one
                if (!(cp.X >= minX && cp.X <= maxX && cp.Y >= minY && cp.Y <= maxY)) continue; 
                //continue because we might have other geared values that can be included

                var areaX = (int)((cp.X - (xAxis.BotLimit - xAxis.S)) / (xAxis.S * 2 + xAxis.TopLimit - xAxis.BotLimit) * maxWX);
                // The position relative to BotLimit - S is scaled to a 0..maxW cell index.
                // Example: BotLimit 0, S 0, TopLimit 100 and maxWX 50 put X 37 at 37/100*50 =
                // 18.5, which is cell 18.
                var areaY = (int)((cp.Y - (yAxis.BotLimit - yAxis.S)) / (yAxis.S * 2 + yAxis.TopLimit - yAxis.BotLimit) * maxWY);

                if (selected[areaX, areaY]) continue; //then the point is not included in this iteration, we only need one point per unit of quality
                // Marking the cell here means later items in the same cell are skipped, so in each
                // cell the item that comes first in the collection is drawn.
                selected[areaX, areaY] = true;

                // The cached point keeps the item's position j as its key.
                var c = GetObservedChartPoint(isClass, pointTracker, j, gparam);
                c.Gci = gci;
                c.Instance = gparam;
                c.Key = j;
                c.SeriesView = series;
                evaluator.Evaluate(j, gparam, c); //we notify the user again about this instance
                yield return c;
            }
        }

        private IEnumerable<ChartPoint> GetPointsLine(
            ISeriesView series, 
            IPointEvaluator<T> evaluator,
            bool isClass, 
            bool isObservable, 
            bool isPropertyChanged)
        {
            // This is the minimum horizontal gap, in pixels, between a point and the previously
            // emitted one before the run is closed. Low is 10 and Highest is 1.
            double minDistance;

            switch (Quality)
            {
                case Quality.Low:
                    minDistance = 10;
                    break;
                case Quality.Medium:
                    minDistance = 5;
                    break;
                case Quality.High:
                    minDistance = 2;
                    break;
                case Quality.Highest:
                    minDistance = 1;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // i is the position of the item in the collection and increases on every path,
            // including skipped items, so cache keys always match positions.
            var i = 0;
            var previous = 0d;
            // extremes[0] holds the lowest Y and extremes[1] the highest Y seen since the last
            // emission. The infinities let the first comparison replace both.
            var extremes = new[]
            {
                new ValueBox<T> {Y = double.PositiveInfinity},
                new ValueBox<T> {Y = double.NegativeInfinity}
            };
            var tracker = GetTracker(series);
            // Counts the non-NaN items passed since the last emission. It decides whether a run is
            // emitted directly or through its extremes.
            var skipped = 0;

            var xAxis = series.Model.Chart.AxisX[series.ScalesXAt];

            // gx maps a data X to a pixel X linearly: TopLimit goes to the right edge and BotLimit
            // to DrawMargin.Left. Example: Bot 0, Top 100, Left 0 and width 500 give aXB 5 and
            // gx(40) = 5*(40-100)+500 = 200.
            var min = xAxis.TopLimit;
            var end = series.Model.Chart.DrawMargin.Width + series.Model.Chart.DrawMargin.Left;
            var den = xAxis.BotLimit - min;
            // A zero span divides by double.MinValue instead. aXB is then close to zero and every
            // X maps near the right edge, which avoids a division by zero.
            var aXB = (series.Model.Chart.DrawMargin.Left - end)/(den == 0 ? double.MinValue : den);
            Func<double, double> gx = x => aXB*(x - min) + end;

            var chartPoint = new ChartPoint();
            var lastIndex = -1;

            //for performance storing limits should be faster than getting chart.AxisX[x].Min/Max properties
            var minX = double.IsNaN(xAxis.MinValue - xAxis.S) ? double.MinValue : xAxis.MinValue - xAxis.S;
            var maxX = double.IsNaN(xAxis.MaxValue + xAxis.S) ? double.MaxValue : xAxis.MaxValue + xAxis.S;
            var reduced = false;
            var count = 0;
            var j = -1;

            foreach (var gparam in this)
            {
                j++;

                if (isObservable)
                {
                    var obGeared = gparam as IObservableChartPoint;
                    if (obGeared != null)
                    {
                        obGeared.PointChanged -= Geared_PointChanged;
                        obGeared.PointChanged += Geared_PointChanged;
                    }
                }

                if (isPropertyChanged)
                {
                    var npcGeared = gparam as INotifyPropertyChanged;
                    if (npcGeared != null)
                    {
                        npcGeared.PropertyChanged -= GearedOnPropertyChanged;
                        npcGeared.PropertyChanged += GearedOnPropertyChanged;
                    }
                }

                evaluator.Evaluate(i, gparam, chartPoint);
                // distance is measured in pixels from the last emitted point, or from 0 before any
                // emission.
                var current = gx(chartPoint.X);
                var distance = Math.Abs(previous - current);

                // An item out of view is skipped, but i still advances, so later keys keep
                // matching collection positions.
                if (chartPoint.X < minX || chartPoint.X > maxX) //continue because we might have other geared values with x values inside the range
                {
                    i++;
                    continue;
                }

                // The first item is always emitted when it is in view. If it is out of view, no
                // item takes this branch.
                if (j == 0)
                {
                    //included all the time
                    var c0 = GetObservedChartPoint(isClass, tracker, i, gparam);
                    c0.Gci = tracker.Gci;
                    c0.Instance = gparam;
                    c0.Key = i;
                    c0.SeriesView = series;
                    evaluator.Evaluate(i, gparam, c0);
                    count++;
                    yield return c0;
                    lastIndex = i;
                    previous = current;
                    i++;
                    continue;
                }

                // A run closes when the cursor has moved more than minDistance pixels, or at the
                // last item. Example: at High (2 px), points at 100, 101 and 103 pixels close a
                // run at 103.
                if (distance > minDistance || j == Count - 1)
                {
                    // When at most one item was passed over, the current point alone is emitted.
                    // There is nothing worth condensing.
                    if (skipped <= 1)
                    {
                        var c1 = GetObservedChartPoint(isClass, tracker, i, gparam);
                        c1.Gci = tracker.Gci;
                        c1.Instance = gparam;
                        c1.Key = i;
                        c1.SeriesView = series;
                        evaluator.Evaluate(i, gparam, c1);
                        count++;
                        yield return c1;
                        previous = current;
                        lastIndex = i;
                        extremes = new[]
                        {
                            new ValueBox<T> {Y = double.PositiveInfinity},
                            new ValueBox<T> {Y = double.NegativeInfinity}
                        };
                    }
                    else
                    {
                        //the skipped points are represented by their min and max values
                        foreach (var box in extremes.OrderBy(x => x.X).ToArray())
                        {
                            // A longer run is represented by its lowest and highest item in X
                            // order, which keeps the vertical excursion of the line. The lastIndex
                            // check stops an index from being yielded twice when both extremes are
                            // the same item or the item just emitted.
                            var c2 = GetObservedChartPoint(isClass, tracker, box.Index, box.Tag);
                            c2.Gci = tracker.Gci;
                            c2.Instance = box.Tag;
                            c2.Key = box.Index;
                            c2.SeriesView = series;
                            evaluator.Evaluate(box.Index, box.Tag, c2);

                            if (lastIndex != box.Index)
                            {
                                count++;
                                yield return c2;
                            }

                            lastIndex = box.Index;
                        }

                        // The current item is not yielded here. It seeds the next run as both its
                        // minimum and its maximum, and it appears later only as an extreme of that
                        // run or as the last item.
                        extremes = new[]
                        {
                            new ValueBox<T> {X = chartPoint.X, Index = i, Tag = gparam, Y = chartPoint.Y},
                            new ValueBox<T> {X = chartPoint.X, Index = i, Tag = gparam, Y = chartPoint.Y}
                        };
                        previous = current;
                        // Any condensed run marks the output as reduced, which hides the point
                        // markers below.
                        reduced = true;
                    }

                    // Both branches reset the counter. The current item is then counted again
                    // below as part of the new run.
                    skipped = 0;
                }

                //lets store the min and max values
                if (chartPoint.Y < extremes[0].Y)
                {
                    extremes[0].Y = chartPoint.Y;
                    extremes[0].X = chartPoint.X;
                    extremes[0].Tag = gparam;
                    extremes[0].Index = i;
                }
                // The strict < above keeps the earliest minimum and this >= keeps the latest
                // maximum on ties. A NaN Y fails both comparisons and never becomes an extreme.
                if (chartPoint.Y >= extremes[1].Y)
                {
                    extremes[1].Y = chartPoint.Y;
                    extremes[1].X = chartPoint.X;
                    extremes[1].Tag = gparam;
                    extremes[1].Index = i;
                }

                // NaN items, which are gaps, are not counted, so a run made only of gaps can still
                // take the direct path.
                if (!double.IsNaN(chartPoint.Y))
                {
                    skipped++;
                }

                // The last item is always drawn unless it was the point emitted just before.
                if (j == Count - 1) //the last point needs to be rendered
                {
                    var c3 = GetObservedChartPoint(isClass, tracker, i, gparam);
                    c3.Gci = tracker.Gci;
                    c3.Instance = gparam;
                    c3.Key = i;
                    c3.SeriesView = series;

                    evaluator.Evaluate(i, gparam, c3);

                    if (lastIndex != i)
                    {
                        count++;
                        yield return c3;
                    }
                }

                i++;
            }

            // This code runs only when the iterator is enumerated to the end, as GetPoints'
            // ToArray does.
            var s = (Series) series;

            // Unreduced output of at most 100 points gets its stored geometry back. Anything
            // larger or reduced stores the geometry and hides markers by setting it to null.
            // Example: 80 points show markers and 150 hide them.
            if (!reduced && count <= 100)
            {
                if (PointGeometry != null)
                {
                    s.PointGeometry = PointGeometry;
                }
            }
            else
            {
                var geometry = s.PointGeometry;
                if (geometry != null)
                {
                    PointGeometry = geometry;
                }

                s.PointGeometry = null;
            }

            // The legend is reloaded after the geometry change.
            s.Model.Chart.View.LoadLegend();
        }

        private IEnumerable<ChartPoint> GetPointsVerticalLine(
            ISeriesView series, 
            IPointEvaluator<T> evaluator, 
            bool isClass,
            bool isObservable, 
            bool isPropertyChanged)
        {
            // This mirrors GetPointsLine with the axes swapped. The thinning runs along the Y axis
            // in pixels, and the extremes are taken on X.
            double minDistance;

            switch (Quality)
            {
                case Quality.Low:
                    minDistance = 10;
                    break;
                case Quality.Medium:
                    minDistance = 5;
                    break;
                case Quality.High:
                    minDistance = 2;
                    break;
                case Quality.Highest:
                    minDistance = 1;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            var i = 0;
            var previous = 0d;
            // extremes[0] holds the lowest X and extremes[1] the highest X of the current run.
            var extremes = new[]
            {
                new ValueBox<T> {X = double.PositiveInfinity},
                new ValueBox<T> {X = double.NegativeInfinity}
            };
            var tracker = GetTracker(series);
            var skipped = 0;

            var yAxis = series.Model.Chart.AxisY[series.ScalesYAt];

            // gy maps TopLimit to DrawMargin.Top + Height and BotLimit to DrawMargin.Top. A zero
            // span is handled with double.MinValue, as in GetPointsLine.
            var min = yAxis.TopLimit;
            var end = series.Model.Chart.DrawMargin.Height + series.Model.Chart.DrawMargin.Top;
            var den = yAxis.BotLimit - min;
            var aXB = (series.Model.Chart.DrawMargin.Top - end)/(den == 0 ? double.MinValue : den);
            Func<double, double> gy = y => aXB*(y - min) + end;

            var chartPoint = new ChartPoint();
            var lastIndex = -1;

            //for performance storing limits should be faster than getting chart.AxisY[x].Min/Max properties
            var minY = double.IsNaN(yAxis.MinValue - yAxis.S) ? double.MinValue : yAxis.MinValue - yAxis.S;
            var maxY = double.IsNaN(yAxis.MaxValue + yAxis.S) ? double.MaxValue : yAxis.MaxValue + yAxis.S;
            var reduced = false;
            var count = 0;
            var j = -1;

            foreach (var gparam in this)
            {
                j++;

                if (isObservable)
                {
                    var obGeared = gparam as IObservableChartPoint;
                    if (obGeared != null)
                    {
                        obGeared.PointChanged -= Geared_PointChanged;
                        obGeared.PointChanged += Geared_PointChanged;
                    }
                }

                if (isPropertyChanged)
                {
                    var npcGeared = gparam as INotifyPropertyChanged;
                    if (npcGeared != null)
                    {
                        npcGeared.PropertyChanged -= GearedOnPropertyChanged;
                        npcGeared.PropertyChanged += GearedOnPropertyChanged;
                    }
                }

                evaluator.Evaluate(i, gparam, chartPoint);
                var current = gy(chartPoint.Y);
                var distance = Math.Abs(previous - current);

                // An item outside the Y range is skipped while i still advances, which keeps keys
                // aligned with positions.
                if (chartPoint.Y < minY || chartPoint.Y > maxY) //continue because we might have other geared values with y values inside the range
                {
                    i++;
                    continue;
                }

                if (j == 0)
                {
                    //included all the time
                    var c0 = GetObservedChartPoint(isClass, tracker, i, gparam);
                    c0.Gci = tracker.Gci;
                    c0.Instance = gparam;
                    c0.Key = i;
                    c0.SeriesView = series;
                    evaluator.Evaluate(i, gparam, c0);
                    count++;
                    yield return c0;
                    lastIndex = i;
                    previous = current;
                    i++;
                    continue;
                }

                if (distance > minDistance || j == Count - 1)
                {
                    if (skipped <= 1)
                    {
                        var c1 = GetObservedChartPoint(isClass, tracker, i, gparam);
                        c1.Gci = tracker.Gci;
                        c1.Instance = gparam;
                        c1.Key = i;
                        c1.SeriesView = series;
                        evaluator.Evaluate(i, gparam, c1);
                        count++;
                        yield return c1;
                        previous = current;
                        lastIndex = i;
                        extremes = new[]
                        {
                            new ValueBox<T> {X = double.PositiveInfinity},
                            new ValueBox<T> {X = double.NegativeInfinity}
                        };
                    }
                    else
                    {
                        //the skipped points are represented by their min and max values
                        foreach (var box in extremes.OrderBy(x => x.Y).ToArray())
                        {
                            // The run is represented by its lowest and highest X item, in Y order.
                            // Duplicate indexes are suppressed through lastIndex.
                            var c2 = GetObservedChartPoint(isClass, tracker, box.Index, box.Tag);
                            c2.Gci = tracker.Gci;
                            c2.Instance = box.Tag;
                            c2.Key = box.Index;
                            c2.SeriesView = series;
                            evaluator.Evaluate(box.Index, box.Tag, c2);

                            if (lastIndex != box.Index)
                            {
                                count++;
                                yield return c2;
                            }

                            lastIndex = box.Index;
                        }

                        extremes = new[]
                        {
                            new ValueBox<T> {X = chartPoint.X, Index = i, Tag = gparam, Y = chartPoint.Y},
                            new ValueBox<T> {X = chartPoint.X, Index = i, Tag = gparam, Y = chartPoint.Y}
                        };
                        previous = current;
                        reduced = true;
                    }

                    skipped = 0;
                }

                //lets store the min and max values
                if (chartPoint.X < extremes[0].X)
                {
                    extremes[0].Y = chartPoint.Y;
                    extremes[0].X = chartPoint.X;
                    extremes[0].Tag = gparam;
                    extremes[0].Index = i;
                }
                // Ties keep the latest maximum and the earliest minimum. A NaN X never becomes an
                // extreme and is not counted as skipped.
                if (chartPoint.X >= extremes[1].X)
                {
                    extremes[1].Y = chartPoint.Y;
                    extremes[1].X = chartPoint.X;
                    extremes[1].Tag = gparam;
                    extremes[1].Index = i;
                }

                if (!double.IsNaN(chartPoint.X))
                {
                    skipped++;
                }

                if (j == Count - 1) //the last point needs to be rendered
                {
                    var c3 = GetObservedChartPoint(isClass, tracker, i, gparam);
                    c3.Gci = tracker.Gci;
                    c3.Instance = gparam;
                    c3.Key = i;
                    c3.SeriesView = series;

                    evaluator.Evaluate(i, gparam, c3);

                    if (lastIndex != i)
                    {
                        count++;
                        yield return c3;
                    }
                }

                i++;
            }

            var s = (Series) series;

            // The same rule as in the line reducer applies: reduced output or more than 100 points
            // hides the markers.
            if (!reduced && count <= 100)
            {
                if (PointGeometry != null)
                {
                    s.PointGeometry = PointGeometry;
                }
            }
            else
            {
                var geometry = s.PointGeometry;
                if (geometry != null)
                {
                    PointGeometry = geometry;
                }

                s.PointGeometry = null;
            }

            s.Model.Chart.View.LoadLegend();
        }

        private IEnumerable<ChartPoint> GetPointsOthers(
            ISeriesView series, 
            IPointEvaluator<T> evaluator, 
            bool isClass,
            bool isObservable)
        {
            // This iterator is lazy like the others. The generation is read when enumeration
            // starts.
            if (series == null) yield break;

            var tracker = GetTracker(series);
            var gci = tracker.Gci;

            var yAxis = series.Model.Chart.AxisY[series.ScalesYAt];

            //for performance storing limits should be faster than getting chart.AxisY[x].Min/Max properties
            var minY = double.IsNaN(yAxis.MinValue - yAxis.S) ? double.MinValue : yAxis.MinValue - yAxis.S;
            // The Y range is widened by S on each side, and an unset bound opens that side
            // completely.
            var maxY = double.IsNaN(yAxis.MaxValue + yAxis.S) ? double.MaxValue : yAxis.MaxValue + yAxis.S;

            var chartPoint = new ChartPoint();

            var j = -1;

            foreach (var gparam in this)
            {
                j++;

                // Only IObservableChartPoint items are hooked here. PropertyChanged is not
                // subscribed on this path.
                if (isObservable)
                {
                    var obGeared = gparam as IObservableChartPoint;
                    if (obGeared != null)
                    {
                        obGeared.PointChanged -= Geared_PointChanged;
                        obGeared.PointChanged += Geared_PointChanged;
                    }
                }

                evaluator.Evaluate(j, gparam, chartPoint);

                if (chartPoint.Y < minY || chartPoint.Y > maxY) continue; //continue because we might have other geared values with y values inside the range

                // Items in view are cached by position for value types and by instance for
                // reference types, then stamped with the current generation.
                var c1 = GetObservedChartPoint(isClass, tracker, j, gparam);
                c1.Gci = gci;
                c1.Instance = gparam;
                c1.Key = j;
                c1.SeriesView = series;

                evaluator.Evaluate(j, gparam, c1);

                yield return c1;
            }
        }

        private IPointEvaluator<T> GetEvaluator(ISeriesView view)
        {
            // A null view or a missing SeriesCollection gives no evaluator. The callers then
            // return early or compute nothing.
            if (view == null) return null;
            if (view.Model.SeriesCollection == null) return null;

            // The series' own configuration wins over the collection's. A configuration for a
            // different type fails the as-cast and falls through to the default.
            var evaluator = (view.Configuration ?? view.Model.SeriesCollection.Configuration) as IPointEvaluator<T>;

            if (evaluator != null) return evaluator;

            // The global configuration for T and the series orientation is looked up once and
            // cached in DefaultConfiguration.
            return DefaultConfiguration =
                DefaultConfiguration ??
                (ChartCore.Configurations.GetConfig<T>(view.Model.SeriesOrientation) as IPointEvaluator<T>);
        }

        private void Geared_PointChanged()
        {
            // A change to any single item makes the chart of every tracked series update. Unlike
            // OnNoisyCollectionChanged, there is no null check on the views here.
            Trackers.Keys.ForEach(x => x.Model.Chart.Updater.Run(false, false));
        }

        private void GearedOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Trackers.Keys.ForEach(x => x.Model.Chart.Updater.Run(false, false));
        }

        private IEnumerable<ChartPoint> GetAllPoints(ISeriesView view)
        {
            var tracker = GetTracker(view);

            // The query is lazy and re-evaluates CanRemove on enumeration. CollectGarbage
            // materializes it before removing anything.
            return tracker.Indexed.Values.Where(x => CanRemove(x, tracker))
                .Concat(tracker.Referenced.Values.Where(x => CanRemove(x, tracker)));
        }

        /// <summary>
        /// Removes any limit
        /// </summary>
        public void RemoveLimits()
        {
            // Only the flag changes. The forced limits stay in the trackers until the next
            // Initialize recomputes them.
            EvaluatesLimits = true;
        }

        /// <summary>
        /// Forces the collection to use the specified limits
        /// </summary>
        /// <param name="view">view to change limits</param>
        /// <param name="xMin">min x</param>
        /// <param name="xMax">max x</param>
        /// <param name="yMin">min y</param>
        /// <param name="yMax">max y</param>
        /// <param name="wMin">min weigth</param>
        /// <param name="wMax">max weigth</param>
        public void SetLimits(ISeriesView view, double xMin, double xMax, double yMin, double yMax, double wMin = 0,
            double wMax = 0)
        {
            // Only this view's tracker receives the limits, but the collection-wide flag below
            // also stops Initialize from recomputing the limits of other series. The weight range
            // defaults to 0..0.
            var state = GetTracker(view);

            state.XLimit = new CoreLimit(xMin, xMax);
            state.YLimit = new CoreLimit(yMin, yMax);
            state.WLimit = new CoreLimit(wMin, wMax);

            EvaluatesLimits = false;
        }

        private static ChartPoint GetHoverableChartPoint(Chart chart, Point point)
        {
            // GetPoints is called on the values of every series. For geared values this reruns the
            // reducers on each processed mouse move. The first point whose ValidArea strictly
            // contains the position wins, so a position exactly on a border misses.
            return chart
                .ActualSeries.SelectMany(s => s.Values.GetPoints(s))
                .FirstOrDefault(c =>
                    c.View != null &&
                    c.View.ValidArea.Left < point.X &&
                    c.View.ValidArea.Left + c.View.ValidArea.Width > point.X &&
                    c.View.ValidArea.Top < point.Y &&
                    c.View.ValidArea.Top + c.View.ValidArea.Height > point.Y);

        }

        private static void HoverCurrentPoint(ChartPoint hoverableChartPoint, Chart viewer)
        {
            // Stopping the timer that LeavePreviousPoint restarts keeps it from acting while a
            // point is under the mouse.
            viewer.TooltipTimeoutTimer.Stop();

            if (hoverableChartPoint != null)
            {
                if (viewer.Hoverable)
                {
                    hoverableChartPoint.View.OnHover(hoverableChartPoint);
                }

                if (viewer.DataTooltip != null)
                {
                    // On the first hover the tooltip gets a transparent popup placed relative to
                    // the chart. Later hovers reuse that popup.
                    if (viewer.DataTooltip.Parent == null)
                    {
                        Panel.SetZIndex(viewer.DataTooltip, int.MaxValue);

                        var popup = new System.Windows.Controls.Primitives.Popup
                        {
                            AllowsTransparency = true,
                            Placement = System.Windows.Controls.Primitives.PlacementMode.RelativePoint
                        };

                        viewer.TooltipContainer = popup;
                        viewer.AddToView(viewer.TooltipContainer);

                        viewer.TooltipContainer.Child = viewer.DataTooltip;

                        Canvas.SetTop(viewer.DataTooltip, 0);
                        Canvas.SetLeft(viewer.DataTooltip, 0);
                    }

                    // A tooltip that does not implement IChartTooltip throws here, after the popup
                    // has already been created.
                    var chartTooltip = viewer.DataTooltip as IChartTooltip;
                    if (chartTooltip == null)
                        throw new LiveChartsException(
                            "The current tooltip is not valid, ensure it implements IChartsTooltip");

                    // When no selection mode is set, the hovered series' preferred mode is used,
                    // and it stays set for later hovers.
                    if (!chartTooltip.SelectionMode.HasValue)
                        chartTooltip.SelectionMode = hoverableChartPoint.SeriesView.Model.PreferredSelectionMode;

                    //this will call tooltip function
                    var data = ChartFunctions.GetTooltipData(hoverableChartPoint, viewer.Model, chartTooltip.SelectionMode.Value);
                    // Each point in the tooltip gets its series' look. A series without a
                    // geometry, such as one whose markers a line reducer hid, shows a short
                    // horizontal segment. IFondeable series use PointForeground, except the
                    // stacked area kinds, which use Fill.
                    chartTooltip.Data = new TooltipData()
                    {
                        XFormatter = data.XFormatter,
                        YFormatter = data.YFormatter,
                        SharedValue = data.Shares,
                        SelectionMode = chartTooltip.SelectionMode ?? TooltipSelectionMode.OnlySender,
                        Points =
                            data.Points.Select(p => new DataPointViewModel
                            {
                                ChartPoint = p,
                                Series = new SeriesViewModel
                                {
                                    PointGeometry = ((Series)p.SeriesView).PointGeometry ?? Geometry.Parse("M0,0 L1,0"),
                                    Fill = 
                                        !(p.SeriesView is IFondeable) ||
                                        p.SeriesView is IVerticalStackedAreaSeriesView ||
                                        p.SeriesView is IStackedAreaSeriesView
                                            ? ((Series)p.SeriesView).Fill
                                            : ((IFondeable)p.SeriesView).PointForeground,
                                    Stroke = ((Series) p.SeriesView).Stroke,
                                    StrokeThickness = ((Series) p.SeriesView).StrokeThickness,
                                    Title = ((Series) p.SeriesView).Title
                                }
                            }).ToList()
                    };

                    // The popup is opened and laid out before the position is computed.
                    viewer.TooltipContainer.IsOpen = true;
                    viewer.DataTooltip.UpdateLayout();

                    var pos = viewer.GetTooltipPosition(hoverableChartPoint);

                    // The position is translated by the draw margin's Left and Top on its canvas.
                    pos = new Point(Canvas.GetLeft(viewer.DrawMargin) + pos.X, Canvas.GetTop(viewer.DrawMargin) + pos.Y);

                    // With animations disabled the offsets are set at once. Otherwise they animate
                    // over 200 ms.
                    if (viewer.DisableAnimations)
                    {
                        viewer.TooltipContainer.VerticalOffset = pos.Y;
                        viewer.TooltipContainer.HorizontalOffset = pos.X;
                    }
                    else
                    {
                        viewer.TooltipContainer.BeginAnimation(
                            System.Windows.Controls.Primitives.Popup.VerticalOffsetProperty,
                            new System.Windows.Media.Animation.DoubleAnimation(pos.Y,
                                TimeSpan.FromMilliseconds(200)));
                        viewer.TooltipContainer.BeginAnimation(
                            System.Windows.Controls.Primitives.Popup.HorizontalOffsetProperty,
                            new System.Windows.Media.Animation.DoubleAnimation(pos.X,
                                TimeSpan.FromMilliseconds(200)));
                    }
                }

                // The chart's data-hover is raised with the point as both arguments.
                viewer.OnDataHover(hoverableChartPoint, hoverableChartPoint);
            }
        }

        private static void LeavePreviousPoint(ChartPoint previousPoint, Chart viewer)
        {
            viewer.TooltipTimeoutTimer.Stop();
            // Restarting the timer begins a fresh timeout from this leave.
            viewer.TooltipTimeoutTimer.Start();

            // The hover-leave visual runs only on hoverable charts. Otherwise the timer restart is
            // the only effect.
            if (previousPoint != null && viewer.Hoverable)
            {
                previousPoint.View.OnHoverLeave(previousPoint);
            }
        }

        private static bool CanRemove(ChartPoint point, PointTracker state)
        {
            // A point is removable when its stamp is older than the tracker's, for example 4
            // against 5, or when its X or Y is NaN, even if the stamp is current.
            return point.Gci < state.Gci ||
                   double.IsNaN(point.X) || double.IsNaN(point.Y);
        }

        /// <summary>
        /// Points are cached per tracker: by index for value types, by instance for reference
        /// types, so a converted point is reused across redraws.
        /// </summary>
        private static ChartPoint GetObservedChartPoint(
                bool isClass, PointTracker state, int index, T gparam)
        {
            ChartPoint c;
            if (!isClass)
            {
                // Value-type items are keyed by position, so after an insert a cached point is
                // reused for whatever item now sits at that index. Callers always evaluate it
                // again.
                if (state.Indexed.TryGetValue(index, out c)) return c;
                c = new ChartPoint { Instance = gparam, Key = index };
                state.Indexed[index] = c;
            }
            else
            {
                // Reference-type items are keyed by instance, so an instance that occurs twice
                // shares one cached point, whose Key is the position of the last occurrence
                // evaluated.
                if (state.Referenced.TryGetValue(gparam, out c)) return c;
                c = new ChartPoint { Instance = gparam, Key = index };
                state.Referenced[gparam] = c;
            }
            return c;
        }
    }
}
