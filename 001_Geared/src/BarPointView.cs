/*
 * Draws one column bar as a rectangle shape and places its optional data label. The rectangle's
 * outline figure goes into the stroke geometry shared by the whole GColumnSeries, so every bar of
 * the series adds one figure to a single path. On its first call a bar is drawn flat on
 * ZeroReference and then resized in the same call, so with animations on it grows out of the zero
 * line. RemoveFromView takes the label off the chart and the outline out of the shared geometry.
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

internal class BarPointView : PointView, IChartPointView, IRectanglePointView
{
	/// <summary>
	/// Must be set through SetRectangleShape before DrawOrMove or RemoveFromView runs; both call it
	/// without a null check.
	/// </summary>
	private RectangleShape rectangleShape;

	private BarLabelPosition labelPosition;

	private RotateTransform labelRotation;

	/// <summary>
	/// Captured on the first draw; it stays null for a bar never drawn, and RemoveFromView then
	/// skips removing the outline.
	/// </summary>
	private PathGeometry strokeGeometry;

	public CoreRectangle Data { get; set; }

	public double ZeroReference { get; set; }

	public RectangleShape GetRectangleShape() => rectangleShape;

	public void SetRectangleShape(RectangleShape value)
	{
		rectangleShape = value;
	}

	public BarLabelPosition GetLabelPosition() => labelPosition;

	public void SetLabelPosition(BarLabelPosition value)
	{
		labelPosition = value;
	}

	public RotateTransform GetLabelRotation() => labelRotation;

	public void SetLabelRotation(RotateTransform value)
	{
		labelRotation = value;
	}

	public override void DrawOrMove(ChartPoint previousDrawn, ChartPoint current, int index, ChartCore chart)
	{
		base.ValidArea = new CoreRectangle(Data.Left, Data.Top, Data.Width, Data.Height);
		if (base.IsNew)
		{
			// Example: Data.Top 40, Height 60 and ZeroReference 100 start the bar as a flat line
			// at y 100, which the update below stretches to span 40 to 100.
			GetRectangleShape().SetOrigin(new Point(Data.Left, ZeroReference));
			GetRectangleShape().SetWidth(Data.Width);
			GetRectangleShape().SetHeight(0.0);
			GetRectangleShape().DrawRectangle(false, TimeSpan.Zero);
			strokeGeometry = (PathGeometry)((GColumnSeries)current.SeriesView).ShapesStroke.Path.Data;
			strokeGeometry.Figures.Add(GetRectangleShape().GetOutline());
			if (base.DataLabel != null)
			{
				Canvas.SetTop(base.DataLabel, ZeroReference);
				Canvas.SetLeft(base.DataLabel, current.ChartLocation.X);
			}
		}

		Func<double> getLabelTop = delegate
		{
			double top;
			if (GetLabelPosition() == BarLabelPosition.Merged)
			{
				if (GetLabelRotation() == null)
				{
					SetLabelRotation(new RotateTransform(270.0));
				}

				base.DataLabel.RenderTransform = GetLabelRotation();
				// The label is rotated 270 degrees, so its width runs vertically, and half of that
				// width is added to the bar's middle. Example: Top 40, Height 60, ActualWidth 30
				// gives 40 + 30 + 15 = 85.
				top = Data.Top + Data.Height / 2.0 + base.DataLabel.ActualWidth * 0.5;
			}
			else if (ZeroReference > Data.Top)
			{
				// The bar rises above the zero line, so the label sits just above it, or at the
				// bar's top edge when that would put it above 0.
				top = Data.Top - base.DataLabel.ActualHeight;
				if (top < 0.0)
				{
					top = Data.Top;
				}
			}
			else
			{
				// The bar hangs below the zero line, so the label sits under its bottom, and moves
				// up by its own height if it would pass the draw margin.
				top = Data.Top + Data.Height;
				if (top + base.DataLabel.ActualHeight > chart.DrawMargin.Height)
				{
					top -= base.DataLabel.ActualHeight;
				}
			}
			return top;
		};
		Func<double> getLabelLeft = delegate
		{
			double left;
			if (GetLabelPosition() == BarLabelPosition.Merged)
			{
				// Once rotated, the label's height is its horizontal extent, so that is the value
				// halved.
				left = Data.Left + Data.Width / 2.0 - base.DataLabel.ActualHeight / 2.0;
			}
			else
			{
				left = Data.Left + Data.Width / 2.0 - base.DataLabel.ActualWidth / 2.0;
				if (left < 0.0)
				{
					left = 2.0;
				}

				// A left edge past 0 snaps to 2 first. On a right overflow the label shifts so its
				// right edge ends 2 inside. Example: left 480, width 40, margin 510 gives 480 - 12
				// = 468.
				if (left + base.DataLabel.ActualWidth > chart.DrawMargin.Width)
				{
					left -= left + base.DataLabel.ActualWidth - chart.DrawMargin.Width + 2.0;
				}
			}
			return left;
		};
		GetRectangleShape().SetWidth(Data.Width);
		GetRectangleShape().SetHeight(Data.Height);
		GetRectangleShape().SetOrigin(new Point(Data.Left, Data.Top));
		if (chart.View.DisableAnimations)
		{
			GetRectangleShape().DrawRectangle(false, TimeSpan.Zero);
			if (base.DataLabel != null)
			{
				// Layout runs first so ActualWidth and ActualHeight are measured. Clearing the
				// animations lets the set values show, since a held animation value overrides
				// them.
				base.DataLabel.UpdateLayout();
				base.DataLabel.BeginAnimation(Canvas.LeftProperty, null);
				base.DataLabel.BeginAnimation(Canvas.TopProperty, null);
				Canvas.SetTop(base.DataLabel, getLabelTop());
				Canvas.SetLeft(base.DataLabel, getLabelLeft());
			}
		}
		else
		{
			TimeSpan animationsSpeed = chart.View.AnimationsSpeed;
			if (base.DataLabel != null)
			{
				base.DataLabel.UpdateLayout();
				base.DataLabel.BeginAnimation(Canvas.LeftProperty, new DoubleAnimation(getLabelLeft(), animationsSpeed));
				base.DataLabel.BeginAnimation(Canvas.TopProperty, new DoubleAnimation(getLabelTop(), animationsSpeed));
			}

			GetRectangleShape().DrawRectangle(true, animationsSpeed);
		}
	}

	public override void RemoveFromView(ChartCore chart)
	{
		chart.View.RemoveFromDrawMargin(base.DataLabel);
		if (strokeGeometry != null)
		{
			strokeGeometry.Figures.Remove(GetRectangleShape().GetOutline());
		}
	}

	public override void OnHover(ChartPoint point)
	{
	}

	public override void OnHoverLeave(ChartPoint point)
	{
	}
}
