/*
 * Provides Dynamo nodes that read and edit elements in the current Revit document, plus a few pure
 * geometry and list helpers. Every node that changes Revit takes the document from DocumentManager
 * and wraps its edits between EnsureInTransaction and TransactionTaskDone. Values move between
 * Dynamo and Revit through the ToXyz, ToRevitType, ToPoint and ToDSType conversions.
 * ConvertExtensions turns a polycurve into the CurveArray that Opening needs to build a Revit
 * opening. ReflectionExtensions lets Opening.FromExisting set a field that the Opening class does
 * not itself declare.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using Autodesk.DesignScript.Geometry;
using Autodesk.DesignScript.Runtime;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using Dynamo.Graph.Nodes;

using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

using Revit.Elements;
using Revit.GeometryConversion;

using RevitServices.Persistence;
using RevitServices.Transactions;

namespace ZenviLin
{
    public static class BoundingBox
    {
        /// <summary>
        /// Places a point inside the box by treating u, v and w as fractions of each axis span, so
        /// 0 gives the min side, 1 gives the max side and the 0.5 defaults give the centre. Values
        /// outside 0..1 are not clamped and land outside the box.
        /// </summary>
        public static Autodesk.DesignScript.Geometry.Point Evaluate(
            Autodesk.DesignScript.Geometry.BoundingBox bbox,
            double u = 0.5,
            double v = 0.5,
            double w = 0.5)
        {
            var bb_min = bbox.MinPoint;
            var bb_max = bbox.MaxPoint;

            var x = Lerp(bb_min.X, bb_max.X, u);
            var y = Lerp(bb_min.Y, bb_max.Y, v);
            var z = Lerp(bb_min.Z, bb_max.Z, w);

            return Autodesk.DesignScript.Geometry.Point.ByCoordinates(x, y, z);
        }

        /// <summary>
        /// Each axis extent is max minus min, so a box from (1,0,0) to (4,2,5) gives X 3, Y 2 and Z
        /// 5. The dictionary keys match the MultiReturn names, which is how Dynamo splits the
        /// result into three outputs.
        /// </summary>
        [MultiReturn(new[] { "X", "Y", "Z" })]
        public static Dictionary<string, double> Dimensions(Autodesk.DesignScript.Geometry.BoundingBox bbox)
        {
            var minPoint = bbox.MinPoint;
            var maxPoint = bbox.MaxPoint;

            return new Dictionary<string, double>
            {
                { "X", maxPoint.X - minPoint.X },
                { "Y", maxPoint.Y - minPoint.Y },
                { "Z", maxPoint.Z - minPoint.Z },
            };
        }

        /// <summary>
        /// Linear interpolation. At t 0 it returns val1 and at t 1 it returns val2. For example,
        /// val1 2, val2 6 and t 0.75 give 0.75 * 4 + 2 = 5.
        /// </summary>
        private static double Lerp(
            double val1,
            double val2,
            double t
        ) => t * (val2 - val1) + val1;
    }

    public static class Column
    {
        /// <summary>
        /// Reads Revit's slanted-column flag from the wrapped element, which must be a Revit
        /// FamilyInstance for the as-cast to yield an object.
        /// </summary>
        public static bool IsSlanted(Revit.Elements.Element column)
        {
            Autodesk.Revit.DB.FamilyInstance revitColumn = column.InternalElement as Autodesk.Revit.DB.FamilyInstance;

            return revitColumn.IsSlantedColumn;
        }

        /// <summary>
        /// Takes the local coordinate system from the element's analytical model and converts it to
        /// a Dynamo CoordinateSystem, so the element must have an analytical model.
        /// </summary>
        public static CoordinateSystem CoordinateSystem(Revit.Elements.Element structuralColumn)
        {
            var element = structuralColumn.InternalElement;
            var analyticalModel = element.GetAnalyticalModel();

            var localCoordinateSystem = analyticalModel.GetLocalCoordinateSystem();
            return GeometryPrimitiveConverter.ToCoordinateSystem(localCoordinateSystem);
        }
    }

    /// <summary>
    /// Wraps a Revit CurtainGrid, which is not a Revit element. Its InternalElement is therefore
    /// typed as APIObject and kept out of the Dynamo VM.
    /// </summary>
    public class CurtainGrid
    {
        internal CurtainGrid(Autodesk.Revit.DB.CurtainGrid curtainGrid)
        {
            this.InternalRevitElement = curtainGrid;
        }

        internal Autodesk.Revit.DB.CurtainGrid InternalRevitElement { get; }

        [SupressImportIntoVM]
        public APIObject InternalElement => InternalRevitElement;

        [NodeCategory("ZenviLin")]
        public static CurtainGrid ByWall(Revit.Elements.Wall wall)
        {
            // The direct cast throws if the wrapped element is not a Revit Wall.
            var w = (Autodesk.Revit.DB.Wall)wall.InternalElement;
            return new CurtainGrid(w.CurtainGrid);
        }

        /// <summary>
        /// Adds one U or V grid line through each given point on the shared grid, inside a single
        /// transaction. It returns the same wrapper, so calls can be chained.
        /// </summary>
        [NodeCategory("ZenviLin")]
        public static CurtainGrid AddGridLine(
            CurtainGrid grid,
            Autodesk.DesignScript.Geometry.Point[] gridLocations,
            bool isUGrid = false,
            bool oneSegmentOnly = false,
            bool reset = false
        )
        {
            var doc = DocumentManager.Instance.CurrentDBDocument;
            TransactionManager.Instance.EnsureInTransaction(doc);
            
            // When reset is set, every existing U and V line is deleted before any new line is
            // added, so the grid ends up holding only this call's lines.
            if (reset)
            {
                // Union merges the two id sets without duplicates, so each grid line id is passed
                // to Delete once.
                var elems = grid.InternalRevitElement.GetUGridLineIds().Union(grid.InternalRevitElement.GetVGridLineIds());
                doc.Delete(elems.ToList());
            }

            foreach (var location in gridLocations)
            {
                // Each point is tried on its own, and a point that Revit rejects is silently
                // skipped while the remaining points are still added.
                try
                {
                    grid.InternalRevitElement.AddGridLine(isUGrid, location.ToXyz(), oneSegmentOnly);
                }
                catch { }
            }

            // Closes the transaction task even when no line was added or every point failed.
            TransactionManager.Instance.TransactionTaskDone();

            return grid;
        }

        [NodeCategory("ZenviLin")]
        public static IEnumerable<Revit.Elements.Element> GetPanels(CurtainGrid grid)
        {
            var doc = DocumentManager.Instance.CurrentDBDocument;

            // Select is deferred, so the panel elements are looked up each time the result is
            // enumerated. They are wrapped with isRevitOwned true.
            return grid.InternalRevitElement.GetPanelIds().Select(id => doc.GetElement(id).ToDSType(true));
        }
    }


    public static class Curve
    {
        /// <summary>
        /// Returns the offset curve that lies on a chosen side. A curve counts as straight when its
        /// length and its start-to-end distance differ by under 0.001.
        /// </summary>
        [NodeCategory("ZenviLin.Curve")]
        public static Autodesk.DesignScript.Geometry.Curve SmartOffset(
            Autodesk.DesignScript.Geometry.Curve curve,
            double offsetDist
        )
        {
            // Check if curve is flat.
            // If curve is flat, safely offset.
            if (Math.Abs(curve.Length - curve.StartPoint.DistanceTo(curve.EndPoint)) < 0.001)
            {
                // Direction × Z is horizontal and perpendicular to the line. For the line
                // (0,0,0)-(10,0,0) with offset 2, the vector is (0,-2,0) and the result runs
                // (0,-2,0)-(10,-2,0).
                var offsetVector = Autodesk.DesignScript.Geometry.Vector.ByTwoPoints(curve.StartPoint, curve.EndPoint).Cross(Autodesk.DesignScript.Geometry.Vector.ZAxis()).Normalized().Scale(offsetDist);

                return Autodesk.DesignScript.Geometry.Line.ByStartPointEndPoint(
                    curve.StartPoint.Add(offsetVector),
                    curve.EndPoint.Add(offsetVector));
            }

            // For curved input, both signed offsets are built, because the side that Offset picks
            // for a positive distance is not tied to the curve normal.
            var offsetCurve1 = curve.Offset(offsetDist);
            var offsetCurve2 = curve.Offset(-offsetDist);

            var options = new[] { offsetCurve1, offsetCurve2 };

            // The checkpoint is the midpoint pushed offsetDist along the normal. Ordering by
            // distance to it keeps the candidate that lies on the normal's side.
            var normalCheckpoint = curve.PointAtParameter(0.5).Add(curve.NormalAtParameter(0.5).Scale(offsetDist));
            var ordered = options.OrderBy(c => c.DistanceTo(normalCheckpoint));

            return ordered.First();
        }
    }

    public static class Plane
    {
        /// <summary>
        /// Returns the plane's origin and axes under keys that match the MultiReturn outputs. The Z
        /// key carries the plane normal.
        /// </summary>
        [MultiReturn(new[] { "O", "X", "Y", "Z" })]
        public static Dictionary<string, object> Deconstruct(Autodesk.DesignScript.Geometry.Plane plane)
        {
            return new Dictionary<string, object>
            {
                { "O", plane.Origin },
                { "X", plane.XAxis },
                { "Y", plane.YAxis },
                { "Z", plane.Normal }
            };
        }
    }

    public static class Point
    {
        /// <summary>
        /// Splits a point into its coordinates under keys that match the MultiReturn outputs.
        /// </summary>
        [MultiReturn(new[] { "X", "Y", "Z" })]
        public static Dictionary<string, double> Deconstruct(Autodesk.DesignScript.Geometry.Point point)
        {
            return new Dictionary<string, double>
            {
                { "X", point.X },
                { "Y", point.Y },
                { "Z", point.Z }
            };
        }
    }

    public static class Vector
    {
        /// <summary>
        /// Splits a vector into its components under keys that match the MultiReturn outputs.
        /// </summary>
        [MultiReturn(new[] { "X", "Y", "Z" })]
        public static Dictionary<string, double> Deconstruct(Autodesk.DesignScript.Geometry.Vector vector)
        {
            return new Dictionary<string, double>
            {
                { "X", vector.X },
                { "Y", vector.Y },
                { "Z", vector.Z },
            };
        }
    }


    public static class Element
    {
        /// <summary>
        /// Sets parameters by name, pairing parameterNames[i] with values[i], and returns the same
        /// element.
        /// </summary>
        public static Revit.Elements.Element SetParameterValuesByNames(
            Revit.Elements.Element element,
            string[] parameterNames,
            object[] values
        )
        {
            // The length check runs before any write, so mismatched lists leave the element
            // unchanged.
            if (parameterNames.Length != values.Length) throw new Exception("Parameter names and values must have matching list lengths!");

            for (int i = 0; i < parameterNames.Length; i++)
            {
                var pName = parameterNames[i];
                var val = values[i];
                // Names are applied in order, so a repeated name ends with its last value.
                element.SetParameterByName(pName, val);
            }

            return element;
        }

        /// <summary>
        /// Clears the pin flag inside a transaction. An element that is already unpinned stays
        /// unpinned.
        /// </summary>
        public static Revit.Elements.Element Unpin(Revit.Elements.Element element)
        {
            var revitElement = element.InternalElement;

            var doc = DocumentManager.Instance.CurrentDBDocument;
            TransactionManager.Instance.EnsureInTransaction(doc);
            revitElement.Pinned = false;
            TransactionManager.Instance.TransactionTaskDone();

            return element;
        }

        #region Filtering
        /// <summary>
        /// Resolves the element's type id to the type element in the current document and wraps it
        /// with isRevitOwned true.
        /// </summary>
        public static Revit.Elements.Element GetType(
            Revit.Elements.Element element
        )
        {
            var doc = DocumentManager.Instance.CurrentDBDocument;
            return doc.GetElement(element.InternalElement.GetTypeId()).ToDSType(true);
        }

        /// <summary>
        /// Keeps the elements whose type id equals the given type element's own id. The filter is
        /// deferred until the result is enumerated.
        /// </summary>
        public static IEnumerable<Revit.Elements.Element> FilterByType(
            IEnumerable<Revit.Elements.Element> elements,
            Revit.Elements.Element type
        ) => elements.Where(element => element.InternalElement.GetTypeId() == type.InternalElement.Id);

        /// <summary>
        /// object.Equals compares the runtime types as well as the values. A double 3.0 read from a
        /// parameter does not equal an integer 3, while a null value equals a null parameterValue.
        /// </summary>
        public static IEnumerable<Revit.Elements.Element> FilterByParameterValue(
            IEnumerable<Revit.Elements.Element> elements,
            string parameterName,
            object parameterValue
        ) => elements.Where(element => object.Equals(element.GetParameterValueByName(parameterName), parameterValue));

        #endregion


            #region Reflection

        /// <summary>
        /// Looks only at public properties of the element's runtime type. It returns null when the
        /// property is missing or the lookup or getter throws, so null can also mean the property's
        /// real value.
        /// </summary>
        public static object TryGetPropertyValue(Revit.Elements.Element element, string propertyName)
        {
            var obj = element.InternalElement;
            try
            {
                var prop = obj.GetType().GetProperty(propertyName);
                return prop?.GetValue(obj);
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Parameterless GetProperties returns public instance and static properties of the runtime
        /// type, including inherited public ones.
        /// </summary>
        public static List<string> GetPropertyNames(Revit.Elements.Element element)
        {
            var revitElement = element.InternalElement;
            return revitElement.GetType().GetProperties().Select(p => p.Name).ToList();
        }

        public static Revit.Elements.Element ById(int id)
        {
            var doc = DocumentManager.Instance.CurrentDBDocument;

            // Builds the ElementId from the integer and looks it up in the current document.
            var element = doc.GetElement(new ElementId(id));

            return element.ToDSType(true);
        }
        #endregion
    }

    internal static class ConvertExtensions
    {
        /// <summary>
        /// Converts each polycurve segment and appends it in the polycurve's order, so the array
        /// follows the path's sequence.
        /// </summary>
        public static CurveArray ToCurveArray(this PolyCurve pc)
        {
            var ca = new CurveArray();
            pc.Curves().ForEach(c => ca.Append(c.ToRevitType()));
            return ca;
        }

        /// <summary>
        /// Converts and appends the lines in array order.
        /// </summary>
        public static CurveArray ToCurveArray(this Autodesk.DesignScript.Geometry.Line[] lines)
        {
            var ca = new CurveArray();
            lines.ForEach(c => ca.Append(c.ToRevitType()));
            return ca;
        }

        /// <summary>
        /// Appends the converted segments in the polycurve's order, and Revit's CurveLoop expects
        /// each segment to continue from the previous one.
        /// </summary>
        public static CurveLoop ToCurveLoop(this Autodesk.DesignScript.Geometry.PolyCurve pc)
        {
            var curveLoop = new CurveLoop();
            pc.Curves().ForEach(c => curveLoop.Append(c.ToRevitType()));
            return curveLoop;
        }

        /// <summary>
        /// Converts each curve to its Revit form and keeps the input order.
        /// </summary>
        public static List<Autodesk.Revit.DB.Curve> ToCurveList(this Autodesk.DesignScript.Geometry.Curve[] curves)
        {
            return curves.Select(c => c.ToRevitType()).ToList();
        }
    }

    internal static class ReflectionExtensions
    {
        #region Private static helper functions
        /// <summary>
        /// Private members declared on a base class are not returned when searching a derived type.
        /// The loop therefore climbs BaseType until a match is found or it steps past object.
        /// </summary>
        private static PropertyInfo GetPropertyInfo(Type type, string propertyName)
        {
            PropertyInfo propInfo = null;

            do
            {
                propInfo = type.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                type = type.BaseType;
            } while (propInfo == null && type != null);

            return propInfo;
        }
        /// <summary>
        /// Uses the same climb as GetPropertyInfo, so it can reach private fields declared on any
        /// ancestor.
        /// </summary>
        private static FieldInfo GetFieldInfo(Type type, string fieldName)
        {
            FieldInfo fieldInfo = null;

            do
            {
                fieldInfo = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                type = type.BaseType;
            } while (fieldInfo == null && type != null);

            return fieldInfo;
        }
        #endregion

        #region Reflection extensions

        /// <summary>
        /// Throws ArgumentNullException on a null object, and ArgumentOutOfRangeException naming
        /// the runtime type when no class in the hierarchy declares the property.
        /// </summary>
        public static object GetPropertyValue(this object obj, string propertyName)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            Type objType = obj.GetType();
            PropertyInfo propInfo = GetPropertyInfo(objType, propertyName);

            if (propInfo == null)
            {
                throw new ArgumentOutOfRangeException("propertyName",
                    string.Format("Couldn't find property {0} in type {1}", propertyName, objType.FullName));
            }

            return propInfo.GetValue(obj, null);
        }

        /// <summary>
        /// Finds the property the same way as GetPropertyValue and writes it, so the property must
        /// have a setter of a compatible type.
        /// </summary>
        public static void SetPropertyValue(this object obj, string propertyName, object val)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            Type objType = obj.GetType();
            PropertyInfo propInfo = GetPropertyInfo(objType, propertyName);

            if (propInfo == null)
            {
                throw new ArgumentOutOfRangeException("propertyName",
                    string.Format("Couldn't find property {0} in type {1}", propertyName, objType.FullName));
            }

            propInfo.SetValue(obj, val, null);
        }

        /// <summary>
        /// Opening.FromExisting uses this to write IsRevitOwned, which the climb finds on a base
        /// class of Opening.
        /// </summary>
        public static void SetFieldValue(this object obj, string fieldName, object val)
        {
            if (obj == null) throw new ArgumentNullException("obj");

            Type objType = obj.GetType();
            FieldInfo fieldInfo = GetFieldInfo(objType, fieldName);

            if (fieldInfo == null)
            {
                throw new ArgumentOutOfRangeException("propertyName",
                    string.Format("Couldn't find property {0} in type {1}", fieldName, objType.FullName));
            }

            fieldInfo.SetValue(obj, val);
        }

        #endregion
    }

    public static class FamilyInstance
    {
        /// <summary>
        /// Returns null instead of throwing when either wrapper does not hold the expected Revit
        /// type. Otherwise it swaps the symbol in a transaction.
        /// </summary>
        [NodeCategory("ZenviLin")]
        public static Revit.Elements.Element SetType(Revit.Elements.FamilyInstance familyInstance, Revit.Elements.FamilyType familyType)
        {
            var revitFI = familyInstance.InternalElement as Autodesk.Revit.DB.FamilyInstance;
            if (revitFI == null) return null;

            var type = familyType.InternalElement as Autodesk.Revit.DB.FamilySymbol;
            if (type == null) return null;

            var doc = DocumentManager.Instance.CurrentDBDocument;

            TransactionManager.Instance.EnsureInTransaction(doc);
            revitFI.Symbol = type;
            TransactionManager.Instance.TransactionTaskDone();

            return familyInstance;
        }

        /// <summary>
        /// flipHand and flipFacing are toggles, so each one is called only when the current state
        /// differs from the request. With flipHand true and HandFlipped already true nothing
        /// happens, and with flipHand false and HandFlipped true the hand is flipped back.
        /// </summary>
        public static Revit.Elements.Element Flip(
            Revit.Elements.FamilyInstance familyInstance,
            bool flipHand = false,
            bool flipFacing = false
        )
        {
            var revitFI = familyInstance.InternalElement as Autodesk.Revit.DB.FamilyInstance;
            if (revitFI == null) return null;

            var doc = DocumentManager.Instance.CurrentDBDocument;

            TransactionManager.Instance.EnsureInTransaction(doc);
            // Calls flipHand only when the instance allows it and the requested hand state differs
            // from the current one.
            if ((revitFI.CanFlipHand & flipHand) && !revitFI.HandFlipped)
                revitFI.flipHand();

            if ((revitFI.CanFlipHand) && !flipHand && revitFI.HandFlipped)
                revitFI.flipHand();

            // The facing checks follow the same rule independently, so hand and facing can end in
            // any combination.
            if ((revitFI.CanFlipFacing & flipFacing) && !revitFI.FacingFlipped)
                revitFI.flipFacing();

            if ((revitFI.CanFlipFacing) && !flipFacing && revitFI.FacingFlipped)
                revitFI.flipFacing();

            TransactionManager.Instance.TransactionTaskDone();

            return familyInstance;
        }

        /// <summary>
        /// Curtain panel overload that is hidden from the library. It changes the symbol when the
        /// panel wraps a Revit FamilyInstance.
        /// </summary>
        [IsVisibleInDynamoLibrary(false)]
        public static Revit.Elements.Element SetType(Revit.Elements.CurtainPanel familyInstance, Revit.Elements.FamilyType familyType)
        {
            var revitFI = familyInstance.InternalElement as Autodesk.Revit.DB.FamilyInstance;
            if (revitFI == null) return null;

            var type = familyType.InternalElement as Autodesk.Revit.DB.FamilySymbol;
            if (type == null) return null;

            var doc = DocumentManager.Instance.CurrentDBDocument;

            TransactionManager.Instance.EnsureInTransaction(doc);
            revitFI.Symbol = type;
            TransactionManager.Instance.TransactionTaskDone();

            return familyInstance;
        }

        /// <summary>
        /// Hidden overload that changes a Revit Panel's type to a WallType by id through
        /// ChangeTypeId. It returns null when either cast fails.
        /// </summary>
        [IsVisibleInDynamoLibrary(false)]
        public static Revit.Elements.Element SetType(Revit.Elements.CurtainPanel familyInstance, Revit.Elements.WallType familyType)
        {
            var revitFI = familyInstance.InternalElement as Autodesk.Revit.DB.Panel;
            if (revitFI == null) return null;

            var type = familyType.InternalElement as Autodesk.Revit.DB.WallType;
            if (type == null) return null;

            var doc = DocumentManager.Instance.CurrentDBDocument;

            TransactionManager.Instance.EnsureInTransaction(doc);
            revitFI.ChangeTypeId(type.Id);
            TransactionManager.Instance.TransactionTaskDone();

            return familyInstance;
        }

        public static bool IsInPlace(Revit.Elements.FamilyInstance instance)
        {
            // Follows the instance's symbol to its family to read the in-place flag.
            return (instance.InternalElement as Autodesk.Revit.DB.FamilyInstance).Symbol.Family.IsInPlace;
        }
        #region Orientation

        /// <summary>
        /// Requires a point-based location. The output plane starts as world XY at the location
        /// point and is then turned about Z by the instance rotation.
        /// </summary>
        [MultiReturn(new[] { "pt", "rotation", "plane" })]
        public static Dictionary<string, object> Orientation(Revit.Elements.FamilyInstance familyInstance)
        {
            var fi = familyInstance.InternalElement as Autodesk.Revit.DB.FamilyInstance;
            var location = fi.Location as LocationPoint;
            var pt = location.Point.ToPoint();
            // Revit stores the rotation in radians, and ToDegrees turns π/2 into 90, the unit that
            // Rotate is given.
            var rotation = location.Rotation.ToDegrees();

            var plane = Autodesk.DesignScript.Geometry.Plane.ByOriginNormalXAxis(
                pt,
                Autodesk.DesignScript.Geometry.Vector.ZAxis(),
                Autodesk.DesignScript.Geometry.Vector.XAxis()
            );
            // With rotation 90, the plane's X axis ends up pointing along world Y, so the plane
            // tracks how the instance faces.
            plane = plane.Rotate(pt, Autodesk.DesignScript.Geometry.Vector.ZAxis(), rotation) as Autodesk.DesignScript.Geometry.Plane;

            return new Dictionary<string, object>
            {
                { "pt", pt },
                { "rotation", rotation },
                { "plane", plane },
            };
        }
        #endregion

        #region Element Creation

        [NodeCategory("ZenviLin")]
        public static Revit.Elements.FamilyInstance ByPointHostTypeAndLevel(
            Autodesk.DesignScript.Geometry.Point location,
            Revit.Elements.Element host,
            Revit.Elements.FamilyType familyType,
            Revit.Elements.Level level
        )
        {
            var doc = DocumentManager.Instance.CurrentDBDocument;
            TransactionManager.Instance.EnsureInTransaction(doc);

            // The direct cast throws if the family type wrapper does not hold a FamilySymbol.
            var type = (Autodesk.Revit.DB.FamilySymbol)familyType.InternalElement;

            // An inactive symbol is activated and the document regenerated before placement,
            // because Revit cannot place an instance of an inactive symbol.
            if (!type.IsActive)
            {
                type.Activate();
                doc.Regenerate();
            }

            // The instance is created on the host at the level and always as non-structural.
            var element = doc.Create.NewFamilyInstance(
                location.ToXyz(),
                type,
                host.InternalElement,
                (Autodesk.Revit.DB.Level)level.InternalElement,
                StructuralType.NonStructural
            );

            TransactionManager.Instance.TransactionTaskDone();
            // Wraps the new instance with isRevitOwned false, unlike the lookups in this file that
            // pass true.
            return element.ToDSType(false) as Revit.Elements.FamilyInstance;
        }

        #endregion



    }

    public static class IO
    {
        /// <summary>
        /// Exports the views with default DWG options. The returned path is directory and filename
        /// joined as given, with no extension added, so "exports" and "plan" give "exports\plan".
        /// </summary>
        internal static string ExportAsDWG(
            string directory,
            string filename,
            List<ElementId> viewsToExport
        )
        {
            var doc = DocumentManager.Instance.CurrentDBDocument;

            var options = new DWGExportOptions();
            doc.Export(directory, filename, viewsToExport, options);

            return Path.Combine(directory, filename);
        }

        [NodeCategory("ZenviLin")]
        public static string ExportAsDWG(
            string directory,
            string filename,
            List<Revit.Elements.Element> viewsToExport
        )
        {
            // Converts each Dynamo element's integer Id into a Revit ElementId for the internal
            // overload.
            var ids = viewsToExport.Select(v => new ElementId(v.Id)).ToList();
            return ExportAsDWG(directory, filename, ids);
        }
    }


    public static class Level
    {
        /// <summary>
        /// Returns the first level whose name matches exactly with ordinal, case-sensitive string
        /// equality. When names repeat, the collector's order decides which level is returned.
        /// </summary>
        public static Revit.Elements.Level ByName(string name)
        {
            var doc = DocumentManager.Instance.CurrentDBDocument;
            var level = new FilteredElementCollector(doc)
                .OfClass(typeof(Autodesk.Revit.DB.Level))
                .OfType<Autodesk.Revit.DB.Level>()
                .FirstOrDefault(l => l.Name == name);

            return level.ToDSType(true) as Revit.Elements.Level;
        }
    }

    public static class List
    {
        /// <summary>
        /// Holds a list as a single object. The constructor copies the incoming items into a new
        /// list, while Unwrap hands back that same list instance.
        /// </summary>
        public class Wrapper
        {
            public List<object> Contents;

            internal Wrapper(IEnumerable<object> contents)
            {
                Contents = new List<object>();
                Contents.AddRange(contents);
            }
        }

        /// <summary>
        /// Returns null as a value that can be placed in a graph.
        /// </summary>
        public static object NullItem() => null;

        public static Wrapper Wrap(IEnumerable<object> contents)
        {
            return new Wrapper(contents);
        }

        public static List<object> Unwrap(Wrapper wrapper)
        {
            return wrapper.Contents;
        }

        /// <summary>
        /// Replaces the data with an empty array only when every item is null, and an empty input
        /// also yields an empty array. Mixed input such as [null, 1] is returned unchanged.
        /// </summary>
        public static IEnumerable<object> NullToEmptyList(IEnumerable<object> data)
        {
            if (!data.All(o => o == null)) return data;
            return new object[] { };
        }

        /// <summary>
        /// Uses the Visual Basic Like operator with text comparison, so the match is
        /// case-insensitive and "Wall*" matches "wall-01". Items are compared through their
        /// ToString text.
        /// </summary>
        public static IEnumerable<object> FilterByName(
            IEnumerable<object> data,
            string pattern
        )
        {
            return data.Where(d => LikeOperator.LikeString(d?.ToString(), pattern, CompareMethod.Text));
        }
    }

    /// <summary>
    /// Dynamo element wrapper for a Revit opening. It is built either from a new path between two
    /// levels or from an existing opening.
    /// </summary>
    public class Opening : Revit.Elements.Element
    {
        /// <summary>
        /// Stores the opening together with its id and unique id, which the base element class
        /// reads.
        /// </summary>
        private void InternalSetOpening(Autodesk.Revit.DB.Opening opening)
        {
            InternalOpening = opening;
            this.InternalElementId = opening.Id;
            this.InternalUniqueId = opening.UniqueId;
        }

        /// <summary>
        /// Rejects null arguments before anything is created. The polycurve is then converted to a
        /// CurveArray in its segment order.
        /// </summary>
        [NodeCategory("ZenviLin")]
        public static Opening ByPathTypeAndLevel(
            Autodesk.DesignScript.Geometry.PolyCurve path,
            Revit.Elements.Level bottomLevel,
            Revit.Elements.Level topLevel
        )
        {
            if (path == null) throw new ArgumentNullException("path");
            if (bottomLevel == null) throw new ArgumentNullException("bottomLevel");
            if (topLevel == null) throw new ArgumentNullException("topLevel");

            return new Opening(path.ToCurveArray(), (Autodesk.Revit.DB.Level)bottomLevel.InternalElement, (Autodesk.Revit.DB.Level)topLevel.InternalElement);
        }

        /// <summary>
        /// Wraps an existing opening and records the ownership flag through the reflection helper.
        /// </summary>
        internal static Opening FromExisting(Autodesk.Revit.DB.Opening opening, bool isRevitOwned)
        {
            var newOpening = new Opening(opening);
            newOpening.SetFieldValue("IsRevitOwned", isRevitOwned);
            return newOpening;
        }

        internal Autodesk.Revit.DB.Opening InternalOpening { get; private set; }

        public override Autodesk.Revit.DB.Element InternalElement => InternalOpening;

        /// <summary>
        /// Both constructors run their setup through SafeInit.
        /// </summary>
        private Opening(Autodesk.Revit.DB.Opening opening)
        {
            SafeInit(() => InitOpening(opening));
        }

        private Opening( Autodesk.Revit.DB.CurveArray curveArray, Autodesk.Revit.DB.Level startLevel, Autodesk.Revit.DB.Level endLevel)
        {
            SafeInit(() => InitOpening(curveArray, startLevel, endLevel));
        }

        private void InitOpening(Autodesk.Revit.DB.Opening opening)
        {
            InternalSetOpening(opening);
        }

        /// <summary>
        /// Creates the opening in a transaction from the start level to the end level. It then
        /// records the opening in the node's element trace.
        /// </summary>
        private void InitOpening(Autodesk.Revit.DB.CurveArray curveArray, Autodesk.Revit.DB.Level startLevel, Autodesk.Revit.DB.Level endLevel)
        {
            var doc = DocumentManager.Instance.CurrentDBDocument;
            TransactionManager.Instance.EnsureInTransaction(doc);
            var opening = doc.Create.NewOpening(startLevel, endLevel, curveArray);
            InternalSetOpening(opening);
            TransactionManager.Instance.TransactionTaskDone();

            ElementBinder.CleanupAndSetElementForTrace(doc, InternalOpening);
        }

    }

}
