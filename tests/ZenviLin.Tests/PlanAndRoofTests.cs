/*
 * Tests the area plan, area, area boundary line, building pad, railing and roof nodes against a
 * Host document that also has two area schemes, "Gross Building" and "Rentable". Several tests set
 * ElementBinder.CurrentNode and call a node twice, then check that the first element is gone and
 * only the second remains. Lengths go in as model values and are checked on the element divided by
 * 0.3048, the metres-to-feet factor. For example, a point at x = 3 comes back as about 9.843.
 */
using System;
using System.Linq;
using Autodesk.DesignScript.Geometry;
using RevitServices.Persistence;
using Xunit;
using static ZenviLin.Tests.Host;
using DB = Autodesk.Revit.DB;
using DSLevel = Revit.Elements.Level;

namespace ZenviLin.Tests
{
    using Curve = Autodesk.DesignScript.Geometry.Curve;

    public class PlanAndRoofTests
    {
        private readonly Host host = new Host();
        private readonly DB.AreaScheme gross, rentable;

        /// <summary>
        /// Gross Building is created first. The tests expect a new plan, and a plan with an unknown
        /// scheme name, to use it.
        /// </summary>
        public PlanAndRoofTests()
        {
            gross = new DB.AreaScheme(host.Doc) { Name = "Gross Building" };
            rentable = new DB.AreaScheme(host.Doc) { Name = "Rentable" };
        }

        /// <summary>
        /// Each read wraps host.Level again instead of caching the wrapper.
        /// </summary>
        private DSLevel Level => Wrap<DSLevel>(host.Level);

        /// <summary>
        /// Four sides laid counter-clockwise from the origin, each starting where the last ends, so
        /// they form one closed loop.
        /// </summary>
        private static Line[] Square(double size) =>
            new[] { L(P(0, 0), P(size, 0)), L(P(size, 0), P(size, size)), L(P(size, size), P(0, size)), L(P(0, size), P(0, 0)) };

        private DB.ViewPlan Plan(ZenviLin.AreaPlanView view) => (DB.ViewPlan)view.InternalElement;

        [Fact]
        public void ByLevelReusesTheLevelsAreaPlanOrMakesOne()
        {
            // A Rentable plan already on Level 1 must come back as the same object. Level 2 has no
            // plan, so a new area plan is made on it in the Gross Building scheme.
            var existing = DB.ViewPlan.CreateAreaPlan(host.Doc, rentable.Id, host.Level.Id);
            var bare = new DB.Level(host.Doc) { Name = "Level 2" };

            Assert.Same(existing, Plan(AreaPlanView.ByLevel(Level)));
            var made = Plan(AreaPlanView.ByLevel(Wrap<DSLevel>(bare)));
            Assert.Equal((bare.Id, DB.ViewType.AreaPlan, gross), (made.LevelId, made.ViewType, made.AreaScheme));
        }

        [Fact]
        public void ByLevelAndSchemeNameMakesAPlanOfThatSchemeOrTheDefaultOne()
        {
            // A Gross Building plan already on Level 1 must not stop a "Rentable" request from
            // giving a Rentable plan. An unknown name falls back to Gross Building, and a null
            // level throws.
            DB.ViewPlan.CreateAreaPlan(host.Doc, gross.Id, host.Level.Id);

            Assert.Same(rentable, Plan(AreaPlanView.ByLevelAndSchemeName(Level, "Rentable")).AreaScheme);
            Assert.Same(gross, Plan(AreaPlanView.ByLevelAndSchemeName(Level, "Unknown")).AreaScheme);
            Assert.Throws<ArgumentNullException>(() => AreaPlanView.ByLevelAndSchemeName(null, "Rentable"));
        }

