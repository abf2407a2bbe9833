/*
 * Builds GraphicsPath outlines for rounded rectangles, rectangles rounded on one side, and tabs,
 * and draws or fills the rounded rectangle and tab shapes with a Graphics. Each builder makes a
 * box one diameter square, moves it to each corner in turn and adds a quarter arc there. GDI+
 * measures angles clockwise from the positive x-axis because y grows downward, and it joins
 * consecutive segments of a figure with straight lines, so only the corners need explicit arcs
 * before CloseFigure. A radius of 0 gives a plain rectangle. The Draw and Fill helpers check their
 * arguments, build the path and dispose it after use.
 */
#region Usings

using Lanrotor.Common.Validation;
using System.Drawing;
using System.Drawing.Drawing2D;

#endregion

namespace vsmPanel.Presentation.WindowsForms.Extensions
{
    public static class GraphicsExtensions
    {
        /// <summary>
        /// Worked example: bounds (10, 20, 100, 50) and radius 5 give 10 by 10 arc boxes at (10,
        /// 20), (100, 20), (100, 60) and (10, 60), since Right is 110 and Bottom is 70; the arcs
        /// are traced clockwise from the top-left corner. Static and not an extension, this is the
        /// builder used by DrawRoundedRectangle and FillRoundedRectangle.
        /// </summary>
        public static GraphicsPath RoundedRect(Rectangle bounds, int radius)
        {
            var diameter = radius * 2;
            Size size = new Size(diameter, diameter);
            var arc = new Rectangle(bounds.Location, size);
            var path = new GraphicsPath();

            // The rectangle case returns before CloseFigure; AddRectangle adds an already closed
            // figure.
            if (radius == 0)
            {
                path.AddRectangle(bounds);
                return path;
            }

            // top left arc 
            path.AddArc(arc, 180, 90);

            // top right arc
            arc.X = bounds.Right - diameter;
            path.AddArc(arc, 270, 90);

            // bottom right arc
            arc.Y = bounds.Bottom - diameter;
            path.AddArc(arc, 0, 90);

            // bottom left arc
            arc.X = bounds.Left;
            path.AddArc(arc, 90, 90);

            path.CloseFigure();
            return path;
        }

