/*
 * Draws one OHLC point through an OhlcFigureSet and files its three figures into one of two
 * geometries of the GOhlcSeries: AltShapesStroke when Open <= Close, ShapesStroke otherwise. The
 * first call collapses the figures onto StartReference and captures both geometries, then sets the
 * real coordinates, so with animations on the tick unfolds from there. Later calls move the
 * figures between geometries only when the open/close direction flips. The label is centred on the
 * chart location and clamped to the draw margin.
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

internal class OhlcPointView : PointView, IOhlcPointView, IChartPointView
{
	/// <summary>
	/// Index 0 holds increasing ticks and index 1 decreasing ones. It is null until the first
	/// DrawOrMove, so RemoveFromView expects a draw to have run first.
	/// </summary>
	private PathGeometry[] geometries;

	/// <summary>
	/// Must be set before the first draw; DrawOrMove and RemoveFromView use it without a null
	/// check.
	/// </summary>
	private OhlcFigureSet figureSet;

	private bool drawnAsIncreasing;

	public double Open { get; set; }

	public double High { get; set; }

	public double Close { get; set; }

	public double Low { get; set; }

	public double Width { get; set; }

	public double Left { get; set; }

	public double StartReference { get; set; }

	public OhlcFigureSet GetFigureSet() => figureSet;

	public void SetFigureSet(OhlcFigureSet value)
	{
		figureSet = value;
	}

	public override void DrawOrMove(ChartPoint previousDrawn, ChartPoint current, int index, ChartCore chart)
	{
		base.ValidArea = new CoreRectangle(Left, High, Width, Math.Abs(High - Low));
		if (base.IsNew)
		{
			GetFigureSet().SetHighY(StartReference);
			GetFigureSet().SetOpenY(StartReference);
			GetFigureSet().SetCloseY(StartReference);
			GetFigureSet().SetLowY(StartReference);
			GetFigureSet().SetLeft(Left);
			GetFigureSet().SetWidth(Width);
			// Builds the figures at the collapsed position so that GetFigures returns real
			// instances before they are added.
			GetFigureSet().UpdateFigures(animate: false, TimeSpan.Zero);
			geometries = new PathGeometry[2]
			{
				(PathGeometry)((GOhlcSeries)current.SeriesView).AltShapesStroke.Path.Data,
				(PathGeometry)((GOhlcSeries)current.SeriesView).ShapesStroke.Path.Data
			};
			if (base.DataLabel != null)
			{
				Canvas.SetTop(base.DataLabel, current.ChartLocation.Y);
				Canvas.SetLeft(base.DataLabel, current.ChartLocation.X);
			}

			if (Open <= Close)
			{
				PathFigure[] figures = GetFigureSet().GetFigures();
				foreach (PathFigure figure in figures)
				{
					geometries[0].Figures.Add(figure);
				}
			}
			else
			{
				PathFigure[] figures = GetFigureSet().GetFigures();
				foreach (PathFigure figure in figures)
				{
					geometries[1].Figures.Add(figure);
				}
			}

			drawnAsIncreasing = Open <= Close;
		}

		GetFigureSet().SetWidth(Width);
		GetFigureSet().SetLeft(Left);
		// Open, High, Close and Low are passed straight through as y coordinates.
		GetFigureSet().SetOpenY(Open);
		GetFigureSet().SetHighY(High);
		GetFigureSet().SetCloseY(Close);
		GetFigureSet().SetLowY(Low);
		// The figures are removed from both geometries and then added to the target one, so each
		// figure ends up exactly once, whichever geometry held it.
		if (drawnAsIncreasing != (Open <= Close))
		{
			if (Open <= Close)
			{
				PathFigure[] figures = GetFigureSet().GetFigures();
				foreach (PathFigure figure in figures)
				{
					geometries[0].Figures.Remove(figure);
					geometries[1].Figures.Remove(figure);
					geometries[0].Figures.Add(figure);
				}
			}
			else
			{
				PathFigure[] figures = GetFigureSet().GetFigures();
				foreach (PathFigure figure in figures)
				{
					geometries[0].Figures.Remove(figure);
					geometries[1].Figures.Remove(figure);
					geometries[1].Figures.Add(figure);
				}
			}

			drawnAsIncreasing = Open <= Close;
		}

		if (chart.View.DisableAnimations)
		{
			GetFigureSet().UpdateFigures(animate: false, TimeSpan.Zero);
			if (base.DataLabel != null)
			{
				// Layout runs first so ActualWidth and ActualHeight are current. Clearing the
				// label animations lets the set values show instead of a held animated value.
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

			// Both the label and the figures animate from wherever they currently are, even in the
			// middle of an earlier animation.
			GetFigureSet().UpdateFigures(animate: true, animationsSpeed);
		}
	}

	public override void RemoveFromView(ChartCore chart)
	{
		PathFigure[] figures = GetFigureSet().GetFigures();
		foreach (PathFigure figure in figures)
		{
			foreach (PathGeometry pathGeometry in geometries)
			{
				pathGeometry.Figures.Remove(figure);
			}
		}

		chart.View.RemoveFromDrawMargin(base.DataLabel);
	}

	protected double ClampLabelLeft(double value, ChartCore chart)
	{
		// A label whose centre lies left of the canvas is moved wholly outside it. Example: value
		// -30, width 40 gives -10 < -0.1, so -40.
		if (value + base.DataLabel.ActualWidth * 0.5 < -0.1)
		{
			return 0.0 - base.DataLabel.ActualWidth;
		}
		if (value + base.DataLabel.ActualWidth > chart.DrawMargin.Width)
		{
			// Shifts the label left so its right edge ends 2 inside the margin; the floor at 0
			// below wins when the label is wider than the margin.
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
		// Example: value 190, height 20, margin 200 gives 210 > 200, so 190 - 12 = 178.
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
