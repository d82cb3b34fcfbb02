// Does Dynamo's part: hands a stand-in Revit document to DocumentManager, calls a few ZenviLin
// nodes and prints what they return.
using System;
using System.Collections.Generic;
using Autodesk.DesignScript.Geometry;
using Autodesk.Revit.DB;
using Revit.Elements;
using RevitServices.Persistence;

// Builds a document with one level and one wall type and makes it DocumentManager's current
// document before any ZenviLin node runs. It then creates walls along a 6-unit line on that level
// and prints each wall's type name, level name and endpoints in feet. Last, it reduces a
// four-point polyline with tolerance 0.1 and prints the vertices that remain.
var doc = new Document("2024");
var level = new Autodesk.Revit.DB.Level(doc) { Name = "Level 1", Elevation = 0 };
// 0.2 / 0.3048 turns the 200 mm width into feet, about 0.656, since the document's lengths are in
// feet.
var wallType = new Autodesk.Revit.DB.WallType(doc) { Name = "Generic - 200mm", Width = 0.2 / 0.3048 };
DocumentManager.Instance.CurrentDBDocument = doc;

var line = Autodesk.DesignScript.Geometry.Line.ByStartPointEndPoint(Point.ByCoordinates(0, 0, 0), Point.ByCoordinates(6, 0, 0));
var walls = ZenviLin.Wall.ByCurveAndLocation(line, 3, (Revit.Elements.Level)level.ToDSType(true), (Revit.Elements.WallType)wallType.ToDSType(true), "Exterior");
foreach (var wall in walls)
{
    var dbWall = wall.InternalElement;
    var curve = ((LocationCurve)dbWall.Location).Curve;
    Console.WriteLine($"Wall {wall.Id}: type {doc.GetElement(dbWall.GetTypeId()).Name}, level {doc.GetElement(dbWall.LevelId).Name}, " +
        $"location {Format(curve.GetEndPoint(0))} to {Format(curve.GetEndPoint(1))} ft");
}

// The second point lies 0.01 off the straight run from the first point to the third, well inside
// the 0.1 tolerance handed to Reduce below.
var points = new List<Point>
{
    Point.ByCoordinates(0, 0, 0), Point.ByCoordinates(5, 0.01, 0), Point.ByCoordinates(10, 0, 0), Point.ByCoordinates(10, 10, 0),
};
var reduced = ZenviLin.Polyline.Reduce(ZenviLin.Polyline.ByPoints(points), 0.1);
Console.WriteLine($"Polyline reduced from {points.Count} to {reduced.Count} vertices:");
foreach (var p in reduced.Vertices) Console.WriteLine($"  ({p.X:0.###}, {p.Y:0.###}, {p.Z:0.###})");

// The 0.#### format keeps at most four decimals and drops trailing zeros, so 6.5617 stays as it is
// and 0 prints as 0.
static string Format(XYZ p) => $"({p.X:0.####}, {p.Y:0.####}, {p.Z:0.####})";
