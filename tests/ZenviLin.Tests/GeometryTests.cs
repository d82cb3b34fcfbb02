/*
 * Tests for the geometry and list nodes, in plain Dynamo units with no Revit document. Most cases
 * use a small L-shaped polycurve and trace offsets, closest points and vertex reduction on it with
 * hand-worked coordinates.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.DesignScript.Geometry;
using Xunit;
using static ZenviLin.Tests.Host;

namespace ZenviLin.Tests
{
    using Point = Autodesk.DesignScript.Geometry.Point;

    public class GeometryTests
    {
        /// <summary>
        /// An open L with two segments: 10 along x, then 4 up y.
        /// </summary>
        private static PolyCurve Ell() => PolyCurve.ByPoints(new[] { P(0, 0), P(10, 0), P(10, 4) }, false);

        [Fact]
        public void SmartOffsetMovesAStraightCurveRightOfTravel()
        {
            // Travel runs along +x, so a positive distance moves the line to the right of travel,
            // onto y = -2.
            var offset = Curve.SmartOffset(L(P(0, 0), P(10, 0)), 2);

            AssertAt(0, -2, 0, offset.StartPoint);
            AssertAt(10, -2, 0, offset.EndPoint);
        }

        [Fact]
        public void SmartOffsetKeepsABentCurveOnTheSideOfItsNormalForTheSign()
        {
            var right = Assert.IsType<PolyCurve>(Curve.SmartOffset(Ell(), 1)).Curves();
            var left = Assert.IsType<PolyCurve>(Curve.SmartOffset(Ell(), -1)).Curves();

            Assert.Equal(2, right.Length);
            // Offsetting by +1 puts the first segment on y = -1 and the second on x = 11; the
            // corner therefore moves to (11, -1). Offsetting by -1 gives the mirror case on the
            // inner side, with the corner at (9, 1).
            AssertAt(0, -1, 0, right[0].StartPoint);
            AssertAt(11, -1, 0, right[1].StartPoint);
            AssertAt(11, 4, 0, right[1].EndPoint);
            Assert.Equal(2, left.Length);
            AssertAt(0, 1, 0, left[0].StartPoint);
            AssertAt(9, 1, 0, left[1].StartPoint);
            AssertAt(9, 4, 0, left[1].EndPoint);
        }

        [Fact]
        public void PolylineRoundTripsAPolyCurveAndFindsTheClosestPoint()
        {
            var polyline = Polyline.ByPolyCurve(Ell());

            Assert.Equal(3, polyline.Count);
            Assert.Equal(2, polyline.ToPolyCurve().Curves().Length);
            // (5, 3) is 3 from the first segment and 5 from the second, so the closest point is
            // (5, 0).
            AssertAt(5, 0, 0, polyline.ClosestPoint(P(5, 3)));
            var closed = Polyline.ByPolyCurve(PolyCurve.ByPoints(new[] { P(0, 0), P(4, 0), P(4, 4) }, true)).ToPolyCurve();
            // A closed triangle of three points must give three curves, including the closing one.
            Assert.Equal((3, true), (closed.Curves().Length, closed.IsClosed));
            Assert.Equal(2, Polyline.ByPoints(new List<Point> { P(0, 0), P(1, 1) }).Count);
        }

        [Fact]
        public void ReduceDropsOnlyVerticesWithinTheToleranceAndKeepsTheEnds()
        {
            // The middle vertex lies 0.01 off the chord from (0,0) to (10,0), so a tolerance of
            // 0.1 drops it and a tolerance of 0.001 keeps it.
            var points = new List<Point> { P(0, 0), P(5, 0.01), P(10, 0), P(10, 10) };

            var reduced = Polyline.Reduce(Polyline.ByPoints(points), 0.1).Vertices;
            Assert.Equal(new[] { points[0], points[2], points[3] }, reduced);
            Assert.Equal(points, Polyline.Reduce(Polyline.ByPoints(points), 0.001).Vertices);
        }

        [Fact]
        public void BoundingBoxEvaluatesFractionsAndMeasuresItsExtents()
        {
            var box = Autodesk.DesignScript.Geometry.BoundingBox.ByGeometry(new[] { P(1, 2, 0), P(4, 6, 3) });

            // With no fractions the box's centre is returned: halfway between (1,2,0) and (4,6,3)
            // is (2.5, 4, 1.5); fractions (0, 0, 1) give the min x, min y and max z corner.
            AssertAt(2.5, 4, 1.5, BoundingBox.Evaluate(box));
            AssertAt(1, 2, 3, BoundingBox.Evaluate(box, 0, 0, 1));
            Assert.Equal(new Dictionary<string, double> { { "X", 3 }, { "Y", 4 }, { "Z", 3 } }, BoundingBox.Dimensions(box));
        }

        [Fact]
        public void DeconstructReturnsTheNamedParts()
        {
            var origin = P(1, 2, 3);
            var plane = Autodesk.DesignScript.Geometry.Plane.ByOriginNormalXAxis(origin, Autodesk.DesignScript.Geometry.Vector.ZAxis(), Autodesk.DesignScript.Geometry.Vector.XAxis());
            var parts = Plane.Deconstruct(plane);

            Assert.Equal(new Dictionary<string, double> { { "X", 1 }, { "Y", 2 }, { "Z", 3 } }, ZenviLin.Point.Deconstruct(origin));
            Assert.Equal(new Dictionary<string, double> { { "X", 0 }, { "Y", 0 }, { "Z", 1 } }, Vector.Deconstruct(plane.Normal));
            // The origin comes back as the same object, not as a copy.
            Assert.Same(origin, parts["O"]);
            Assert.Equal(new object[] { plane.XAxis, plane.YAxis, plane.Normal }, new[] { parts["X"], parts["Y"], parts["Z"] });
        }

        [Fact]
        public void ListNodesWrapUnwrapEmptyNullsAndFilterByName()
        {
            var items = new object[] { "a", 1 };

            Assert.Equal(items, List.Unwrap(List.Wrap(items)));
            Assert.Null(List.NullItem());
            // Only a list made entirely of nulls becomes empty; a list with any real item is
            // returned as it was.
            Assert.Empty(List.NullToEmptyList(new object[] { null, null }));
            Assert.Equal(new object[] { null, 1 }, List.NullToEmptyList(new object[] { null, 1 }));
            // The pattern matches without regard to case and treats * as a wildcard, so "Door" is
            // the only name left out.
            Assert.Equal(new[] { "Wall A", "wall b" }, List.FilterByName(new[] { "Wall A", "Door", "wall b" }, "wall*"));
        }

        [Fact]
        public void StringFormatFillsTheArgument() => Assert.Equal("Level 3", String.Format("Level {0}", 3));
    }
}
