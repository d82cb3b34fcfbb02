using Xunit;
using static ZenviLin.Tests.Host;
using DB = Autodesk.Revit.DB;

namespace ZenviLin.Tests
{
    public class WallTests
    {
        [Fact]
        public void ByCurveAndLocationMakesAWallInTheDocumentOnTheLevelAndType()
        {
            var host = new Host();
            var walls = Wall.ByCurveAndLocation(L(P(0, 0), P(5, 0)), 3, Wrap<Revit.Elements.Level>(host.Level),
                Wrap<Revit.Elements.WallType>(host.WallType), "Centerline");

            var wall = Assert.IsType<DB.Wall>(host.Doc.GetElement(new DB.ElementId(Assert.Single(walls).Id)));
            Assert.Equal(host.Level.Id, wall.LevelId);
            Assert.Equal(host.WallType.Id, wall.GetTypeId());
        }
    }
}
