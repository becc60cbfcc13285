using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace LiveCharts.Geared.Geometries
{
    /// <summary>
    /// A circle of <see cref="Diameter"/>, drawn as one figure of a shared path geometry: two half
    /// arcs from the left edge to the right edge and back.
    /// </summary>
    public class GeometryShape
    {
        private PathFigure figure;
        private ArcSegment upperHalf;
        private ArcSegment lowerHalf;

        public double Diameter { get; set; }

        /// <summary>
        /// Adds the figure to the geometry on the first call, then puts it at the centre.
        /// </summary>
        public void Draw(PathGeometry geometry, Point centre, bool animate, TimeSpan speed)
        {
            if (figure == null)
            {
                upperHalf = new ArcSegment { SweepDirection = SweepDirection.Clockwise };
                lowerHalf = new ArcSegment { SweepDirection = SweepDirection.Clockwise };
                figure = new PathFigure
                {
                    Segments = new PathSegmentCollection(2) { upperHalf, lowerHalf },
                    IsClosed = true
                };
                geometry.Figures.Add(figure);
            }

            var radius = Diameter / 2;
            upperHalf.Size = lowerHalf.Size = new Size(radius, radius);
            var left = new Point(centre.X - radius, centre.Y);
            var right = new Point(centre.X + radius, centre.Y);
            if (animate)
            {
                figure.BeginAnimation(PathFigure.StartPointProperty, new PointAnimation(left, speed));
                upperHalf.BeginAnimation(ArcSegment.PointProperty, new PointAnimation(right, speed));
                lowerHalf.BeginAnimation(ArcSegment.PointProperty, new PointAnimation(left, speed));
                return;
            }

            // Animations of an earlier animated call hold their end values over what is set below.
            figure.BeginAnimation(PathFigure.StartPointProperty, null);
            upperHalf.BeginAnimation(ArcSegment.PointProperty, null);
            lowerHalf.BeginAnimation(ArcSegment.PointProperty, null);
            figure.StartPoint = left;
            upperHalf.Point = right;
            lowerHalf.Point = left;
        }

        /// <summary>
        /// Takes the figure out of the geometry; a shape never drawn has nothing to take out.
        /// </summary>
        public void Erase(PathGeometry geometry)
        {
            if (geometry != null && figure != null) geometry.Figures.Remove(figure);
        }
    }
}
