/*
 * Draws one candlestick through a BarFigures set and keeps its figures in one of the GCandleSeries
 * paths. Without coloring rules, Paths[0] holds candles with Open <= Close and Paths[1] the
 * others; with rules, the figures go to the path whose index matches the first rule that holds. On
 * the first call the figures are collapsed onto StartReference, and the same call then moves them
 * to their real bounds. Each later call sets new bounds, moves the figures when the open/close
 * direction flips, draws, and centres the label on the point's chart location, clamped to the draw
 * margin.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using LiveCharts;
using LiveCharts.Charts;
using LiveCharts.Definitions.Points;
using LiveCharts.Dtos;
using LiveCharts.Geared;
using LiveCharts.Wpf.Points;

internal class CandlestickPointView : PointView, IOhlcPointView, IChartPointView
{
	private BarFigures figureSet;

	/// <summary>
	/// Records the direction the figures were filed under; an Open equal to Close counts as
	/// increasing.
	/// </summary>
	private bool drawnAsIncreasing;

	/// <summary>
	/// Set on each draw. While it is null, RemoveFromView does nothing, not even remove the label.
	/// </summary>
	private GCandleSeries series;

	public double Open { get; set; }

	public double High { get; set; }

	public double Close { get; set; }

	public double Low { get; set; }

	public double Width { get; set; }

	public double Left { get; set; }

	public double StartReference { get; set; }

	public BarFigures GetFigureSet() => figureSet;

	public void SetFigureSet(BarFigures value)
	{
		figureSet = value;
	}

	public override void DrawOrMove(ChartPoint previousDrawn, ChartPoint current, int index, ChartCore chart)
	{
		base.ValidArea = new CoreRectangle(Left, High, Width, Math.Abs(High - Low));
		series = (GCandleSeries)current.SeriesView;
		if (base.IsNew)
		{
			GetFigureSet().SetTopBound(StartReference);
			GetFigureSet().SetStartValue(StartReference);
			GetFigureSet().SetEndValue(StartReference);
			GetFigureSet().SetBottomBound(StartReference);
			GetFigureSet().SetOriginX(Left);
			GetFigureSet().SetBarWidth(Width);
			GetFigureSet().DrawBar(false, TimeSpan.Zero);
			if (base.DataLabel != null)
			{
				Canvas.SetTop(base.DataLabel, current.ChartLocation.Y);
				Canvas.SetLeft(base.DataLabel, current.ChartLocation.X);
			}

			if (series.ColoringRules == null)
			{
				if (Open <= Close)
				{
					PathFigure[] figures = GetFigureSet().GetFigures();
					foreach (PathFigure figure in figures)
					{
						((PathGeometry)series.Paths[0].Path.Data).Figures.Add(figure);
					}
				}
				else
				{
					PathFigure[] figures = GetFigureSet().GetFigures();
					foreach (PathFigure figure in figures)
					{
						((PathGeometry)series.Paths[1].Path.Data).Figures.Add(figure);
					}
				}
			}
			else
			{
				// Rule i sends the figures to Paths[i], so there must be at least as many paths as
				// rules. If no rule holds, the figures join no path.
				for (int i = 0; i < series.ColoringRules.Count; i++)
				{
					if (series.ColoringRules[i].Condition(current, previousDrawn))
					{
						PathFigureCollection target = ((PathGeometry)series.Paths[i].Path.Data).Figures;
						PathFigure[] figures = GetFigureSet().GetFigures();
						foreach (PathFigure figure in figures)
						{
							target.Add(figure);
						}

						break;
					}
				}
			}

			drawnAsIncreasing = Open <= Close;
		}

		GetFigureSet().SetBarWidth(Width);
		GetFigureSet().SetOriginX(Left);
		GetFigureSet().SetStartValue(Open);
		GetFigureSet().SetTopBound(High);
		GetFigureSet().SetEndValue(Close);
		GetFigureSet().SetBottomBound(Low);
		// Only a flip of direction moves the figures again; with coloring rules, that is also the
		// only time the rules are evaluated again.
		if (drawnAsIncreasing != (Open <= Close))
		{
			if (series.ColoringRules == null)
			{
				if (Open <= Close)
				{
					// Removing from both paths before adding means each figure ends up exactly
					// once, in Paths[0], whichever path held it.
					PathFigure[] figures = GetFigureSet().GetFigures();
					foreach (PathFigure figure in figures)
					{
						((PathGeometry)series.Paths[0].Path.Data).Figures.Remove(figure);
						((PathGeometry)series.Paths[1].Path.Data).Figures.Remove(figure);
						((PathGeometry)series.Paths[0].Path.Data).Figures.Add(figure);
					}
				}
				else
				{
					PathFigure[] figures = GetFigureSet().GetFigures();
					foreach (PathFigure figure in figures)
					{
						((PathGeometry)series.Paths[0].Path.Data).Figures.Remove(figure);
						((PathGeometry)series.Paths[1].Path.Data).Figures.Remove(figure);
						((PathGeometry)series.Paths[1].Path.Data).Figures.Add(figure);
					}
				}
			}
			else
			{
				for (int i = 0; i < series.ColoringRules.Count; i++)
				{
					if (series.ColoringRules[i].Condition(current, previousDrawn))
					{
						PathFigureCollection target = ((PathGeometry)series.Paths[i].Path.Data).Figures;
						PathFigure[] figures = GetFigureSet().GetFigures();
						foreach (PathFigure figure in figures)
						{
							// The figures are removed from every path, since which rule placed
							// them earlier is not recorded.
							foreach (SeriesLinePath path in series.Paths)
							{
								((PathGeometry)path.Path.Data).Figures.Remove(figure);
							}

							target.Add(figure);
						}

						break;
					}
				}
			}

			drawnAsIncreasing = Open <= Close;
		}

		if (chart.View.DisableAnimations)
		{
			GetFigureSet().DrawBar(false, TimeSpan.Zero);
			if (base.DataLabel != null)
			{
				// Layout runs first so the label's measured size is current, and the left and top
				// values centre it on the point. Clearing the animations lets the set values show.
				base.DataLabel.UpdateLayout();
				double left = ClampLabelLeft(current.ChartLocation.X - base.DataLabel.ActualWidth * 0.5, chart);
				double top = ClampLabelTop(current.ChartLocation.Y - base.DataLabel.ActualHeight * 0.5, chart);
				base.DataLabel.BeginAnimation(Canvas.LeftProperty, null);
				base.DataLabel.BeginAnimation(Canvas.TopProperty, null);
				Canvas.SetTop(base.DataLabel, top);
				Canvas.SetLeft(base.DataLabel, left);
			}
		}
		else
		{
			TimeSpan animationsSpeed = chart.View.AnimationsSpeed;
			if (base.DataLabel != null)
			{
				base.DataLabel.UpdateLayout();
				double left = ClampLabelLeft(current.ChartLocation.X - base.DataLabel.ActualWidth * 0.5, chart);
				double top = ClampLabelTop(current.ChartLocation.Y - base.DataLabel.ActualHeight * 0.5, chart);
				base.DataLabel.BeginAnimation(Canvas.LeftProperty, new DoubleAnimation(left, animationsSpeed));
				base.DataLabel.BeginAnimation(Canvas.TopProperty, new DoubleAnimation(top, animationsSpeed));
			}

			GetFigureSet().DrawBar(true, animationsSpeed);
		}
	}

	public override void RemoveFromView(ChartCore chart)
	{
		if (series != null)
		{
			PathFigure[] figures = GetFigureSet().GetFigures();
			foreach (PathFigure figure in figures)
			{
				foreach (SeriesLinePath path in series.Paths)
				{
					((PathGeometry)path.Path.Data).Figures.Remove(figure);
				}
			}

			chart.View.RemoveFromDrawMargin(base.DataLabel);
		}
	}

	protected double ClampLabelLeft(double value, ChartCore chart)
	{
		// When the label's centre lies left of the canvas, the label is put wholly outside at
		// minus its width. Example: value -30, width 40 gives -10 < -0.1, so -40.
		if (value + base.DataLabel.ActualWidth * 0.5 < -0.1)
		{
			return 0.0 - base.DataLabel.ActualWidth;
		}
		// On a right overflow the label shifts so its right edge ends 2 inside; then the left edge
		// is floored at 0. Example: value 180, width 40, margin 210 gives 180 - 12 = 168.
		if (value + base.DataLabel.ActualWidth > chart.DrawMargin.Width)
		{
			value -= value + base.DataLabel.ActualWidth - chart.DrawMargin.Width + 2.0;
		}
		if (value < 0.0)
		{
			value = 0.0;
		}
		return value;
	}

	protected double ClampLabelTop(double value, ChartCore chart)
	{
		// On a bottom overflow the label moves up so it ends 2 above the margin height; then the
		// top is floored at 0, which wins for a label taller than the margin. Example: 190, height
		// 20, margin 200 gives 178.
		if (value + base.DataLabel.ActualHeight > chart.DrawMargin.Height)
		{
			value -= value + base.DataLabel.ActualHeight - chart.DrawMargin.Height + 2.0;
		}
		if (value < 0.0)
		{
			value = 0.0;
		}
		return value;
	}
}
