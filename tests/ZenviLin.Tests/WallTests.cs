/*
 * Tests the wall nodes: walls from a curve and a location line, walls from a vertical profile,
 * join control, door and window insertion, curtain grid lines and panels, family type changes and
 * openings. Most tests build their own Host and use Build, which makes walls 3 high on host.Level
 * with host.WallType. The tests check model distances divided by 0.3048 on the element, while
 * offsets that come from the 0.8 type width stay as they are.
 */
using System;
using System.Linq;
using Autodesk.DesignScript.Geometry;
using Xunit;
using static ZenviLin.Tests.Host;
using DB = Autodesk.Revit.DB;
using DSLevel = Revit.Elements.Level;

namespace ZenviLin.Tests
{
    using Curve = Autodesk.DesignScript.Geometry.Curve;

    public class WallTests
    {
        /// <summary>
        /// Returns an array because the node makes one wall per curve piece; a two-segment
        /// PolyCurve gives 2 walls.
        /// </summary>
        private static Revit.Elements.Wall[] Build(Host host, Curve curve, string locationLine) =>
            Wall.ByCurveAndLocation(curve, 3, Wrap<DSLevel>(host.Level), Wrap<Revit.Elements.WallType>(host.WallType), locationLine);

        private static DB.Wall Db(Revit.Elements.Element wall) => (DB.Wall)wall.InternalElement;

        /// <summary>
        /// Half the 0.8 width is 0.4. Exterior moves the line to y = -0.4 with key 2, Interior to
        /// +0.4 with key 3, and Centerline or an unknown name stays at 0 with key 0. For example,
        /// Exterior runs from (0, -0.4) to (16.404, -0.4).
        /// </summary>
        [Theory]
        [InlineData("2024", "Exterior", -0.4, 2)]
        [InlineData("2024", "Interior", 0.4, 3)]
        [InlineData("2024", "Centerline", 0, 0)]
        [InlineData("2024", "unknown", 0, 0)]
        [InlineData("2020", "Exterior", -0.4, 2)]
        public void ByCurveAndLocationMakesAWallOnTheLevelAndTypePlacedByItsLocationLine(string version, string locationLine, double y, int key)
        {
            var host = new Host(version);
            var wall = Db(Assert.Single(Build(host, L(P(0, 0), P(5, 0)), locationLine)));

            Assert.Same(wall, host.Doc.GetElement(wall.Id));
            Assert.Equal(host.Level.Id, wall.LevelId);
            Assert.Equal(host.WallType.Id, wall.GetTypeId());
            var curve = ((DB.LocationCurve)wall.Location).Curve;
            AssertAt(0, y, 0, curve.GetEndPoint(0));
            AssertAt(5 / 0.3048, y, 0, curve.GetEndPoint(1));
            Assert.Equal(3 / 0.3048, wall.get_Parameter(DB.BuiltInParameter.WALL_USER_HEIGHT_PARAM).AsDouble(), 6);
            Assert.Equal(key, wall.get_Parameter(DB.BuiltInParameter.WALL_KEY_REF_PARAM).AsInteger());
        }

        [Fact]
        public void ByCurveAndLocationMakesAWallForEachPieceOfAPolyCurve() =>
            Assert.Equal(2, Build(new Host(), PolyCurve.ByPoints(new[] { P(0, 0), P(5, 0), P(5, 4) }), "Exterior").Length);

        /// <summary>
        /// The node reads the document's version number as a number, so "Preview" makes it throw
        /// FormatException.
        /// </summary>
        [Fact]
        public void ByCurveAndLocationThrowsOnANonNumericVersion() =>
            Assert.Throws<FormatException>(() => Build(new Host("Preview"), L(P(0, 0), P(5, 0)), "Centerline"));

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ByProfileSetsOffsetAndHeightAndFacesTheWindingNormal(bool reversed)
        {
            var host = new Host();
            // A 5 by 3 rectangle in the XZ plane. Reversing its winding flips the wall's
            // orientation Y from -1 to 1.
            var corners = new[] { P(0, 0, 0), P(5, 0, 0), P(5, 0, 3), P(0, 0, 3) };
            if (reversed) Array.Reverse(corners);
            // Joins each corner to the next; % 4 makes the last corner close back to the first.
            var profile = corners.Select((p, i) => (Curve)L(p, corners[(i + 1) % 4])).ToArray();

            var wall = Db(Wall.ByProfile(profile, Wrap<Revit.Elements.WallType>(host.WallType), Wrap<DSLevel>(host.Level), 0.5));

            Assert.Equal(0.5 / 0.3048, wall.get_Parameter(DB.BuiltInParameter.WALL_BASE_OFFSET).AsDouble(), 6);
            // An invalid height-type id means the wall has no top level, so the 3 height is stored
            // as user height.
            Assert.Equal(DB.ElementId.InvalidElementId, wall.get_Parameter(DB.BuiltInParameter.WALL_HEIGHT_TYPE).AsElementId());
            Assert.Equal(3 / 0.3048, wall.get_Parameter(DB.BuiltInParameter.WALL_USER_HEIGHT_PARAM).AsDouble(), 6);
            Assert.Equal(reversed ? 1 : -1, wall.Orientation.Y, 6);
        }

