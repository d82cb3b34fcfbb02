// Stand-in for RevitAPI, the Revit API. Revit is a CAD program and is not rebuilt here: this is a
// plain in-memory document whose elements keep their ids, parameters and what each creation method
// was given. Lengths are in Revit's internal unit, feet.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.ApplicationServices
{
    /// <summary>
    /// Every Element constructor registers its element with the document. The document hands out
    /// ids counting up from 1 and keeps elements in id order, which is the order the collectors
    /// return. Built-in parameters are stored under their enum names in the same dictionary as
    /// named ones such as Comments and Mark, so get_Parameter and LookupParameter read the same
    /// values. Creation.Document and the static Create methods build elements straight from their
    /// arguments, with few of Revit's checks. Nothing here reads IsModifiable, whereas Revit throws
    /// when a change is made outside a transaction.
    /// </summary>
    public class Application
    {
        internal Application(string versionNumber) { VersionNumber = versionNumber; }

        public string VersionNumber { get; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ArgumentNullException : System.ArgumentException
    {
        public ArgumentNullException(string paramName) : base("A required argument is null.", paramName) { }
    }
}

namespace Autodesk.Revit.DB
{
    public enum BuiltInParameter { WALL_KEY_REF_PARAM, WALL_BASE_OFFSET, WALL_HEIGHT_TYPE, WALL_USER_HEIGHT_PARAM }
    public enum BuiltInCategory { OST_Views, OST_AreaSchemes }
    public enum ViewType { AreaPlan }
    public enum WorksetKind { UserWorkset, StandardWorkset }
    public enum UnitType { UT_Length }
    public enum WallKind { Basic, Curtain }

    public class ForgeTypeId
    {
        internal ForgeTypeId(string typeId) { TypeId = typeId; }

        public string TypeId { get; }
    }

    public static class SpecTypeId
    {
        public static ForgeTypeId Length { get; } = new ForgeTypeId("spec:length");
    }

    public class APIObject { }

    public class ElementId
    {
        public ElementId(int id) { IntegerValue = id; }

        public int IntegerValue { get; }

        public static ElementId InvalidElementId => new ElementId(-1);

        public static bool operator ==(ElementId a, ElementId b) => a?.IntegerValue == b?.IntegerValue;
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
        public override bool Equals(object obj) => obj is ElementId other && other == this;
        public override int GetHashCode() => IntegerValue;
    }

    public class XYZ
    {
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

        public static XYZ Zero => new XYZ(0, 0, 0);

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public XYZ CrossProduct(XYZ v) => new XYZ(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        public double DotProduct(XYZ v) => X * v.X + Y * v.Y + Z * v.Z;
        public XYZ Normalize() => this * (1 / Math.Sqrt(DotProduct(this)));
        public double DistanceTo(XYZ p) => Math.Sqrt((p - this).DotProduct(p - this));

        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator *(XYZ v, double f) => new XYZ(v.X * f, v.Y * f, v.Z * f);
    }

    public class UV
    {
        public UV(double u, double v) { U = u; V = v; }

        public double U { get; }
        public double V { get; }
    }

    /// <summary>Only straight curves are made here.</summary>
    public abstract class Curve
    {
        private readonly XYZ start, end;

        internal Curve(XYZ start, XYZ end) { this.start = start; this.end = end; }

        public XYZ GetEndPoint(int index) => index == 0 ? start : end;
    }

    public class Line : Curve
    {
        private Line(XYZ start, XYZ end) : base(start, end) { }

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2) => new Line(endpoint1, endpoint2);
    }

    public class Transform
    {
        internal Transform(XYZ origin, XYZ basisX, XYZ basisY, XYZ basisZ)
        {
            Origin = origin;
            BasisX = basisX;
            BasisY = basisY;
            BasisZ = basisZ;
        }

        public XYZ Origin { get; }
        public XYZ BasisX { get; }
        public XYZ BasisY { get; }
        public XYZ BasisZ { get; }
    }

    public abstract class Location { }

    /// <summary>
    /// Rotation has a setter in this stub; Revit's LocationPoint.Rotation is read-only, and an
    /// element is turned with Rotate instead.
    /// </summary>
    public class LocationPoint : Location
    {
        internal LocationPoint(XYZ point) { Point = point; }

        public XYZ Point { get; set; }

        /// <summary>Radians about the vertical axis.</summary>
        public double Rotation { get; set; }
    }

    public class LocationCurve : Location
    {
        internal LocationCurve(Curve curve) { Curve = curve; }

        public Curve Curve { get; set; }
    }

    public class CurveArray : IEnumerable<Curve>
    {
        private readonly List<Curve> curves = new List<Curve>();

        public int Size => curves.Count;

        public void Append(Curve curve) => curves.Add(curve);

        public IEnumerator<Curve> GetEnumerator() => curves.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CurveLoop : IEnumerable<Curve>
    {
        private readonly List<Curve> curves = new List<Curve>();

        /// <summary>A loop stays contiguous: each curve starts where the one before it ends.</summary>
        public void Append(Curve curve)
        {
            if (curves.Count > 0 && !EndMeets(curve))
                throw new ArgumentException("The curve does not start where the loop ends.");
            curves.Add(curve);
        }

        public bool IsOpen() => curves.Count < 2 || !EndMeets(curves[0]);

        private bool EndMeets(Curve next) => curves[curves.Count - 1].GetEndPoint(1).DistanceTo(next.GetEndPoint(0)) <= 1e-6;

        public IEnumerator<Curve> GetEnumerator() => curves.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Parameter
    {
        internal Parameter(object value) { Value = value; }

        internal object Value { get; set; }

        public int AsInteger() => (int)Value;
        public double AsDouble() => (double)Value;
        public string AsString() => (string)Value;
        public ElementId AsElementId() => (ElementId)Value;

        public void Set(double value) => Value = value;
        public void Set(int value) => Value = value;
        public void Set(ElementId value) => Value = value;
    }

    public class Document
    {
        private readonly SortedDictionary<int, Element> elements = new SortedDictionary<int, Element>();
        private readonly WorksetTable worksetTable = new WorksetTable();
        private int nextId = 1;

        public Document(string versionNumber)
        {
            Application = new ApplicationServices.Application(versionNumber);
            Create = new Creation.Document(this);
        }

        public ApplicationServices.Application Application { get; }
        public Creation.Document Create { get; }

        /// <summary>True while a transaction is open on the document.</summary>
        public bool IsModifiable { get; internal set; }

        internal IEnumerable<Element> Elements => elements.Values;

        internal ElementId Add(Element element)
        {
            elements[nextId] = element;
            return new ElementId(nextId++);
        }

        public Element GetElement(ElementId id) => elements.TryGetValue(id.IntegerValue, out var element) ? element : null;

        /// <summary>
        /// Only the listed ids are removed here. Revit also deletes the elements that depend on
        /// them and includes their ids in the returned collection.
        /// </summary>
        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
        {
            var deleted = new List<ElementId>();
            foreach (var id in elementIds)
                if (elements.Remove(id.IntegerValue)) deleted.Add(id);
            return deleted;
        }

        /// <summary>Every change here takes effect at once, so there is nothing left to regenerate.</summary>
        public void Regenerate() { }

        /// <summary>In place of the DWG writer: writes folder/name.dwg as text, one exported view's name a line.</summary>
        public bool Export(string folder, string name, ICollection<ElementId> views, DWGExportOptions options)
        {
            File.WriteAllLines(Path.Combine(folder, name + ".dwg"), views.Select(id => GetElement(id).Name));
            return true;
        }

        public WorksetTable GetWorksetTable() => worksetTable;
    }

    public class DWGExportOptions { }

    public class Element
    {
        private readonly Dictionary<string, Parameter> parameters = new Dictionary<string, Parameter>();
        private ElementId typeId = ElementId.InvalidElementId;

        /// <summary>Every element has Comments, Mark and the Workset it is in, the document's active one at first.</summary>
        protected Element(Document document)
        {
            Document = document;
            AddParameter("Comments", "");
            AddParameter("Mark", "");
            AddParameter("Workset", document.GetWorksetTable().GetActiveWorksetId().IntegerValue);
            Id = document.Add(this);
        }

        public Document Document { get; }
        public ElementId Id { get; }
        public string UniqueId { get; } = Guid.NewGuid().ToString();
        public string Name { get; set; } = "";
        public bool Pinned { get; set; }
        public ElementId LevelId { get; internal set; } = ElementId.InvalidElementId;
        public Location Location { get; internal set; }

        /// <summary>Moving an element to another workset is setting its Workset parameter.</summary>
        public WorksetId WorksetId => new WorksetId(LookupParameter("Workset").AsInteger());

        public ElementId GetTypeId() => typeId;

        public void ChangeTypeId(ElementId typeId) => this.typeId = typeId;

        /// <summary>
        /// Parameters are found by the enum's name in this stub, so
        /// LookupParameter("WALL_USER_HEIGHT_PARAM") finds a value here. Revit's LookupParameter
        /// matches a parameter's display name instead.
        /// </summary>
        public Parameter get_Parameter(BuiltInParameter parameterId) => LookupParameter(parameterId.ToString());

        public Parameter LookupParameter(string name) => parameters.TryGetValue(name, out var parameter) ? parameter : null;

        public virtual AnalyticalModel GetAnalyticalModel() => null;

        internal void AddParameter(object name, object value) => parameters[name.ToString()] = new Parameter(value);
    }

    public class Level : Element
    {
        public Level(Document document) : base(document) { }

        public double Elevation { get; set; }
    }

    public class ReferencePlane : Element
    {
        public ReferencePlane(Document document) : base(document) { }
    }

    public class RoofType : Element
    {
        public RoofType(Document document) : base(document) { }
    }

    public class AreaScheme : Element
    {
        public AreaScheme(Document document) : base(document) { }
    }

    public class BuildingPadType : Element
    {
        public BuildingPadType(Document document) : base(document) { }
    }

    public class WallType : Element
    {
        public WallType(Document document) : base(document) { }

        public double Width { get; set; }
        public WallKind Kind { get; set; }
    }

    public class Family : Element
    {
        public Family(Document document) : base(document) { }

        public bool IsInPlace { get; set; }
    }

    /// <summary>A symbol starts inactive, as a freshly loaded one does.</summary>
    public class FamilySymbol : Element
    {
        public FamilySymbol(Document document) : base(document) { }

        public Family Family { get; set; }
        public bool IsActive { get; private set; }

        public void Activate() => IsActive = true;
    }

    public class SketchPlane : Element
    {
        internal SketchPlane(Document document) : base(document) { }
    }

    public class ModelCurve : Element
    {
        internal ModelCurve(Document document, Curve curve, SketchPlane sketchPlane) : base(document)
        {
            GeometryCurve = curve;
            SketchPlane = sketchPlane;
        }

        public Curve GeometryCurve { get; }
        public SketchPlane SketchPlane { get; }

        internal static ModelCurveArray Of(Document document, CurveArray curves)
        {
            var array = new ModelCurveArray();
            foreach (var curve in curves) array.Append(new ModelCurve(document, curve, null));
            return array;
        }
    }

    public class ModelCurveArray
    {
        private readonly List<ModelCurve> curves = new List<ModelCurve>();

        public int Size => curves.Count;

        public void Append(ModelCurve curve) => curves.Add(curve);

        public ModelCurve get_Item(int index) => curves[index];
    }

    public class Opening : Element
    {
        internal Opening(Document document, CurveArray boundaryCurves) : base(document) { BoundaryCurves = boundaryCurves; }

        public CurveArray BoundaryCurves { get; }
    }

    public class Area : Element
    {
        internal Area(Document document) : base(document) { }
    }

    public class ExtrusionRoof : Element
    {
        private readonly ModelCurveArray profile;

        internal ExtrusionRoof(Document document, ModelCurveArray profile) : base(document) { this.profile = profile; }

        public ModelCurveArray GetProfile() => profile;
    }

    public class FootPrintRoof : Element
    {
        private readonly ModelCurveArray footprint;
        private readonly Dictionary<ModelCurve, (bool defines, double angle)> slopes = new Dictionary<ModelCurve, (bool, double)>();

        internal FootPrintRoof(Document document, ModelCurveArray footprint) : base(document) { this.footprint = footprint; }

        public ModelCurveArray[] GetProfiles() => new[] { footprint };

        private (bool defines, double angle) Slope(ModelCurve edge) => slopes.TryGetValue(edge, out var slope) ? slope : default;

        public bool get_DefinesSlope(ModelCurve edge) => Slope(edge).defines;
        public void set_DefinesSlope(ModelCurve edge, bool defines) => slopes[edge] = (defines, Slope(edge).angle);
        public double get_SlopeAngle(ModelCurve edge) => Slope(edge).angle;
        public void set_SlopeAngle(ModelCurve edge, double angle) => slopes[edge] = (Slope(edge).defines, angle);
    }

    public class ViewPlan : Element
    {
        private ViewPlan(Document document, ViewType viewType, AreaScheme areaScheme, ElementId levelId) : base(document)
        {
            ViewType = viewType;
            AreaScheme = areaScheme;
            LevelId = levelId;
            Name = document.GetElement(levelId).Name;
            SketchPlane = new SketchPlane(document);
        }

        public ViewType ViewType { get; }
        public AreaScheme AreaScheme { get; }
        public SketchPlane SketchPlane { get; }

        public static ViewPlan CreateAreaPlan(Document document, ElementId areaSchemeId, ElementId levelId) =>
            new ViewPlan(document, ViewType.AreaPlan,
                document.GetElement(areaSchemeId) as AreaScheme ?? throw new ArgumentException("Not an area scheme.", nameof(areaSchemeId)),
                levelId);
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> elements;

        public FilteredElementCollector(Document document) { elements = document.Elements.ToList(); }

        public FilteredElementCollector OfClass(Type type)
        {
            elements = elements.Where(type.IsInstanceOfType);
            return this;
        }

        public FilteredElementCollector OfCategory(BuiltInCategory category)
        {
            // Only views, matched as ViewPlan, and area schemes pass here, and any other category
            // gives nothing. Revit filters by each element's own category.
            elements = elements.Where(e => category switch
            {
                BuiltInCategory.OST_Views => e is ViewPlan,
                BuiltInCategory.OST_AreaSchemes => e is AreaScheme,
                _ => false,
            });
            return this;
        }

        public IEnumerator<Element> GetEnumerator() => elements.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class WorksetId
    {
        public WorksetId(int id) { IntegerValue = id; }

        public int IntegerValue { get; }
    }

    public class Workset
    {
        internal Workset(int id, string name, WorksetKind kind)
        {
            Id = new WorksetId(id);
            Name = name;
            Kind = kind;
        }

        public WorksetId Id { get; }
        public string Name { get; }
        public WorksetKind Kind { get; }

        public static Workset Create(Document document, string name)
        {
            var worksets = document.GetWorksetTable().Worksets;
            // Duplicate names are accepted here, while Revit requires a unique workset name.
            var workset = new Workset(worksets.Count, name, WorksetKind.UserWorkset);
            worksets.Add(workset);
            return workset;
        }
    }

    /// <summary>A document starts with the user workset Workset1, which is active, and a standards workset.</summary>
    public class WorksetTable
    {
        internal readonly List<Workset> Worksets = new List<Workset>
        {
            new Workset(0, "Workset1", WorksetKind.UserWorkset),
            new Workset(1, "Project Standards", WorksetKind.StandardWorkset),
        };

        public Workset GetWorkset(WorksetId id) => Worksets.FirstOrDefault(w => w.Id.IntegerValue == id.IntegerValue);

        /// <summary>
        /// The active workset is always the first one here, whereas Revit lets the active workset
        /// be changed.
        /// </summary>
        public WorksetId GetActiveWorksetId() => Worksets[0].Id;
    }

    public class FilteredWorksetCollector : IEnumerable<Workset>
    {
        private IEnumerable<Workset> worksets;

        public FilteredWorksetCollector(Document document) { worksets = document.GetWorksetTable().Worksets.ToList(); }

        public FilteredWorksetCollector OfKind(WorksetKind worksetKind)
        {
            worksets = worksets.Where(w => w.Kind == worksetKind);
            return this;
        }

        public IList<Workset> ToWorksets() => worksets.ToList();

        public IEnumerator<Workset> GetEnumerator() => worksets.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Wall : Element
    {
        internal readonly bool[] JoinAllowed = { true, true };

        private Wall(Document document, Curve curve, ElementId wallTypeId, ElementId levelId, double height, double offset, bool flip) : base(document)
        {
            Location = new LocationCurve(curve);
            ChangeTypeId(wallTypeId);
            LevelId = levelId;
            AddParameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM, height);
            AddParameter(BuiltInParameter.WALL_BASE_OFFSET, offset);
            AddParameter(BuiltInParameter.WALL_KEY_REF_PARAM, 0);
            AddParameter(BuiltInParameter.WALL_HEIGHT_TYPE, ElementId.InvalidElementId);
            Flipped = flip;
            if ((document.GetElement(wallTypeId) as WallType)?.Kind == WallKind.Curtain) CurtainGrid = new CurtainGrid(this);
        }

        public CurtainGrid CurtainGrid { get; }
        public bool Flipped { get; private set; }

        /// <summary>The horizontal unit normal left of the wall's line, or right of it once flipped.</summary>
        public XYZ Orientation
        {
            get
            {
                var curve = ((LocationCurve)Location).Curve;
                var d = curve.GetEndPoint(1) - curve.GetEndPoint(0);
                return new XYZ(-d.Y, d.X, 0).Normalize() * (Flipped ? -1 : 1);
            }
        }

        public void Flip() => Flipped = !Flipped;

        /// <summary>
        /// The structural flag is ignored by both Create overloads in this stub; in Revit it makes
        /// the new wall structural.
        /// </summary>
        public static Wall Create(Document document, Curve curve, ElementId wallTypeId, ElementId levelId, double height, double offset, bool flip, bool structural) =>
            new Wall(document, curve, wallTypeId, levelId, height, offset, flip);

        /// <summary>
        /// A wall from a vertical profile: its line runs along the profile's foot between its two
        /// horizontal extremes, and its top is attached to its level.
        /// </summary>
        public static Wall Create(Document document, IList<Curve> profile, ElementId wallTypeId, ElementId levelId, bool structural)
        {
            var points = profile.Select(c => c.GetEndPoint(0)).OrderBy(p => Math.Round(p.X, 9)).ThenBy(p => Math.Round(p.Y, 9)).ToList();
            double bottom = points.Min(p => p.Z), top = points.Max(p => p.Z);
            var line = Line.CreateBound(new XYZ(points[0].X, points[0].Y, bottom), new XYZ(points[points.Count - 1].X, points[points.Count - 1].Y, bottom));
            var wall = new Wall(document, line, wallTypeId, levelId, top - bottom, 0, false);
            wall.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE).Set(levelId);
            return wall;
        }
    }

    public static class WallUtils
    {
        public static void AllowWallJoinAtEnd(Wall wall, int end) => wall.JoinAllowed[end] = true;
        public static void DisallowWallJoinAtEnd(Wall wall, int end) => wall.JoinAllowed[end] = false;
        public static bool IsWallJoinAllowedAtEnd(Wall wall, int end) => wall.JoinAllowed[end];
    }

    public class CurtainGridLine : Element
    {
        internal CurtainGridLine(Document document, bool isUGridLine) : base(document) { IsUGridLine = isUGridLine; }

        public bool IsUGridLine { get; }
    }

    public class CurtainGrid : APIObject
    {
        private readonly Wall wall;
        private readonly List<ElementId> lines = new List<ElementId>(), panels = new List<ElementId>();
        private string panelsMadeFor;

        internal CurtainGrid(Wall wall) { this.wall = wall; }

        public ICollection<ElementId> GetUGridLineIds() => Lines(true);
        public ICollection<ElementId> GetVGridLineIds() => Lines(false);

        private List<ElementId> Lines(bool u) =>
            lines.Where(id => wall.Document.GetElement(id) is CurtainGridLine line && line.IsUGridLine == u).ToList();

        /// <summary>
        /// A U line runs along the wall at the position's height, a V line up the wall at its place
        /// along it; the position must lie inside the wall.
        /// </summary>
        public CurtainGridLine AddGridLine(bool isUGridLine, XYZ position, bool oneSegmentOnly)
        {
            var curve = ((LocationCurve)wall.Location).Curve;
            var start = curve.GetEndPoint(0);
            var d = curve.GetEndPoint(1) - start;
            var run = new XYZ(d.X, d.Y, 0);
            double along = (position - start).DotProduct(run) / run.DotProduct(run);
            var off = position - start - run * along;
            double height = wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).AsDouble();
            double halfWidth = ((WallType)wall.Document.GetElement(wall.GetTypeId())).Width / 2;
            if (along <= 0 || along >= 1 || off.Z <= 0 || off.Z >= height || Math.Sqrt(off.X * off.X + off.Y * off.Y) > halfWidth + 1e-6)
                throw new ArgumentException("The position does not lie on the curtain wall.", nameof(position));
            // oneSegmentOnly is ignored here, so every line counts as spanning the whole grid. In
            // Revit, true adds only the segment that holds the position.
            var line = new CurtainGridLine(wall.Document, isUGridLine);
            lines.Add(line.Id);
            return line;
        }

        /// <summary>The cells between the grid lines, (U lines + 1) x (V lines + 1), made anew when the lines change.</summary>
        public ICollection<ElementId> GetPanelIds()
        {
            var u = Lines(true);
            var v = Lines(false);
            var current = string.Join(",", u.Select(id => id.IntegerValue)) + "|" + string.Join(",", v.Select(id => id.IntegerValue));
            if (current != panelsMadeFor)
            {
                wall.Document.Delete(panels);
                panels.Clear();
                for (int i = 0; i < (u.Count + 1) * (v.Count + 1); i++) panels.Add(new Panel(wall.Document, wall).Id);
                panelsMadeFor = current;
            }
            return panels.ToList();
        }
    }

    public class FamilyInstance : Element
    {
        internal FamilyInstance(Document document, Element host, ElementId levelId) : base(document)
        {
            Host = host;
            LevelId = levelId;
        }

        public Element Host { get; }
        public StructuralType StructuralType { get; internal set; }
        public bool CanFlipHand { get; set; } = true;
        public bool CanFlipFacing { get; set; } = true;
        public bool HandFlipped { get; private set; }
        public bool FacingFlipped { get; private set; }

        /// <summary>A structural column is slanted when its Column Style is not 0, vertical.</summary>
        public bool IsSlantedColumn => StructuralType == StructuralType.Column && LookupParameter("Column Style").AsInteger() != 0;

        public FamilySymbol Symbol
        {
            get => Document.GetElement(GetTypeId()) as FamilySymbol;
            set => ChangeTypeId(value.Id);
        }

        public void flipHand() => HandFlipped = !HandFlipped;
        public void flipFacing() => FacingFlipped = !FacingFlipped;

        public override AnalyticalModel GetAnalyticalModel() => StructuralType == StructuralType.Column ? new AnalyticalModel(this) : null;
    }

    public class Panel : FamilyInstance
    {
        internal Panel(Document document, Wall host) : base(document, host, host.LevelId) { }
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural, Column }

    public class AnalyticalModel
    {
        private readonly FamilyInstance column;

        internal AnalyticalModel(FamilyInstance column) { this.column = column; }

        /// <summary>Origin at the column's point, X turned by its rotation about the vertical, Z up.</summary>
        public Transform GetLocalCoordinateSystem()
        {
            var location = (LocationPoint)column.Location;
            double cos = Math.Cos(location.Rotation), sin = Math.Sin(location.Rotation);
            return new Transform(location.Point, new XYZ(cos, sin, 0), new XYZ(-sin, cos, 0), new XYZ(0, 0, 1));
        }
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class RailingType : Element
    {
        public RailingType(Document document) : base(document) { }
    }

    public class Railing : Element
    {
        private readonly List<Curve> path;

        private Railing(Document document, CurveLoop path, ElementId typeId, ElementId levelId) : base(document)
        {
            this.path = path.ToList();
            ChangeTypeId(typeId);
            LevelId = levelId;
        }

        public IList<Curve> GetPath() => path;

        public static Railing Create(Document document, CurveLoop curveLoop, ElementId railingTypeId, ElementId baseLevelId) =>
            new Railing(document, curveLoop, railingTypeId, baseLevelId);
    }

    public class BuildingPad : Element
    {
        private readonly IList<CurveLoop> boundary;

        private BuildingPad(Document document, ElementId typeId, ElementId levelId, IList<CurveLoop> boundary) : base(document)
        {
            this.boundary = boundary;
            ChangeTypeId(typeId);
            LevelId = levelId;
        }

        public IList<CurveLoop> GetBoundary() => boundary;

        public static BuildingPad Create(Document document, ElementId typeId, ElementId levelId, IList<CurveLoop> curveLoops) =>
            curveLoops.Any(loop => loop.IsOpen())
                ? throw new ArgumentException("A building pad's boundary loops must be closed.", nameof(curveLoops))
                : new BuildingPad(document, typeId, levelId, curveLoops);
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public class Document
    {
        private readonly DB.Document document;

        internal Document(DB.Document document) { this.document = document; }

        public ModelCurve NewAreaBoundaryLine(SketchPlane sketchPlane, Curve geometryCurve, ViewPlan areaView) =>
            new ModelCurve(document, geometryCurve, sketchPlane) { LevelId = areaView.LevelId };

        /// <summary>Revit refuses a symbol that is not active.</summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Element host, Level level, StructuralType structuralType)
        {
            if (!symbol.IsActive) throw new InvalidOperationException("The family symbol is not active.");
            var instance = new FamilyInstance(document, host, level.Id) { Location = new LocationPoint(location), StructuralType = structuralType, Symbol = symbol };
            if (structuralType == StructuralType.Column) instance.AddParameter("Column Style", 0);
            return instance;
        }

        public Opening NewOpening(Level bottomLevel, Level topLevel, CurveArray profile)
        {
            var opening = new Opening(document, profile) { LevelId = bottomLevel.Id };
            opening.AddParameter("Top Constraint", topLevel.Id);
            return opening;
        }

        /// <summary>The area lies on the view's level at (u, v).</summary>
        public Area NewArea(ViewPlan areaView, UV point)
        {
            var level = (Level)document.GetElement(areaView.LevelId);
            return new Area(document) { LevelId = level.Id, Location = new LocationPoint(new XYZ(point.U, point.V, level.Elevation)) };
        }

        public ExtrusionRoof NewExtrusionRoof(CurveArray profile, ReferencePlane refPlane, Level level, RoofType roofType, double extrusionStart, double extrusionEnd)
        {
            var roof = new ExtrusionRoof(document, ModelCurve.Of(document, profile)) { LevelId = level.Id };
            roof.ChangeTypeId(roofType.Id);
            roof.AddParameter("Work Plane", refPlane.Id);
            roof.AddParameter("Extrusion Start", extrusionStart);
            roof.AddParameter("Extrusion End", extrusionEnd);
            return roof;
        }

        /// <summary>Hands back one model curve for each footprint curve, in order.</summary>
        public FootPrintRoof NewFootPrintRoof(CurveArray footPrint, Level level, RoofType roofType, out ModelCurveArray footPrintToModelCurvesMapping)
        {
            if (footPrint == null) throw new Exceptions.ArgumentNullException(nameof(footPrint));
            if (level == null) throw new Exceptions.ArgumentNullException(nameof(level));
            if (roofType == null) throw new Exceptions.ArgumentNullException(nameof(roofType));
            // The footprint is not checked to form a closed loop here, which Revit requires of a
            // footprint roof.
            footPrintToModelCurvesMapping = ModelCurve.Of(document, footPrint);
            var roof = new FootPrintRoof(document, footPrintToModelCurvesMapping) { LevelId = level.Id };
            roof.ChangeTypeId(roofType.Id);
            return roof;
        }
    }
}
