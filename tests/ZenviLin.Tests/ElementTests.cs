/*
 * Tests for the element nodes, run against a small in-memory Revit document built by the shared
 * Host helper. Each test makes its own Host, builds elements in it, passes them to the node under
 * test as Dynamo wrappers, and then reads the Revit element back to check the effect. Positions go
 * into the nodes in metres and come back from Revit in feet, so expected Revit coordinates are
 * written as metres divided by 0.3048.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using static ZenviLin.Tests.Host;
using DB = Autodesk.Revit.DB;
using DSLevel = Revit.Elements.Level;
using StructuralType = Autodesk.Revit.DB.Structure.StructuralType;

namespace ZenviLin.Tests
{
    public class ElementTests
    {
        /// <summary>
        /// A 5 m wall along the x axis, 3 m high, on the host's level and wall type; the node
        /// returns a list, and only the first wall is used.
        /// </summary>
        private static Revit.Elements.Wall MakeWall(Host host) =>
            Wall.ByCurveAndLocation(L(P(0, 0), P(5, 0)), 3, Wrap<DSLevel>(host.Level), Wrap<Revit.Elements.WallType>(host.WallType), "Centerline")[0];

        private static DB.FamilyInstance Place(Host host, DB.XYZ point, StructuralType structuralType = StructuralType.NonStructural)
        {
            // A fresh symbol of a new family, so each placed instance has its own type and family
            // that a test can change without affecting another instance.
            var symbol = new DB.FamilySymbol(host.Doc) { Family = new DB.Family(host.Doc) };
            // Revit refuses to place an instance of a symbol that is not active, so activation
            // must come before NewFamilyInstance.
            symbol.Activate();
            return host.Doc.Create.NewFamilyInstance(point, symbol, null, host.Level, structuralType);
        }

        [Fact]
        public void SetParameterValuesByNamesSetsEachNamedParameter()
        {
            var wall = MakeWall(new Host());

            Element.SetParameterValuesByNames(wall, new[] { "Comments", "Mark" }, new object[] { "north", "W1" });

            Assert.Equal("north", wall.InternalElement.LookupParameter("Comments").AsString());
            Assert.Equal("W1", wall.InternalElement.LookupParameter("Mark").AsString());
        }

        [Fact]
        public void SetParameterValuesByNamesRefusesUnpairedListsAndUnknownNames()
        {
            var wall = MakeWall(new Host());

            // Assert.Throws matches the exact type, so the node must throw a plain Exception, not
            // a subclass, when the two lists differ in length.
            var unpaired = Assert.Throws<Exception>(() => Element.SetParameterValuesByNames(wall, new[] { "Mark" }, new object[0]));
            Assert.Equal("Parameter names and values must have matching list lengths!", unpaired.Message);
            // An unknown name surfaces as the InvalidOperationException from the wrapper's
            // parameter lookup, which shows that the node reads each parameter through that
            // lookup.
            Assert.Throws<InvalidOperationException>(() => Element.SetParameterValuesByNames(wall, new[] { "Colour" }, new object[] { "red" }));
        }

        [Fact]
        public void UnpinUnpinsTheElement()
        {
            var wall = MakeWall(new Host());
            wall.InternalElement.Pinned = true;

            Element.Unpin(wall);

            Assert.False(wall.InternalElement.Pinned);
        }

        [Fact]
        public void GetTypeAndFilterByTypeAndParameterValue()
        {
            var host = new Host();
            var walls = new[] { MakeWall(host), MakeWall(host) };
            var other = new DB.WallType(host.Doc);
            // Only the second wall changes type, and only the first gets a Mark, so each filter
            // below must keep exactly walls[0].
            walls[1].InternalElement.ChangeTypeId(other.Id);
            walls[0].SetParameterByName("Mark", "W1");

            var type = Element.GetType(walls[0]);

            Assert.Same(host.WallType, Assert.IsType<Revit.Elements.WallType>(type).InternalElement);
            // Array equality compares the wrappers by reference here, so both filters must return
            // the wrapper objects they were given, not new wrappers.
            Assert.Equal(new[] { walls[0] }, Element.FilterByType(walls, type));
            Assert.Equal(new[] { walls[0] }, Element.FilterByParameterValue(walls, "Mark", "W1"));
        }

        [Fact]
        public void ReflectionNodesReadTheRevitElementAndByIdFindsIt()
        {
            var wall = MakeWall(new Host());

            // The value is read by reflection from the Revit wall, not from its wrapper, so it
            // must equal the wall's own Orientation.
            var orientation = Assert.IsType<DB.XYZ>(Element.TryGetPropertyValue(wall, "Orientation"));
            Assert.Equal(((DB.Wall)wall.InternalElement).Orientation.Y, orientation.Y);
            // An unknown property name gives null rather than an exception.
            Assert.Null(Element.TryGetPropertyValue(wall, "Colour"));
            Assert.Contains("CurtainGrid", Element.GetPropertyNames(wall));
            Assert.Same(wall.InternalElement, Element.ById(wall.Id).InternalElement);
        }

        [Fact]
        public void FlipBringsHandAndFacingToTheRequestAndARerunChangesNothing()
        {
            var instance = Place(new Host(), DB.XYZ.Zero);
            var wrapper = Wrap<Revit.Elements.FamilyInstance>(instance);

            // Asking for the same flip twice leaves it in place, which shows that Flip sets the
            // requested state and does not toggle it.
            FamilyInstance.Flip(wrapper, true, false);
            FamilyInstance.Flip(wrapper, true, false);
            Assert.Equal((true, false), (instance.HandFlipped, instance.FacingFlipped));
            FamilyInstance.Flip(wrapper, false, true);
            Assert.Equal((false, true), (instance.HandFlipped, instance.FacingFlipped));
            FamilyInstance.Flip(wrapper, false, false);
            Assert.Equal((false, false), (instance.HandFlipped, instance.FacingFlipped));
        }

        [Fact]
        public void IsInPlaceReadsTheFamily()
        {
            var host = new Host();
            var instance = Place(host, DB.XYZ.Zero);

            Assert.False(FamilyInstance.IsInPlace(Wrap<Revit.Elements.FamilyInstance>(instance)));
            // The same instance is wrapped again after the change, so the node must read the
            // family's flag each time it is called rather than cache it.
            instance.Symbol.Family.IsInPlace = true;
            Assert.True(FamilyInstance.IsInPlace(Wrap<Revit.Elements.FamilyInstance>(instance)));
        }

        [Fact]
        public void OrientationGivesThePointRotationAndTurnedPlane()
        {
            var host = new Host();
            // In Revit feet this is (1, 2, 0) in metres; a quarter turn of π/2 should read back as
            // 90 degrees, and the plane's x axis should turn from (1, 0, 0) to (0, 1, 0).
            var instance = Place(host, new DB.XYZ(1 / 0.3048, 2 / 0.3048, 0));
            ((DB.LocationPoint)instance.Location).Rotation = Math.PI / 2;

            var result = FamilyInstance.Orientation(Wrap<Revit.Elements.FamilyInstance>(instance));

            AssertAt(1, 2, 0, (Autodesk.DesignScript.Geometry.Point)result["pt"]);
            Assert.Equal(90, (double)result["rotation"], 6);
            var xAxis = ((Autodesk.DesignScript.Geometry.Plane)result["plane"]).XAxis;
            // The axis vector is rebuilt as a point only so that AssertAt can compare its
            // components.
            AssertAt(0, 1, 0, Autodesk.DesignScript.Geometry.Point.ByCoordinates(xAxis.X, xAxis.Y, xAxis.Z));
        }

        [Fact]
        public void ByPointHostTypeAndLevelPlacesAnActivatedNonStructuralInstance()
        {
            var host = new Host();
            var wall = MakeWall(host);
            var symbol = new DB.FamilySymbol(host.Doc);

            // The symbol is left inactive on purpose, so the check below shows that the node
            // activates it; P(1, 0) in metres must land at 1/0.3048 ≈ 3.28 ft.
            var instance = (DB.FamilyInstance)FamilyInstance.ByPointHostTypeAndLevel(P(1, 0), wall, Wrap<Revit.Elements.FamilyType>(symbol), Wrap<DSLevel>(host.Level)).InternalElement;

            Assert.True(symbol.IsActive);
            Assert.Equal(StructuralType.NonStructural, instance.StructuralType);
            Assert.Same(wall.InternalElement, instance.Host);
            Assert.Equal(host.Level.Id, instance.LevelId);
            AssertAt(1 / 0.3048, 0, 0, ((DB.LocationPoint)instance.Location).Point);
        }

        [Fact]
        public void ColumnTellsSlantAndGivesItsCoordinateSystemInMetres()
        {
            var host = new Host();
            // The column sits at (1, 2, 0) m, so its coordinate system's origin must come back as
            // (1, 2, 0) and not in feet.
            var column = Place(host, new DB.XYZ(1 / 0.3048, 2 / 0.3048, 0), StructuralType.Column);
            var wrapper = Wrap<Revit.Elements.FamilyInstance>(column);

            Assert.False(Column.IsSlanted(wrapper));
            AssertAt(1, 2, 0, Column.CoordinateSystem(wrapper).Origin);
            // Changing Column Style from its starting value to 2 is what must switch IsSlanted to
            // true.
            column.LookupParameter("Column Style").Set(2);
            Assert.True(Column.IsSlanted(wrapper));
        }

        [Fact]
        public void LevelByNameFindsThatLevel()
        {
            var host = new Host();
            // The host already has its own level, so ByName must choose by name rather than return
            // the first level it meets.
            var second = new DB.Level(host.Doc) { Name = "Level 2" };

            Assert.Same(second, Level.ByName("Level 2").InternalElement);
        }

        [Fact]
        public void WorksetNodesReadFindAssignAndListUserWorksets()
        {
            var host = new Host();
            var wall = MakeWall(host);
            var shared = DB.Workset.Create(host.Doc, "Shared");

            var info = Workset.InfoFromElement(wall);
            // A new element starts on the default user workset, Workset1, whose id is 0.
            Assert.Equal(("Workset1", 0), ((string)info["Name"], (int)info["ID"]));
            Assert.Equal("Workset1", ((Workset)info["Workset"]).Name);
            Assert.Equal("Shared", Workset.NameFromId(Workset.IdFromName("Shared")));
            Assert.Throws<InvalidOperationException>(() => Workset.ByName("Nowhere"));

            // The wall moves to the Shared workset; SelectAll then lists the user worksets in
            // creation order.
            Workset.AssignToElement(Workset.ByName("Shared"), wall);
            Assert.Equal(shared.Id.IntegerValue, wall.InternalElement.WorksetId.IntegerValue);
            Assert.Equal(new[] { "Workset1", "Shared" }, Workset.SelectAll().Select(w => w.Name));
        }

        [Fact]
        public void ExportAsDWGWritesTheViewsAndReturnsThePath()
        {
            var host = new Host();
            // An area plan on the host level serves as the view to export.
            var plan = DB.ViewPlan.CreateAreaPlan(host.Doc, new DB.AreaScheme(host.Doc).Id, host.Level.Id);
            var folder = Directory.CreateTempSubdirectory().FullName;

            var path = IO.ExportAsDWG(folder, "plans", new System.Collections.Generic.List<Revit.Elements.Element> { Wrap<Revit.Elements.PlanView>(plan) });

            // The node returns the folder joined with the file name, without the .dwg extension,
            // which the test then appends to find the written file.
            Assert.Equal(Path.Combine(folder, "plans"), path);
            Assert.Equal(new[] { "Level 1" }, File.ReadAllLines(path + ".dwg"));
        }
    }
}