        [Fact]
        public void AreaAndBoundaryLineGoOnThePlanAndARerunReplacesTheArea()
        {
            var plan = AreaPlanView.ByLevel(Level);
            // With one node name set, the second area call replaces the first, so the first area's
            // id no longer resolves.
            ElementBinder.CurrentNode = "area node";

            var first = Area.ByAreaPlanAndPoint(plan, P(1, 1)).InternalElement;
            var area = Area.ByAreaPlanAndPoint(plan, P(3, 4)).InternalElement;
            var line = (DB.ModelCurve)AreaBoundaryLine.ByCurveAndView(L(P(0, 0), P(3, 0)), plan).InternalElement;

            Assert.Null(host.Doc.GetElement(first.Id));
            Assert.Equal(host.Level.Id, area.LevelId);
            // The input point (3, 4) is expected at about (9.843, 13.123, 0) in the document.
            AssertAt(3 / 0.3048, 4 / 0.3048, 0, ((DB.LocationPoint)area.Location).Point);
            // The boundary line must lie on the plan's own sketch plane, not on a new one.
            Assert.Same(Plan(plan).SketchPlane, line.SketchPlane);
            AssertAt(3 / 0.3048, 0, 0, line.GeometryCurve.GetEndPoint(1));
        }

        [Fact]
        public void BuildingPadJoinsTheOutlineIntoOneClosedLoop()
        {
            var padType = new DB.BuildingPadType(host.Doc) { Name = "Pad" };
            var outline = Square(4);
            // The top side now runs (0,4)→(4,4) instead of back toward the origin, so the pieces
            // no longer chain end to start. The pad must still get a single closed loop of four
            // curves.
            outline[2] = L(P(0, 4), P(4, 4));

            var pad = (DB.Architecture.BuildingPad)BuildingPad.BuildingPad.ByOutlinesTypeAndLevel(outline, BuildingPad.BuildingPadType.ByName("Pad"), Level).InternalElement;

            var loop = Assert.Single(pad.GetBoundary());
            Assert.False(loop.IsOpen());
            Assert.Equal(4, loop.Count());
            Assert.Equal((padType.Id, host.Level.Id), (pad.GetTypeId(), pad.LevelId));
        }

        [Fact]
        public void BuildingPadRefusesAnOpenOutlineAndAnUnknownType()
        {
            // The type is only looked up by name later, so no variable is kept.
            new DB.BuildingPadType(host.Doc) { Name = "Pad" };

            // Three sides of the square leave the outline open, which throws ArgumentException. An
            // unknown type name throws a plain Exception with its own message.
            var open = Assert.Throws<ArgumentException>(() => BuildingPad.BuildingPad.ByOutlinesTypeAndLevel(Square(4).Take(3).ToArray(), BuildingPad.BuildingPadType.ByName("Pad"), Level));
            Assert.Equal("Outline not closed", open.Message);
            Assert.Equal("Building Pad Type not found", Assert.Throws<Exception>(() => BuildingPad.BuildingPadType.ByName("Gravel")).Message);
        }

        [Fact]
        public void RailingFollowsThePathAndARerunReplacesIt()
        {
            var railingType = new DB.Architecture.RailingType(host.Doc) { Name = "Handrail" };
            // Three points give a two-segment path, which is why the railing's path is expected to
            // have 2 curves.
            var path = PolyCurve.ByPoints(new[] { P(0, 0), P(5, 0), P(5, 4) });
            ElementBinder.CurrentNode = "railing node";

            // Both calls run under the same node name, so the second must delete the railing made
            // by the first.
            var first = Railing.Railing.ByPathTypeAndLevel(path, Railing.RailingType.ByName("Handrail"), Level).InternalElement;
            var second = (DB.Architecture.Railing)Railing.Railing.ByPathTypeAndLevel(path, Railing.RailingType.ByName("Handrail"), Level).InternalElement;

            Assert.Null(host.Doc.GetElement(first.Id));
            Assert.Same(second, host.Doc.GetElement(second.Id));
            Assert.Equal((2, railingType.Id, host.Level.Id), (second.GetPath().Count, second.GetTypeId(), second.LevelId));
            Assert.Equal("Railing Type not found", Assert.Throws<Exception>(() => Railing.RailingType.ByName("Glass")).Message);
        }