        [Fact]
        public void AllowDisallowJoinsSetsBothEnds()
        {
            var wall = Build(new Host(), L(P(0, 0), P(5, 0)), "Centerline")[0];

            // false must block joins at both ends 0 and 1, and true must allow both again.
            Wall.AllowDisallowJoins(wall, false);
            Assert.False(DB.WallUtils.IsWallJoinAllowedAtEnd(Db(wall), 0) || DB.WallUtils.IsWallJoinAllowedAtEnd(Db(wall), 1));
            Wall.AllowDisallowJoins(wall, true);
            Assert.True(DB.WallUtils.IsWallJoinAllowedAtEnd(Db(wall), 0) && DB.WallUtils.IsWallJoinAllowedAtEnd(Db(wall), 1));
        }

        [Fact]
        public void InsertDoorOrWindowActivatesTheTypeAndHostsTheInstanceInTheWall()
        {
            var host = new Host();
            var wall = Build(host, L(P(0, 0), P(5, 0)), "Centerline")[0];
            // The symbol starts inactive, and the insert node is expected to activate it. The
            // point (2, 0) ends up at about 6.562 along x.
            var door = new DB.FamilySymbol(host.Doc);

            var instance = (DB.FamilyInstance)Wall.InsertDoorOrWindow(wall, P(2, 0), Wrap<Revit.Elements.FamilyType>(door), Wrap<DSLevel>(host.Level)).InternalElement;

            Assert.True(door.IsActive);
            Assert.Same(door, instance.Symbol);
            Assert.Same(wall.InternalElement, instance.Host);
            AssertAt(2 / 0.3048, 0, 0, ((DB.LocationPoint)instance.Location).Point);
        }

        private static CurtainGrid CurtainWallGrid(Host host)
        {
            // The kind is switched to Curtain before the wall is built so the wall gets a curtain
            // grid.
            host.WallType.Kind = DB.WallKind.Curtain;
            return CurtainGrid.ByWall(Build(host, L(P(0, 0), P(5, 0)), "Centerline")[0]);
        }

        [Fact]
        public void CurtainGridAddsLinesOnTheWallSkipsOthersAndResets()
        {
            var host = new Host();
            var grid = CurtainWallGrid(host);
            var lines = (DB.CurtainGrid)grid.InternalElement;

            // (2,0,1) and (4,0,1) lie on the wall line y = 0 and add two vertical lines that split
            // the wall into 3 panels. (2,3,1) is off the wall and is skipped.
            CurtainGrid.AddGridLine(grid, new[] { P(2, 0, 1), P(4, 0, 1), P(2, 3, 1) });
            var added = lines.GetVGridLineIds();
            Assert.Equal(2, added.Count);
            Assert.Equal(3, CurtainGrid.GetPanels(grid).Count(p => p is Revit.Elements.CurtainPanel));

            // reset deletes the earlier vertical lines before adding the single U line, leaving 2
            // panels.
            CurtainGrid.AddGridLine(grid, new[] { P(1, 0, 2) }, isUGrid: true, reset: true);
            Assert.All(added, id => Assert.Null(host.Doc.GetElement(id)));
            Assert.Single(lines.GetUGridLineIds());
            Assert.Equal(2, CurtainGrid.GetPanels(grid).Count());
        }

        [Fact]
        public void SetTypeChangesAnInstanceOrCurtainPanelType()
        {
            var host = new Host();
            var panel = (Revit.Elements.CurtainPanel)CurtainGrid.GetPanels(CurtainWallGrid(host)).First();
            var symbol = new DB.FamilySymbol(host.Doc);
            // The symbol is activated before NewFamilyInstance places it.
            symbol.Activate();
            var instance = host.Doc.Create.NewFamilyInstance(DB.XYZ.Zero, symbol, null, host.Level, DB.Structure.StructuralType.NonStructural);
            var other = new DB.FamilySymbol(host.Doc);
            var panelWallType = new DB.WallType(host.Doc);

            FamilyInstance.SetType(Wrap<Revit.Elements.FamilyInstance>(instance), Wrap<Revit.Elements.FamilyType>(other));
            Assert.Same(other, instance.Symbol);
            // A panel accepts a family type and also a wall type.
            FamilyInstance.SetType(panel, Wrap<Revit.Elements.FamilyType>(other));
            Assert.Same(other, ((DB.Panel)panel.InternalElement).Symbol);
            FamilyInstance.SetType(panel, Wrap<Revit.Elements.WallType>(panelWallType));
            Assert.Equal(panelWallType.Id, panel.InternalElement.GetTypeId());
        }

        [Fact]
        public void OpeningHoldsItsPathBetweenTwoLevelsAndRefusesNoPath()
        {
            var host = new Host();
            var top = new DB.Level(host.Doc) { Name = "Level 2", Elevation = 10 };
            // The closed four-point path gives 4 boundary curves. The level at elevation 10
            // becomes the "Top Constraint", and a null path throws.
            var path = PolyCurve.ByPoints(new[] { P(0, 0), P(2, 0), P(2, 2), P(0, 2) }, true);

            var opening = (DB.Opening)Opening.ByPathTypeAndLevel(path, Wrap<DSLevel>(host.Level), Wrap<DSLevel>(top)).InternalElement;

            Assert.Equal(4, opening.BoundaryCurves.Size);
            Assert.Equal(host.Level.Id, opening.LevelId);
            Assert.Equal(top.Id, opening.LookupParameter("Top Constraint").AsElementId());
            Assert.Throws<ArgumentNullException>(() => Opening.ByPathTypeAndLevel(null, Wrap<DSLevel>(host.Level), Wrap<DSLevel>(top)));
        }
    }
}
