// Stand-in for BimGisCad's geometry types, which no registry here serves: points, segments, lines,
// directions and right-handed placements in the plane and in space, with the members that the
// program calls.
using System;
using BimGisCad.Representation.Geometry;
using BimGisCad.Representation.Geometry.Elementary;

namespace BimGisCad.Representation.Geometry.Elementary
{
    public readonly record struct Point2(double X, double Y)
    {
        public static Point2 Create(double x, double y) => new Point2(x, y);

        /// <summary>
        /// True when the two points lie within tol of each other.
        /// </summary>
        public bool Coincident(Point2 other, double tol) => Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y)) <= tol;

        public static Point2 Centroid(System.Collections.Generic.IList<Point2> points)
        {
            double x = 0, y = 0;
            foreach (var p in points)
            {
                x += p.X;
                y += p.Y;
            }
            return new Point2(x / points.Count, y / points.Count);
        }

        public override string ToString() => FormattableString.Invariant($"{X} {Y}");
    }

    public readonly record struct Direction2(double X, double Y)
    {
        /// <summary>
        /// The unit direction at angle radians from the X axis, counter-clockwise.
        /// </summary>
        public static Direction2 Create(double angle) => new Direction2(Math.Cos(angle), Math.Sin(angle));

        /// <summary>
        /// The vector (x, y) scaled to the given length; callers take 1, a unit direction.
        /// </summary>
        public static Direction2 Create(double x, double y, double length)
        {
            double norm = Math.Sqrt(x * x + y * y) / length;
            return new Direction2(x / norm, y / norm);
        }

        public static Direction2 Create(Vector2 vector, double length) => Create(vector.X, vector.Y, length);

        /// <summary>
        /// True when the two directions are parallel, in the same or the opposite sense.
        /// </summary>
        public static bool AreCollinear(Direction2 a, Direction2 b) => Math.Abs(a.X * b.Y - a.Y * b.X) < 1e-9;
    }
}

namespace BimGisCad.Representation.Geometry.Composed
{
    /// <summary>
    /// A segment from Start to End; two segments are equal when both ends are equal, in that order.
    /// </summary>
    public readonly record struct Segment2(Point2 Start, Point2 End)
    {
        public static Segment2 Create(Point2 start, Point2 end) => new Segment2(start, end);

        public Vector2 Direction => new Vector2(End.X - Start.X, End.Y - Start.Y);

        public double Length => Math.Sqrt(Direction.X * Direction.X + Direction.Y * Direction.Y);

        /// <summary>
        /// True when Start lies within tol of the other's Start and End of its End; a reversed
        /// segment does not coincide.
        /// </summary>
        public bool Coincident(Segment2 other, double tol) => Start.Coincident(other.Start, tol) && End.Coincident(other.End, tol);

        /// <summary>
        /// Greater than 0 when p lies left of Start to End, less than 0 right of it, 0 on the line.
        /// </summary>
        public static double SideOf(Segment2 seg, Point2 p) => seg.Direction.X * (p.Y - seg.Start.Y) - seg.Direction.Y * (p.X - seg.Start.X);

        /// <summary>
        /// True when p lies within tol of the segment, between its ends.
        /// </summary>
        public static bool Touches(Segment2 seg, Point2 p, double tol)
        {
            var d = seg.Direction;
            double len2 = d.X * d.X + d.Y * d.Y;
            double t = len2 == 0 ? 0 : Math.Clamp(((p.X - seg.Start.X) * d.X + (p.Y - seg.Start.Y) * d.Y) / len2, 0, 1);
            return p.Coincident(Point2.Create(seg.Start.X + t * d.X, seg.Start.Y + t * d.Y), tol);
        }

        /// <summary>
        /// True when the two segments cross or touch.
        /// </summary>
        public static bool Intersect(Segment2 a, Segment2 b)
        {
            double s1 = SideOf(a, b.Start), s2 = SideOf(a, b.End);
            if (s1 == 0 && s2 == 0)
            {
                // On one line they touch where one holds an end of the other.
                return Touches(a, b.Start, 0) || Touches(a, b.End, 0) || Touches(b, a.Start, 0);
            }
            return s1 * s2 <= 0 && SideOf(b, a.Start) * SideOf(b, a.End) <= 0;
        }

        /// <summary>
        /// Where the carrier lines of the two segments cross, which may lie outside the segments;
        /// null for parallel lines.
        /// </summary>
        public static Point2? Intersection(Segment2 a, Segment2 b)
        {
            Vector2 da = a.Direction, db = b.Direction;
            double denom = da.X * db.Y - da.Y * db.X;
            if (denom == 0)
            {
                return null;
            }
            double t = ((b.Start.X - a.Start.X) * db.Y - (b.Start.Y - a.Start.Y) * db.X) / denom;
            return Point2.Create(a.Start.X + t * da.X, a.Start.Y + t * da.Y);
        }
    }

