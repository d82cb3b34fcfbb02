// Stand-in for RevitNodes, Dynamo for Revit's node library: the wrappers that carry Revit elements
// through a graph, and the conversions between Dynamo's metres and Revit's feet.
using System;
using System.Linq;
using Autodesk.DesignScript.Geometry;
using RevitServices.Transactions;
using DB = Autodesk.Revit.DB;

namespace Revit.Elements
{
    public abstract class Element
    {
        internal bool IsRevitOwned;

        protected Element() { }

        private protected Element(DB.Element element) { Held = element; }

        private protected DB.Element Held { get; set; }

        public abstract DB.Element InternalElement { get; }

        protected DB.ElementId InternalElementId { get; set; }

        protected string InternalUniqueId { get; set; }

        public int Id => InternalElement.Id.IntegerValue;

        protected void SafeInit(Action init) => init();

        public object GetParameterValueByName(string parameterName) => Parameter(parameterName).Value;

        /// <summary>The value takes the parameter's own storage type.</summary>
        public Element SetParameterByName(string parameterName, object value)
        {
            var parameter = Parameter(parameterName);
            TransactionManager.Instance.EnsureInTransaction(InternalElement.Document);
            parameter.Value = parameter.Value is IConvertible && value is IConvertible
                ? Convert.ChangeType(value, parameter.Value.GetType())
                : value;
            TransactionManager.Instance.TransactionTaskDone();
            return this;
        }

        private DB.Parameter Parameter(string name) =>
            InternalElement.LookupParameter(name) ?? throw new InvalidOperationException($"The element has no parameter named {name}.");
    }

    public class UnknownElement : Element
    {
        internal UnknownElement(DB.Element element) : base(element) { }

        public override DB.Element InternalElement => Held;
    }

    public class Wall : Element
    {
        internal Wall(DB.Element element) : base(element) { }

        public override DB.Element InternalElement => Held;
    }

    public class WallType : Element
    {
        internal WallType(DB.Element element) : base(element) { }

        public override DB.Element InternalElement => Held;
    }

    public class Level : Element
    {
        internal Level(DB.Element element) : base(element) { }

        public override DB.Element InternalElement => Held;
    }

    public class FamilyInstance : Element
    {
        internal FamilyInstance(DB.Element element) : base(element) { }

        public override DB.Element InternalElement => Held;
    }

    public class CurtainPanel : FamilyInstance
    {
        internal CurtainPanel(DB.Element element) : base(element) { }
    }

    public class FamilyType : Element
    {
        internal FamilyType(DB.Element element) : base(element) { }

        public override DB.Element InternalElement => Held;
    }

    public class ModelCurve : Element
    {
        internal ModelCurve(DB.Element element) : base(element) { }

        public override DB.Element InternalElement => Held;
    }

    public class ReferencePlane : Element
    {
        internal ReferencePlane(DB.Element element) : base(element) { }

        public override DB.Element InternalElement => Held;
    }

    public class RoofType : Element
    {
        internal RoofType(DB.Element element) : base(element) { }

        public override DB.Element InternalElement => Held;
    }

    public class PlanView : Element
    {
        protected PlanView() { }

        internal PlanView(DB.Element element) : base(element) { }

        public override DB.Element InternalElement => Held;

        protected void InternalSetPlanView(DB.ViewPlan view)
        {
            Held = view;
            InternalElementId = view.Id;
            InternalUniqueId = view.UniqueId;
        }
    }

    public static class ElementWrapper
    {
        /// <summary>Wraps each Revit element in the wrapper of its kind.</summary>
        public static Element ToDSType(this DB.Element element, bool isRevitOwned)
        {
            // RevitNodes gives many more Revit kinds, such as floors, grids and rooms, their own
            // wrapper classes; this stub knows only the cases listed, so every other element
            // becomes an UnknownElement.
            Element wrapper = element switch
            {
                null => null,
                DB.Wall _ => new Wall(element),
                DB.WallType _ => new WallType(element),
                DB.Level _ => new Level(element),
                DB.Panel _ => new CurtainPanel(element),
                DB.FamilyInstance _ => new FamilyInstance(element),
                DB.FamilySymbol _ => new FamilyType(element),
                DB.ModelCurve _ => new ModelCurve(element),
                DB.ViewPlan _ => new PlanView(element),
                DB.RoofType _ => new RoofType(element),
                DB.ReferencePlane _ => new ReferencePlane(element),
                _ => new UnknownElement(element),
            };
            if (wrapper != null) wrapper.IsRevitOwned = isRevitOwned;
            return wrapper;
        }
    }
}

