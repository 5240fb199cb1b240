/*
 * Double-precision point, size and rectangle values for model coordinates, with an explicit
 * narrowing cast from PointD to the float-based PointF. SizeD and RectangleD are fixed once
 * constructed, while PointD's coordinates stay settable.
 */
using System.Drawing;

namespace alvinor
{
    /// <summary>
    /// A point in model units, in double precision.
    /// </summary>
    public struct PointD
    {
        /// <summary>
        /// Chaining to this() assigns the auto-property backing fields first, which C# requires
        /// before a struct constructor can set them.
        /// </summary>
        public PointD(double x, double y) : this()
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }

        public static explicit operator PointF(PointD pt)
        {
            // The explicit cast rounds each coordinate to float, so precision can be lost.
            return new PointF((float)pt.X, (float)pt.Y);
        }
    }

    public struct SizeD
    {
        public SizeD(double width, double height) : this()
        {
            Width = width;
            Height = height;
        }

        public double Width { get; private set; }
        public double Height { get; private set; }
    }

    /// <summary>
    /// A rectangle in model terms: Y is the top edge and the height runs downward from it.
    /// </summary>
    public struct RectangleD
    {
        public RectangleD(double x, double y, double width, double height) : this()
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; private set; }
        public double Y { get; private set; }
        public double Width { get; private set; }
        public double Height { get; private set; }

        public double Top { get { return Y; } }
        /// <summary>
        /// Y increases upward here, so the bottom lies below the top: Y 10 with Height 4 gives
        /// Bottom 6.
        /// </summary>
        public double Bottom { get { return Y - Height; } }
        public double Right { get { return X + Width; } }
        public PointD Location { get { return new PointD(X, Y); } }
        /// <summary>
        /// Zero or negative Width or Height counts as empty.
        /// </summary>
        public bool IsEmpty { get { return Width <= 0 || Height <= 0; } }
    }
}