        [Theory]
        [InlineData("2024")]
        [InlineData("2020")]
        public void ExtrusionRoofTakesItsExtentsInFeet(string versionNumber)
        {
            // This Host becomes the current document in place of the field's, and the test runs
            // once for each version string. Start 0 stays 0 and end 3 becomes 3 / 0.3048. The
            // three-point profile gives 2 curves.
            var local = new Host(versionNumber);
            var profile = PolyCurve.ByPoints(new[] { P(0, 0, 3), P(2, 0, 4), P(4, 0, 3) });

            var roof = Roof.ExtrusionRoof.ByProfile(profile, Wrap<Revit.Elements.ReferencePlane>(new DB.ReferencePlane(local.Doc)), Wrap<DSLevel>(local.Level),
                Wrap<Revit.Elements.RoofType>(new DB.RoofType(local.Doc)), 0, 3).InternalElement;

            Assert.Equal(0, roof.LookupParameter("Extrusion Start").AsDouble());
            Assert.Equal(3 / 0.3048, roof.LookupParameter("Extrusion End").AsDouble(), 6);
            Assert.Equal(2, ((DB.ExtrusionRoof)roof).GetProfile().Size);
        }

        /// <summary>
        /// Each read creates another roof type in the document.
        /// </summary>
        private Revit.Elements.RoofType RoofType => Wrap<Revit.Elements.RoofType>(new DB.RoofType(host.Doc));

        [Fact]
        public void FootPrintRoofHasAnEdgeForEachFootprintCurve()
        {
            // The joined square becomes one profile with an edge for each of its 4 lines.
            var roof = (DB.FootPrintRoof)Roof.FootPrintRoof.ByFootprint(PolyCurve.ByJoinedCurves(Square(4)), Level, RoofType).InternalElement;

            Assert.Equal((4, host.Level.Id), (roof.GetProfiles()[0].Size, roof.LevelId));
        }

        [Fact]
        public void ARoofRerunReplacesTheRoofItMadeBefore()
        {
            // Three roof nodes are run in turn. Array.IndexOf names them "roof node 0", "roof node
            // 1" and "roof node 2", so each rerun replaces only its own roof.
            var nodes = new Func<Revit.Elements.Element>[]
            {
                () => Roof.FootPrintRoof.ByFootprint(PolyCurve.ByJoinedCurves(Square(4)), Level, RoofType),
                () => Roof.FootPrintRoof.ByEdgesAndSlopes(Square(4), new[] { 30.0, 30, 30, 30 }, Level, RoofType),
                () => Roof.ExtrusionRoof.ByProfile(PolyCurve.ByPoints(new[] { P(0, 0, 3), P(2, 0, 4), P(4, 0, 3) }),
                    Wrap<Revit.Elements.ReferencePlane>(new DB.ReferencePlane(host.Doc)), Level, RoofType, 0, 3),
            };
            foreach (var node in nodes)
            {
                ElementBinder.CurrentNode = "roof node " + Array.IndexOf(nodes, node);
                var first = node().InternalElement;
                var second = node().InternalElement;

                Assert.Null(host.Doc.GetElement(first.Id));
                Assert.Same(second, host.Doc.GetElement(second.Id));
            }
        }

        /// <summary>
        /// With 4 slopes, edges 0 and 2 get 30 and slope, and the 0 entries do not. With 3 slopes
        /// for 4 edges, no edge slopes.
        /// </summary>
        [Theory]
        [InlineData(new[] { 30.0, 0, 30, 0 }, new[] { true, false, true, false })]
        [InlineData(new[] { 30.0, 0, 30 }, new[] { false, false, false, false })]
        public void ByEdgesAndSlopesSlopesTheEdgesOnlyWhenEachHasASlope(double[] slopes, bool[] defines)
        {
            var roof = (DB.FootPrintRoof)Roof.FootPrintRoof.ByEdgesAndSlopes(Square(4), slopes, Level, RoofType).InternalElement;

            // Reads the four profile edges by index, in the order of the Square lines.
            var edges = Enumerable.Range(0, 4).Select(roof.GetProfiles()[0].get_Item).ToList();
            Assert.Equal(defines, edges.Select(roof.get_DefinesSlope));
            // A slope of 30 degrees is stored as π/6 radians.
            Assert.All(edges.Where(roof.get_DefinesSlope), edge => Assert.Equal(Math.PI / 6, roof.get_SlopeAngle(edge), 6));
        }
    }
}