        /// <summary>
        /// The graphics parameter is not read. The method builds the same corner arcs as
        /// RoundedRect, but only on roundedSide, and then adds one straight line along the opposite
        /// side.
        /// </summary>
        public static GraphicsPath HalfRoundedRect(this Graphics graphics, Rectangle bounds, int radius, Side roundedSide)
        {
            var diameter = radius * 2;
            Size size = new Size(diameter, diameter);
            var arc = new Rectangle(bounds.Location, size);
            var path = new GraphicsPath();

            if (radius == 0)
            {
                path.AddRectangle(bounds);
                return path;
            }

            switch (roundedSide)
            {
                case Side.Top:
                    // top left arc 
                    path.AddArc(arc, 180, 90);

                    // top right arc
                    arc.X = bounds.Right - diameter;
                    path.AddArc(arc, 270, 90);

                    // Example for Top: after the top-right arc ends at (Right, Top + radius), the
                    // path joins straight down to (Right, Bottom), the line runs to (Left,
                    // Bottom), and CloseFigure returns to (Left, Top + radius), where the first
                    // arc began.
                    path.AddLine(new Point(bounds.Right, bounds.Bottom), new Point(bounds.Left, bounds.Bottom));
                    break;

                case Side.Right:
                    // top right arc
                    arc.X = bounds.Right - diameter;
                    path.AddArc(arc, 270, 90);

                    // bottom right arc
                    arc.Y = bounds.Bottom - diameter;
                    path.AddArc(arc, 0, 90);

                    path.AddLine(new Point(bounds.Left, bounds.Bottom), new Point(bounds.Left, bounds.Top));
                    break;

                case Side.Bottom:
                    // bottom right arc
                    arc.X = bounds.Right - diameter;
                    arc.Y = bounds.Bottom - diameter;
                    path.AddArc(arc, 0, 90);

                    // bottom left arc
                    arc.X = bounds.Left;
                    path.AddArc(arc, 90, 90);

                    path.AddLine(new Point(bounds.Left, bounds.Top), new Point(bounds.Right, bounds.Top));
                    break;

                case Side.Left:
                    // bottom left arc
                    arc.X = bounds.Left;
                    arc.Y = bounds.Bottom - diameter;
                    path.AddArc(arc, 90, 90);

                    // top left arc 
                    arc.Y = bounds.Top;
                    path.AddArc(arc, 180, 90);

                    path.AddLine(new Point(bounds.Right, bounds.Top), new Point(bounds.Right, bounds.Bottom));
                    break;
            }

            path.CloseFigure();
            return path;
        }
        /// <summary>
        /// Same geometry as RoundedRect, exposed as an extension; the graphics parameter is not
        /// read.
        /// </summary>
        public static GraphicsPath RoundedRectangle(this Graphics graphics, Rectangle bounds, int radius)
        {
            var diameter = radius * 2;
            Size size = new Size(diameter, diameter);
            var arc = new Rectangle(bounds.Location, size);
            var path = new GraphicsPath();

            if (radius == 0)
            {
                path.AddRectangle(bounds);
                return path;
            }

            // top left arc 
            path.AddArc(arc, 180, 90);

            // top right arc
            arc.X = bounds.Right - diameter;
            path.AddArc(arc, 270, 90);

            // bottom right arc
            arc.Y = bounds.Bottom - diameter;
            path.AddArc(arc, 0, 90);

            // bottom left arc
            arc.X = bounds.Left;
            path.AddArc(arc, 90, 90);

            path.CloseFigure();
            return path;
        }
        /// <summary>
        /// Builds a tab whose base corners flare outward and whose top corners are rounded inward,
        /// with each side inset by radius. Example with bounds (0, 0, 100, 30) and radius 5: the
        /// base arc runs from (0, 29) to (5, 24), the top corners span (5, 5) to (10, 0) and (90,
        /// 0) to (95, 5), and the last arc ends at (100, 29), so the base lies one pixel above
        /// Bottom.
        /// </summary>
        public static GraphicsPath TopTab(this Graphics graphics, Rectangle bounds, int radius)
        {
            var diameter = radius * 2;
            Size size = new Size(diameter, diameter);
            var arc = new Rectangle(bounds.Location, size);
            var path = new GraphicsPath();

            if (radius == 0)
            {
                path.AddRectangle(bounds);
                return path;
            }

            // bottom left arc
            arc.X = bounds.Left - radius;
            arc.Y = bounds.Bottom - diameter - 1;
            // The negative sweep traces the arc counterclockwise, curving outward instead of
            // inward.
            path.AddArc(arc, 90, -90);

            // top left arc 
            arc.X = bounds.X - radius + diameter;
            arc.Y = bounds.Y;
            path.AddArc(arc, 180, 90);

            // top right arc
            arc.X = bounds.Right - radius - diameter;
            arc.Y = bounds.Top;
            path.AddArc(arc, 270, 90);

            // bottom right arc
            arc.X = bounds.Right - radius;
            arc.Y = bounds.Bottom - diameter - 1;
            path.AddArc(arc, 180, -90);

            path.CloseFigure();
            return path;
        }
        /// <summary>
        /// Mirror of TopTab, with the flare along the top edge. Example with bounds (0, 0, 100, 30)
        /// and radius 5: the path starts at (0, 1), curves to (5, 6), rounds down to (10, 30), runs
        /// along the bottom to (90, 30), rounds up to (95, 25) and ends flaring out at (100, 1).
        /// The bottom lies on Bottom, while the top sits one pixel below Top.
        /// </summary>
        public static GraphicsPath BottomTab(this Graphics graphics, Rectangle bounds, int radius)
        {
            var diameter = radius * 2;
            Size size = new Size(diameter, diameter);
            var arc = new Rectangle(bounds.Location, size);
            var path = new GraphicsPath();

            if (radius == 0)
            {
                path.AddRectangle(bounds);
                return path;
            }
            // top left arc
            arc.X = bounds.X - radius;
            arc.Y = bounds.Y + 1;
            path.AddArc(arc, 270, 90);

            // bottom left arc
            arc.X = bounds.Left + diameter - radius;
            arc.Y = bounds.Bottom - diameter;
            path.AddArc(arc, 180, -90);

            // bottom right arc
            arc.X = bounds.Right - diameter - radius;
            path.AddArc(arc, 90, -90);

            // top right arc 
            arc.X = bounds.Right - radius;
            arc.Y = bounds.Top + 1;
            path.AddArc(arc, 180, 90);

            path.CloseFigure();
            return path;
        }
        public static void DrawRoundedRectangle(this Graphics graphics, Pen pen, Rectangle bounds, int cornerRadius)
        {
            Contract.ArgumentNotNull(graphics, nameof(graphics));
            Contract.ArgumentNotNull(pen, nameof(pen));
            // The using block disposes the temporary path once it has been drawn; a cornerRadius
            // of 0 draws a plain rectangle.
            using (var path = RoundedRect(bounds, cornerRadius))
            {
                graphics.DrawPath(pen, path);
            }
        }

        public static void FillRoundedRectangle(this Graphics graphics, Brush brush, Rectangle bounds, int cornerRadius)
        {
            Contract.ArgumentNotNull(graphics, nameof(graphics));
            Contract.ArgumentNotNull(brush, nameof(brush));
            using (var path = RoundedRect(bounds, cornerRadius))
            {
                graphics.FillPath(brush, path);
            }
        }

        public static void DrawBottomTab(this Graphics graphics, Pen pen, Rectangle bounds, int cornerRadius)
        {
            Contract.ArgumentNotNull(graphics, nameof(graphics));
            Contract.ArgumentNotNull(pen, nameof(pen));
            using (var path = graphics.BottomTab(bounds, cornerRadius))
            {
                graphics.DrawPath(pen, path);
            }
        }

        public static void FillBottomTab(this Graphics graphics, Brush brush, Rectangle bounds, int cornerRadius)
        {
            Contract.ArgumentNotNull(graphics, nameof(graphics));
            Contract.ArgumentNotNull(brush, nameof(brush));
            using (var path = BottomTab(graphics, bounds, cornerRadius))
            {
                graphics.FillPath(brush, path);
            }
        }

        public static void DrawTopTab(this Graphics graphics, Pen pen, Rectangle bounds, int cornerRadius)
        {
            Contract.ArgumentNotNull(graphics, nameof(graphics));
            Contract.ArgumentNotNull(pen, nameof(pen));
            using (var path = TopTab(graphics, bounds, cornerRadius))
            {
                graphics.DrawPath(pen, path);
            }
        }

        public static void FillTopTab(this Graphics graphics, Brush brush, Rectangle bounds, int cornerRadius)
        {
            Contract.ArgumentNotNull(graphics, nameof(graphics));
            Contract.ArgumentNotNull(brush, nameof(brush));
            using (var path = TopTab(graphics, bounds, cornerRadius))
            {
                graphics.FillPath(brush, path);
            }
        }
        /// <summary>
        /// Selects the rounded side for HalfRoundedRect.
        /// </summary>
        public enum Side { Top, Left, Right, Bottom };
    }
}
