/*
 * Builds a fresh document with one level, "Level 1", and a wall type 0.8 wide, and makes it
 * Dynamo's current document so the nodes under test create their elements there. It also offers
 * helpers to wrap Revit elements as Dynamo types, make points and lines, and compare coordinates.
 * Each new Host replaces the current document, so a test that builds its own Host sees only the
 * elements it adds.
 */
using Revit.Elements;
using RevitServices.Persistence;
using Xunit;
using DB = Autodesk.Revit.DB;

// The nodes share Dynamo's one current document, as they do in Dynamo.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenviLin.Tests
{
    using Line = Autodesk.DesignScript.Geometry.Line;
    using Point = Autodesk.DesignScript.Geometry.Point;

    /// <summary>Dynamo's part: a stand-in document with a level and a 0.8 ft wall type, handed to DocumentManager.</summary>
    public class Host
    {
        public readonly DB.Document Doc;
        public readonly DB.Level Level;
        public readonly DB.WallType WallType;

        public Host(string versionNumber = "2024")
        {
            Doc = new DB.Document(versionNumber);
            Level = new DB.Level(Doc) { Name = "Level 1" };
            WallType = new DB.WallType(Doc) { Name = "Basic 0.8", Width = 0.8 };
            DocumentManager.Instance.CurrentDBDocument = Doc;
            // Clearing the node name keeps one set by an earlier test from carrying into this
            // document; tests that check rerun replacement set their own name.
            ElementBinder.CurrentNode = null;
        }

        /// <summary>
        /// The cast throws if the wrapper ToDSType returns is not a T.
        /// </summary>
        public static T Wrap<T>(DB.Element element) where T : Revit.Elements.Element => (T)element.ToDSType(true);

        public static Point P(double x, double y, double z = 0) => Point.ByCoordinates(x, y, z);

        public static Line L(Point a, Point b) => Line.ByStartPointEndPoint(a, b);

        /// <summary>
        /// Six decimal places absorb rounding in converted values such as 5 / 0.3048.
        /// </summary>
        public static void AssertAt(double x, double y, double z, Point p)
        {
            Assert.Equal(x, p.X, 6);
            Assert.Equal(y, p.Y, 6);
            Assert.Equal(z, p.Z, 6);
        }

        /// <summary>
        /// Turns the XYZ into a Point so both overloads compare with the same precision.
        /// </summary>
        public static void AssertAt(double x, double y, double z, DB.XYZ p) => AssertAt(x, y, z, Point.ByCoordinates(p.X, p.Y, p.Z));
    }
}
