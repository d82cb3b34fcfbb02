/*
 * Creates Revit footprint roofs, either from a closed footprint or from a list of edges with a
 * slope for each edge, and wraps existing footprint roofs. The public factories convert Dynamo
 * geometry to a Revit CurveArray and the Dynamo level and roof type to their Revit elements. The
 * private constructors then call one of two Init overloads. Each Init opens the shared
 * transaction, creates the roof, records it on the wrapper, finishes the transaction task and
 * binds the roof to the node's trace. The slope overload also sets, for each footprint curve,
 * whether that curve defines a slope and at which angle.
 */
using System;
using System.Linq;
using Revit.Elements;
using Revit.GeometryConversion;
using RevitServices.Persistence;
using RevitServices.Transactions;
using Autodesk.DesignScript.Geometry;
using Autodesk.DesignScript.Runtime;
using Autodesk.Revit.Exceptions;
using Revit.GeometryReferences;
using DynamoServices;
using ZenviLin;

namespace Roof
{
    /// <summary>
    /// Registered for trace, so the element created by a run can be found again through
    /// ElementBinder on the next run.
    /// </summary>
    [RegisterForTrace]
    public class FootPrintRoof : Revit.Elements.Element
    {

        /// <summary>
        /// Every constructor path ends here. InternalElement, which the trace binding uses, returns
        /// the element set in this method.
        /// </summary>
        private void InternalSetElement(Autodesk.Revit.DB.FootPrintRoof element)
        {
            this.InternalRevitElement = element;
            this.InternalElementId = element.Id;
            this.InternalUniqueId = element.UniqueId;
        }

        #region public methods

        /// <summary>
        /// Creates FootPrint Roof by footprint, level and roof type
        /// </summary>
        /// <param name="footprint">The roof footprint.</param>
        /// <param name="level">The roof level.</param>
        /// <param name="roofType">The roof type.</param>
        /// <returns>A new FootPrintRoof.</returns>
        public static FootPrintRoof ByFootprint(PolyCurve footprint, Revit.Elements.Level level, Revit.Elements.RoofType roofType)
           => new FootPrintRoof(footprint.ToCurveArray(), (Autodesk.Revit.DB.Level)level.InternalElement, roofType.InternalElement as Autodesk.Revit.DB.RoofType);

        /// <summary>
        /// Slope i is applied to the i-th footprint curve that Revit returns for these edges.
        /// </summary>
        public static FootPrintRoof ByEdgesAndSlopes(Autodesk.DesignScript.Geometry.Line[] edges, double[] slopes, Revit.Elements.Level level, Revit.Elements.RoofType roofType)
        {
            return new FootPrintRoof(edges.ToCurveArray(), slopes, (Autodesk.Revit.DB.Level)level.InternalElement, roofType.InternalElement as Autodesk.Revit.DB.RoofType);
        }

        #endregion

        #region Internal constructors

        /// <summary>
        /// Revit.Element that is created from the DB.Element produced by Revit
        /// </summary>
        internal Autodesk.Revit.DB.FootPrintRoof InternalRevitElement { get; private set; }

        /// <summary>
        /// The Revit Element wrapped by this object
        /// </summary>
        [SupressImportIntoVM]
        public override Autodesk.Revit.DB.Element InternalElement
        {
            get { return this.InternalRevitElement; }
        }

        /// <summary>
        /// Revit.Roof constructor from existing element
        /// </summary>
        /// <param name="roof">The existing element</param>
        internal FootPrintRoof(Autodesk.Revit.DB.FootPrintRoof roof)
        {
            SafeInit(() => InitElement(roof));
        }
        #endregion

        #region constructors for normal creation

        /// <summary>
        /// Roof constructor.
        /// </summary>
        /// <param name="footprint">Roof footprint.</param>
        /// <param name="level"></param>
        /// <param name="roofType"></param>
        private FootPrintRoof(Autodesk.Revit.DB.CurveArray footprint, Autodesk.Revit.DB.Level level, Autodesk.Revit.DB.RoofType roofType)
        {
            SafeInit(() => Init(footprint, level, roofType));
        }

