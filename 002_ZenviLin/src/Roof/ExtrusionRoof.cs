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
using ZenviLin.Compatibility;
using Autodesk.Revit.DB;

namespace Roof
{
    /// <summary>
    /// Registered for trace, so a rerun can reach the roof bound by the previous run.
    /// </summary>
    [RegisterForTrace]
    public class ExtrusionRoof : Revit.Elements.Element
    {

        private void InternalSetElement(Autodesk.Revit.DB.ExtrusionRoof element)
        {
            this.InternalRevitElement = element;
            this.InternalElementId = element.Id;
            this.InternalUniqueId = element.UniqueId;
        }

        #region public methods

        /// <summary>
        /// Creates ExtrusionRoof by profile,path and level
        /// </summary>
        /// <param name="profile">The roof profile.</param>
        /// <param name="refPlane">The reference plane of the profile.</param>
        /// <param name="level">The roof level.</param>
        /// <param name="roofType">The roof type.</param>
        /// <param name="extrusionStart">The extrusion start.</param>
        /// <param name="extrusionEnd">The extrusion end.</param>
        /// <returns>A new ExtrusionRoof.</returns>
        public static ExtrusionRoof ByProfile(PolyCurve profile, Revit.Elements.ReferencePlane refPlane, Revit.Elements.Level level, Revit.Elements.RoofType roofType, double extrusionStart, double extrusionEnd)
           => new ExtrusionRoof(
                profile.ToCurveArray(),
                (Autodesk.Revit.DB.ReferencePlane)refPlane.InternalElement,
                (Autodesk.Revit.DB.Level)level.InternalElement,
                roofType.InternalElement as Autodesk.Revit.DB.RoofType,
                extrusionStart,
                extrusionEnd
                );

        #endregion

        #region Internal constructors

        /// <summary>
        /// Revit.Element that is created from the DB.Element produced by Revit
        /// </summary>
        internal Autodesk.Revit.DB.ExtrusionRoof InternalRevitElement { get; private set; }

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
        internal ExtrusionRoof(Autodesk.Revit.DB.ExtrusionRoof roof)
        {
            SafeInit(() => InitElement(roof));
        }
        #endregion

        #region constructors for normal creation

        /// <summary>
        /// Roof constructor.
        /// </summary>
        /// <param name="profile">Roof profile.</param>
        /// <param name="refPlane"></param>
        /// <param name="level"></param>
        /// <param name="roofType"></param>
        /// <param name="extrusionStart"></param>
        /// <param name="extrusionEnd"></param>
        private ExtrusionRoof(Autodesk.Revit.DB.CurveArray profile, Autodesk.Revit.DB.ReferencePlane refPlane, Autodesk.Revit.DB.Level level, Autodesk.Revit.DB.RoofType roofType, double extrusionStart, double extrusionEnd)
        {
            SafeInit(() => Init(profile, refPlane, level, roofType, extrusionStart, extrusionEnd));
        }
        #endregion

        #region Private methods

        private void InitElement(Autodesk.Revit.DB.ExtrusionRoof element)
        {
            InternalSetElement(element);
        }

        private void Init(Autodesk.Revit.DB.CurveArray profile, Autodesk.Revit.DB.ReferencePlane refPlane, Autodesk.Revit.DB.Level level, Autodesk.Revit.DB.RoofType roofType, double extrusionStart, double extrusionEnd)
        {
            var doc = DocumentManager.Instance.CurrentDBDocument;

            // The start offset is converted from Dynamo units to Revit internal length. Which
            // converter is used depends on the document's unit API; for example, 3 m becomes about
            // 9.84 ft.
            double start = R2020Compatibility.CheckIfUseUnitType(doc)
                ? R2020Compatibility.UnitConverterToHostFactorLength2020() * extrusionStart
                : UnitConverter.DynamoToHostFactor(SpecTypeId.Length) * extrusionStart;

            double end = R2020Compatibility.CheckIfUseUnitType(doc)
               ? R2020Compatibility.UnitConverterToHostFactorLength2020() * extrusionEnd
               : UnitConverter.DynamoToHostFactor(SpecTypeId.Length) * extrusionEnd;

            TransactionManager.Instance.EnsureInTransaction(doc);

            var roof = ElementBinder.GetElementFromTrace<Autodesk.Revit.DB.ExtrusionRoof>(doc);

            if (roof == null)
            {
                try
                {
                    // Any failure is passed on to the caller.
                    roof = doc.Create.NewExtrusionRoof(profile, refPlane, level, roofType, start, end);
                }
                catch
                { throw; }
            }
            else
            {
                // A new roof is created even when a traced one exists; the traced one is deleted
                // when the new one is bound to the trace below.
                roof = doc.Create.NewExtrusionRoof(profile, refPlane, level, roofType, start, end);
            }

            InternalSetElement(roof);

            TransactionManager.Instance.TransactionTaskDone();

            ElementBinder.CleanupAndSetElementForTrace(doc, this.InternalElement);
        }

        #endregion
    }
}
