using Autodesk.DesignScript.Geometry;
using Dynamo.Graph.Nodes;
using System.Collections.Generic;
using System.Linq;
namespace ZenviLin
{
    /// <summary>
    /// Ordered point chain used as a Dynamo node type, with simplification that keeps both end
    /// vertices.
    /// </summary>
    public class Polyline
    {
        internal Polyline()
        {
            Vertices = new List<Autodesk.DesignScript.Geometry.Point>();
        }
        internal Polyline(IEnumerable<Autodesk.DesignScript.Geometry.Point> vertices)
        {
            Vertices = vertices.ToList();
        }
        [NodeCategory("ZenviLin.Polyline")]
        public List<Autodesk.DesignScript.Geometry.Point> Vertices { get; }

        [NodeCategory("ZenviLin.Polyline")]
        public int Count => Vertices.Count;

        private Autodesk.DesignScript.Geometry.Point this[int index] => Vertices[index];

        [NodeCategory("ZenviLin")]
        public static Polyline ByPolyCurve(PolyCurve pc)
        {
            var curves = pc.Curves();
            // Concat keeps every point, so a closed curve keeps its closing vertex; an empty curve
            // list makes Last throw.
            return new Polyline(curves.Select(c => c.StartPoint).Concat(new[] { curves.Last().EndPoint }).ToList());
        }

        [NodeCategory("ZenviLin")]
        public PolyCurve ToPolyCurve()
        {
            // Passing false builds an open PolyCurve, so no segment joins the last vertex back to
            // the first.
            return PolyCurve.ByPoints(Vertices, false);
        }

        [NodeCategory("ZenviLin")]
        public static Polyline ByPoints(List<Autodesk.DesignScript.Geometry.Point> pts)
        {
            return new Polyline(pts);
        }

        [NodeCategory("ZenviLin")]
        public static Polyline Reduce(Polyline polyline, double tolerance)
        {

            // Each pass removes at most one vertex, choosing the one whose removal moves the chain
            // least, so n interior vertices take up to n+1 passes.
            while (true)
            {
                int index = -1;
                Polyline result = new Polyline();
                IEnumerable<int> range = Enumerable.Range(0, polyline.Count);
                double minDeviation = double.MaxValue;

                //Try removing each vertex (except end vertices) from the polyline
                for (int i = 1; i < polyline.Count - 1; i++)
                {
                    //Remove point
                    var intsToKeep = range.Except(new[] { i });
                    var testPoly = new Polyline(intsToKeep.Select(v => polyline[v]));

                    //Measure how close the new polyline is to the removed vertex
                    var newDist = testPoly.ClosestPoint(polyline[i]).DistanceTo(polyline[i]);

                    //If that means it's the closest vertex to remove (so far), keep track of the index and polyline
                    if (newDist < minDeviation && newDist < tolerance)
                    {
                        minDeviation = newDist;
                        index = i;
                        result = testPoly;
                    }
                }

                //If there are no more candidates for removal, return the original polyline (or current state of it)
                if (index == -1)
                {
                    // This may be the input object itself when nothing was removed.
                    return polyline;
                }

                //Otherwise, repeat with the newly smoothed polyline
                polyline = result;
            }
        }

        [NodeCategory("ZenviLin")]
        public Autodesk.DesignScript.Geometry.Point ClosestPoint(Autodesk.DesignScript.Geometry.Point p)
        {
            // Builds a fresh PolyCurve on every call, which Reduce does once per candidate vertex
            // per pass, and disposes it on return.
            using var pc = ToPolyCurve();
            return pc.ClosestPointTo(p);
        }
    }
}