        /// <summary>
        /// Roof constructor.
        /// </summary>
        /// <param name="footprint">Roof footprint.</param>
        /// <param name="slopes"></param>
        /// <param name="level"></param>
        /// <param name="roofType"></param>
        private FootPrintRoof(Autodesk.Revit.DB.CurveArray footprint, double[] slopes, Autodesk.Revit.DB.Level level, Autodesk.Revit.DB.RoofType roofType)
        {
            SafeInit(() => Init(footprint, slopes, level, roofType));
        }
        #endregion

        #region Private methods

        private void InitElement(Autodesk.Revit.DB.FootPrintRoof element)
        {
            InternalSetElement(element);
        }

        private void Init(Autodesk.Revit.DB.CurveArray footprint, Autodesk.Revit.DB.Level level, Autodesk.Revit.DB.RoofType roofType)
        {
            var doc = DocumentManager.Instance.CurrentDBDocument;
            TransactionManager.Instance.EnsureInTransaction(doc);

            var roof = ElementBinder.GetElementFromTrace<Autodesk.Revit.DB.FootPrintRoof>(doc);

            // Replaced by the out argument of the creation call, which returns the model curves
            // that make up the new roof's footprint.
            Autodesk.Revit.DB.ModelCurveArray footprintCurves = new Autodesk.Revit.DB.ModelCurveArray();

            if (roof == null)
            {
                try
                {
                    // A null argument is passed on to the caller.
                    roof = doc.Create.NewFootPrintRoof(footprint, level, roofType, out footprintCurves);
                }
                catch (Autodesk.Revit.Exceptions.ArgumentNullException)
                {
                    throw;
                }
            }
            else
            {
                // Even when a traced roof exists, a new roof is created instead of editing the old
                // one. The old one is deleted when the new one is bound to the trace below.
                roof = doc.Create.NewFootPrintRoof(footprint, level, roofType, out footprintCurves);
            }

            InternalSetElement(roof);

            TransactionManager.Instance.TransactionTaskDone();

            // Runs after the wrapper is set, so InternalElement returns the new roof to bind.
            ElementBinder.CleanupAndSetElementForTrace(doc, this.InternalElement);
        }


        private void Init(Autodesk.Revit.DB.CurveArray footprint, double[] slopes, Autodesk.Revit.DB.Level level, Autodesk.Revit.DB.RoofType roofType)
        {
            var doc = DocumentManager.Instance.CurrentDBDocument;
            TransactionManager.Instance.EnsureInTransaction(doc);

            var roof = ElementBinder.GetElementFromTrace<Autodesk.Revit.DB.FootPrintRoof>(doc);

            Autodesk.Revit.DB.ModelCurveArray footprintCurves = new Autodesk.Revit.DB.ModelCurveArray();

            if (roof == null)
            {
                try
                {
                    // footprintCurves receives the model curves that the slope loop below indexes.
                    roof = doc.Create.NewFootPrintRoof(footprint, level, roofType, out footprintCurves);
                }
                catch
                { throw; }
            }
            else
            {
                roof = doc.Create.NewFootPrintRoof(footprint, level, roofType, out footprintCurves);
            }
            // Slopes are applied only when Revit returned exactly as many footprint curves as
            // slopes were given. With four edges and three slopes, no curve is changed and the
            // roof is left as created.
            if (footprintCurves != null && footprintCurves.Size == slopes.Length && roof != null)
            {
                for (int i = 0; i < footprintCurves.Size; i++)
                {
                    // Each input slope is converted from degrees to radians before use; for
                    // example, 30 becomes about 0.5236.
                    double slope = GeometryPrimitiveConverter.ToRadians(slopes[i]);

                    Autodesk.Revit.DB.ModelCurve footprintCurve = footprintCurves.get_Item(i);

                    // A slope of zero or below turns slope definition off for that curve. Input
                    // {30, 0, 30, 0} on a rectangle gives two edges sloped at 30 degrees and two
                    // edges that define no slope.
                    if (slope <= 0)
                    {
                        roof.set_DefinesSlope(footprintCurve, false);
                    }
                    else
                    {
                        roof.set_DefinesSlope(footprintCurve, true);
                        // The angle is set only after the curve has been marked as defining a
                        // slope.
                        roof.set_SlopeAngle(footprintCurve, slope);
                    }
                }
            }


            InternalSetElement(roof);

            TransactionManager.Instance.TransactionTaskDone();

            // Binding happens after the transaction task is done, the same order the
            // footprint-only overload uses.
            ElementBinder.CleanupAndSetElementForTrace(doc, this.InternalElement);
        }

        #endregion
    }
}