namespace Revit.GeometryConversion
{
    public static class UnitConverter
    {
        /// <summary>Dynamo's lengths are metres, Revit's internal lengths feet.</summary>
        internal const double FeetPerMetre = 1 / 0.3048;

        /// <summary>The current document's Revit version, which says which units API the host has.</summary>
        private static int HostVersion => int.Parse(RevitServices.Persistence.DocumentManager.Instance.CurrentDBDocument.Application.VersionNumber);

        /// <summary>The units API before 2021, gone from hosts of 2022 on.</summary>
        public static double DynamoToHostFactor(DB.UnitType unitType) => unitType switch
        {
            _ when HostVersion >= 2022 => throw new MissingMethodException("Revit " + HostVersion + " has no UnitType."),
            DB.UnitType.UT_Length => FeetPerMetre,
            _ => throw new ArgumentOutOfRangeException(nameof(unitType)),
        };

        /// <summary>The units API from 2021 on.</summary>
        public static double DynamoToHostFactor(DB.ForgeTypeId specTypeId) =>
            HostVersion < 2021 ? throw new MissingMethodException("Revit " + HostVersion + " has no ForgeTypeId.")
            : specTypeId.TypeId == DB.SpecTypeId.Length.TypeId ? FeetPerMetre : throw new ArgumentOutOfRangeException(nameof(specTypeId));
    }

    public static class GeometryPrimitiveConverter
    {
        private static double Factor(bool convertUnits) => convertUnits ? UnitConverter.FeetPerMetre : 1;

        public static DB.XYZ ToXyz(this Point pt, bool convertUnits = true)
        {
            double f = Factor(convertUnits);
            return new DB.XYZ(pt.X * f, pt.Y * f, pt.Z * f);
        }

        public static Point ToPoint(this DB.XYZ xyz, bool convertUnits = true)
        {
            double f = Factor(convertUnits);
            return Point.ByCoordinates(xyz.X / f, xyz.Y / f, xyz.Z / f);
        }

        public static CoordinateSystem ToCoordinateSystem(this DB.Transform t, bool convertUnits = true) =>
            new CoordinateSystem(t.Origin.ToPoint(convertUnits), ToVector(t.BasisX), ToVector(t.BasisY), ToVector(t.BasisZ));

        private static Vector ToVector(DB.XYZ v) => new Vector(v.X, v.Y, v.Z);

        public static double ToDegrees(this double radians) => radians * 180 / Math.PI;

        public static double ToRadians(this double degrees) => degrees * Math.PI / 180;
    }

    /// <summary>
    /// RevitNodes also turns arcs, circles, ellipses and NURBS curves into Revit curves; this stub
    /// converts only a Line and throws ArgumentException for any other curve, so nodes that pass
    /// other curves fail here.
    /// </summary>
    public static class ProtoToRevitCurve
    {
        /// <summary>Lines are the only curves that convert to one Revit curve here.</summary>
        public static DB.Curve ToRevitType(this Curve crv, bool performHostUnitConversion = true) =>
            crv is Line line
                ? DB.Line.CreateBound(line.StartPoint.ToXyz(performHostUnitConversion), line.EndPoint.ToXyz(performHostUnitConversion))
                : throw new ArgumentException("Only a line converts to one Revit curve.", nameof(crv));
    }
}

namespace Revit.GeometryReferences
{
    /// <summary>A reference to a Revit element's curve; ZenviLin imports this namespace and uses nothing in it.</summary>
    public class ElementCurveReference { }
}
