// Stand-in for ProtoGeometry, Dynamo's geometry library: points, vectors, lines, polycurves made of
// lines, planes, bounding boxes and coordinate systems, with the members ZenviLin calls. It does the
// geometry for real; lengths are plain numbers in Dynamo's units (metres).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.DesignScript.Geometry
{
    /// <summary>
    /// Every shape answers through a few internal members. Vertices feeds BoundingBox.ByGeometry,
    /// Closest feeds DistanceTo and ClosestPointTo, and Map rebuilds a shape from moved points, so
    /// Rotate works the same way for all shapes. A curve keeps its shape as an array of Line
    /// segments, and length, parameters, normals, offsets and joins are all computed from that
    /// array. Points and vectors have no setters, and no operation changes its inputs.
    /// </summary>
    public abstract class Geometry : IDisposable
    {
        internal const double Tolerance = 1e-9;

        /// <summary>Dynamo's geometry frees what its kernel holds; this stand-in holds only managed memory.</summary>
        public void Dispose() { }

        internal abstract IEnumerable<Point> Vertices { get; }

        internal abstract Point Closest(Point p);

        /// <summary>The same geometry with every point moved by the map.</summary>
        internal abstract Geometry Map(Func<Point, Point> map);

        /// <summary>Distances are measured to or from a point, the only case ZenviLin asks for.</summary>
        public double DistanceTo(Geometry other)
        {
            if (other is Point p) return Closest(p).Distance(p);
            if (this is Point q) return other.DistanceTo(q);
            // Dynamo's DistanceTo measures between any two geometries; in this stub two non-point
            // geometries throw.
            throw new ArgumentException("Only distances to or from a point are measured.");
        }

        /// <summary>
        /// Dynamo's ClosestPointTo accepts any geometry; in this stub any argument other than a
        /// point throws.
        /// </summary>
        public Point ClosestPointTo(Geometry other) =>
            other is Point p ? Closest(p) : throw new ArgumentException("Only the closest point to a point is found.");

        public virtual Geometry[] Explode() => new[] { this };

        public Geometry Rotate(Point origin, Vector axis, double degrees)
        {
            var k = axis.Normalized();
            double a = degrees * Math.PI / 180, cos = Math.Cos(a), sin = Math.Sin(a);
            return Map(p =>
            {
                var v = Vector.ByTwoPoints(origin, p);
                return origin.Add(v.Scale(cos).Add(k.Cross(v).Scale(sin)).Add(k.Scale(k.Dot(v) * (1 - cos))));
            });
        }
    }

    public class Point : Geometry
    {
        private Point(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Point ByCoordinates(double x, double y, double z) => new Point(x, y, z);

        public Point Add(Vector v) => new Point(X + v.X, Y + v.Y, Z + v.Z);

        internal double Distance(Point p) => Vector.ByTwoPoints(this, p).Length;

        internal override IEnumerable<Point> Vertices => new[] { this };
        internal override Point Closest(Point p) => this;
        internal override Geometry Map(Func<Point, Point> map) => map(this);
    }

    public class Vector
    {
        internal Vector(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Vector ByTwoPoints(Point start, Point end) => new Vector(end.X - start.X, end.Y - start.Y, end.Z - start.Z);
        public static Vector XAxis() => new Vector(1, 0, 0);
        public static Vector ZAxis() => new Vector(0, 0, 1);

        public Vector Cross(Vector v) => new Vector(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        public Vector Normalized() => Scale(1 / Length);
        public Vector Scale(double f) => new Vector(X * f, Y * f, Z * f);

        internal double Length => Math.Sqrt(Dot(this));
        internal double Dot(Vector v) => X * v.X + Y * v.Y + Z * v.Z;
        internal Vector Add(Vector v) => new Vector(X + v.X, Y + v.Y, Z + v.Z);
    }

    /// <summary>A curve here is a chain of straight segments: a line, or a polycurve of lines.</summary>
    public abstract class Curve : Geometry
    {
        internal abstract Line[] Segments { get; }

        public double Length => Segments.Sum(s => s.Start.Distance(s.End));
        public Point StartPoint => Segments[0].Start;
        public Point EndPoint => Segments[Segments.Length - 1].End;
        public bool IsClosed => Segments.Length > 1 && StartPoint.Distance(EndPoint) < 1e-6;

        public Point PointAtParameter(double t)
        {
            var (segment, along) = At(t);
            return segment.Start.Add(segment.Direction.Scale(along));
        }

        /// <summary>
        /// In the curve's plane, perpendicular to the tangent: the tangent crossed with the plane
        /// normal, which points up for a horizontal curve, so the normal is right of travel.
        /// </summary>
        public Vector NormalAtParameter(double t) => At(t).segment.Direction.Cross(PlaneNormal).Normalized();

        /// <summary>Each segment moves by distance along its normal; neighbours meet at their corners.</summary>
        public Curve Offset(double distance)
        {
            var n = PlaneNormal;
            var moved = Segments.Select(s =>
            {
                var shift = s.Direction.Cross(n).Normalized().Scale(distance);
                return (start: s.Start.Add(shift), dir: s.Direction);
            }).ToArray();
            int count = moved.Length;
            var corners = new Point[count + 1];
            corners[0] = IsClosed ? Corner(moved[count - 1], moved[0]) : moved[0].start;
            for (int i = 1; i < count; i++) corners[i] = Corner(moved[i - 1], moved[i]);
            corners[count] = IsClosed ? corners[0] : moved[count - 1].start.Add(moved[count - 1].dir);
            return count == 1 ? Line.ByStartPointEndPoint(corners[0], corners[1]) : PolyCurve.ByPoints(corners, false);
        }

        /// <summary>Where the first moved segment's line meets the next one's (its end when parallel).</summary>
        private static Point Corner((Point start, Vector dir) a, (Point start, Vector dir) b)
        {
            var c = a.dir.Cross(b.dir);
            double cc = c.Dot(c);
            if (cc < Tolerance * a.dir.Dot(a.dir) * b.dir.Dot(b.dir)) return a.start.Add(a.dir);
            double s = Vector.ByTwoPoints(a.start, b.start).Cross(b.dir).Dot(c) / cc;
            return a.start.Add(a.dir.Scale(s));
        }

        private Vector PlaneNormal
        {
            get
            {
                var turn = Segments.Zip(Segments.Skip(1), (a, b) => a.Direction.Cross(b.Direction))
                    .FirstOrDefault(c => c.Length > Tolerance);
                var d = Segments[0].Direction;
                turn ??= d.Cross(Vector.ZAxis()).Length > Tolerance ? Vector.ZAxis() : d.Cross(Vector.XAxis());
                return turn.Z < 0 ? turn.Scale(-1) : turn;
            }
        }

        private (Line segment, double along) At(double t)
        {
            double left = t * Length;
            foreach (var s in Segments)
            {
                double length = s.Start.Distance(s.End);
                if (left <= length || s == Segments[Segments.Length - 1]) return (s, left / length);
                left -= length;
            }
            throw new InvalidOperationException("The curve has no segments.");
        }

        internal override IEnumerable<Point> Vertices => Segments.SelectMany(s => new[] { s.Start, s.End });

        internal override Point Closest(Point p) => Segments.Select(s => s.ClosestOnSegment(p)).OrderBy(c => c.Distance(p)).First();
    }

    public class Line : Curve
    {
        private Line(Point start, Point end) { Start = start; End = end; }

        internal Point Start { get; }
        internal Point End { get; }
        internal Vector Direction => Vector.ByTwoPoints(Start, End);

        public static Line ByStartPointEndPoint(Point startPoint, Point endPoint) => new Line(startPoint, endPoint);

        internal override Line[] Segments => new[] { this };
        internal Line Reversed => new Line(End, Start);

        internal Point ClosestOnSegment(Point p)
        {
            var d = Direction;
            double t = Math.Clamp(Vector.ByTwoPoints(Start, p).Dot(d) / d.Dot(d), 0, 1);
            return Start.Add(d.Scale(t));
        }

        internal override Geometry Map(Func<Point, Point> map) => new Line(map(Start), map(End));
    }

    public class PolyCurve : Curve
    {
        private readonly Line[] lines;

        private PolyCurve(IEnumerable<Line> lines) { this.lines = lines.ToArray(); }

        internal override Line[] Segments => lines;

        public Curve[] Curves() => lines.ToArray<Curve>();

        public override Geometry[] Explode() => Curves();

        public static PolyCurve ByPoints(IEnumerable<Point> points, bool connectLastToFirst = false)
        {
            var list = points.ToList();
            if (connectLastToFirst) list.Add(list[0]);
            return new PolyCurve(list.Zip(list.Skip(1), Line.ByStartPointEndPoint));
        }

        /// <summary>
        /// Chains the curves end to start, reversing a curve where its end meets the chain; throws
        /// when they do not make one chain.
        /// </summary>
        public static PolyCurve ByJoinedCurves(IEnumerable<Curve> curves, double joinTolerance = 0.001)
        {
            var left = curves.Select(c => c.Segments).ToList();
            var chain = new List<Line>(left[0]);
            left.RemoveAt(0);
            while (left.Count > 0)
            {
                var end = chain[chain.Count - 1].End;
                int i = left.FindIndex(s => s[0].Start.Distance(end) <= joinTolerance || s[s.Length - 1].End.Distance(end) <= joinTolerance);
                if (i < 0) throw new ArgumentException("The curves do not join into one polycurve.");
                var next = left[i];
                chain.AddRange(next[0].Start.Distance(end) <= joinTolerance ? next : next.Reverse().Select(l => l.Reversed));
                left.RemoveAt(i);
            }
            return new PolyCurve(chain);
        }

        internal override Geometry Map(Func<Point, Point> map) => new PolyCurve(lines.Select(l => (Line)l.Map(map)));
    }

    public class Plane : Geometry
    {
        private Plane(Point origin, Vector normal, Vector xAxis)
        {
            Origin = origin;
            Normal = normal.Normalized();
            XAxis = xAxis.Normalized();
            YAxis = Normal.Cross(XAxis);
        }

        public Point Origin { get; }
        public Vector Normal { get; }
        public Vector XAxis { get; }
        public Vector YAxis { get; }

        public static Plane ByOriginNormalXAxis(Point origin, Vector normal, Vector xAxis) => new Plane(origin, normal, xAxis);

        internal override IEnumerable<Point> Vertices => new[] { Origin };

        internal override Point Closest(Point p) => p.Add(Normal.Scale(-Vector.ByTwoPoints(Origin, p).Dot(Normal)));

        internal override Geometry Map(Func<Point, Point> map)
        {
            var o = map(Origin);
            return new Plane(o, Vector.ByTwoPoints(o, map(Origin.Add(Normal))), Vector.ByTwoPoints(o, map(Origin.Add(XAxis))));
        }
    }

    public class BoundingBox
    {
        private BoundingBox(Point min, Point max) { MinPoint = min; MaxPoint = max; }

        public Point MinPoint { get; }
        public Point MaxPoint { get; }

        /// <summary>The axis-aligned box around all the geometry.</summary>
        public static BoundingBox ByGeometry(IEnumerable<Geometry> geometry)
        {
            var points = geometry.SelectMany(g => g.Vertices).ToList();
            return new BoundingBox(
                Point.ByCoordinates(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
                Point.ByCoordinates(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z)));
        }
    }

    public class CoordinateSystem
    {
        internal CoordinateSystem(Point origin, Vector xAxis, Vector yAxis, Vector zAxis)
        {
            Origin = origin;
            XAxis = xAxis;
            YAxis = yAxis;
            ZAxis = zAxis;
        }

        public Point Origin { get; }
        public Vector XAxis { get; }
        public Vector YAxis { get; }
        public Vector ZAxis { get; }
    }

    public static class ArrayExtensions
    {
        public static void ForEach<T>(this T[] array, Action<T> action) => Array.ForEach(array, action);
    }
}