    public readonly record struct Line2(Point2 Origin, Direction2 Direction)
    {
        public static Line2 Create(Point2 origin, Direction2 direction) => new Line2(origin, direction);

        public static Point2 PointOnLine(Line2 line, double t) => Point2.Create(line.Origin.X + t * line.Direction.X, line.Origin.Y + t * line.Direction.Y);
    }
}

namespace BimGisCad.Representation.Geometry
{
    public readonly record struct Vector2(double X, double Y);

    public readonly record struct Vector3(double X, double Y, double Z)
    {
        public static Vector3 Create(double x, double y, double z) => new Vector3(x, y, z);
    }

    public readonly record struct Direction3(Vector3 Vector)
    {
        /// <summary>
        /// The vector (x, y, z) scaled to the given length; callers take 1, a unit direction.
        /// </summary>
        public static Direction3 Create(double x, double y, double z, double length)
        {
            double norm = Math.Sqrt(x * x + y * y + z * z) / length;
            return new Direction3(Vector3.Create(x / norm, y / norm, z / norm));
        }
    }

    public enum AxisPlane { XY }

    /// <summary>
    /// A right-handed system: its origin and its X, Y and Z axes given in the reference system.
    /// </summary>
    public readonly record struct Axis2Placement3D(Vector3 Location, Vector3 XAxis, Vector3 YAxis, Vector3 ZAxis)
    {
        public static Axis2Placement3D Create(Vector3 location) =>
            new Axis2Placement3D(location, Vector3.Create(1, 0, 0), Vector3.Create(0, 1, 0), Vector3.Create(0, 0, 1));

        /// <summary>
        /// Z is the axis; X is refDirection, made square to Z where orthogonalize is set.
        /// </summary>
        public static Axis2Placement3D Create(Vector3 location, Direction3 axis, Direction3 refDirection, bool orthogonalize)
        {
            Vector3 z = axis.Vector, x = refDirection.Vector;
            if (orthogonalize)
            {
                double dot = x.X * z.X + x.Y * z.Y + x.Z * z.Z;
                x = Direction3.Create(x.X - dot * z.X, x.Y - dot * z.Y, x.Z - dot * z.Z, 1).Vector;
            }
            var y = Vector3.Create(z.Y * x.Z - z.Z * x.Y, z.Z * x.X - z.X * x.Z, z.X * x.Y - z.Y * x.X);
            return new Axis2Placement3D(location, x, y, z);
        }

        /// <summary>
        /// The list holds the innermost system first and then each system that the one before is
        /// placed in; the result takes a point of the innermost system straight to the outermost.
        /// An empty list gives the reference system itself.
        /// </summary>
        public static Axis2Placement3D Combine(System.Collections.Generic.IList<Axis2Placement3D> systems)
        {
            var combined = Create(Vector3.Create(0, 0, 0));
            for (int i = systems.Count - 1; i >= 0; i--)
            {
                var inner = systems[i];
                combined = new Axis2Placement3D(combined.Map(inner.Location), combined.Turn(inner.XAxis),
                    combined.Turn(inner.YAxis), combined.Turn(inner.ZAxis));
            }
            return combined;
        }

        /// <summary>
        /// The point (p.X, p.Y, 0) of the system's XY plane, given in the reference system.
        /// </summary>
        public static Vector3 ToReference(Axis2Placement3D system, Point2 p, AxisPlane plane) => system.Map(Vector3.Create(p.X, p.Y, 0));

        private Vector3 Turn(Vector3 v) => Vector3.Create(v.X * XAxis.X + v.Y * YAxis.X + v.Z * ZAxis.X,
            v.X * XAxis.Y + v.Y * YAxis.Y + v.Z * ZAxis.Y, v.X * XAxis.Z + v.Y * YAxis.Z + v.Z * ZAxis.Z);

        private Vector3 Map(Vector3 p)
        {
            var t = Turn(p);
            return Vector3.Create(Location.X + t.X, Location.Y + t.Y, Location.Z + t.Z);
        }
    }
}
