/*
 * Wraps a Revit building pad as a Dynamo element and creates new pads from closed outlines.
 * Creation starts in ByOutlinesTypeAndLevel, which joins loose curves, and moves to
 * ByOutlineTypeAndLevel, which checks the outline and turns it into a single Revit CurveLoop. The
 * private constructor then hands off to InitBuildingPad, which creates the pad inside the shared
 * Dynamo transaction and binds it to the node's trace. FromExisting instead wraps a pad already in
 * the document and creates nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Revit.Elements;
using Revit.GeometryConversion;
using RevitServices.Persistence;
using RevitServices.Transactions;
using Autodesk.DesignScript.Geometry;
using Revit.GeometryReferences;
using DynamoServices;
using Dynamo.Graph.Nodes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ZenviLin;

namespace BuildingPad
{ 
    public class BuildingPad : Revit.Elements.Element
    {

        /// <summary>
        /// Both the creation path and the wrapping path end here. The wrapper is usable only after
        /// this runs, because InternalElement returns the pad stored here and the base element
        /// fields take its Id and UniqueId.
        /// </summary>
        private void InternalSetBuildingPad(Autodesk.Revit.DB.Architecture.BuildingPad buildingPad)
        {
            this.InternalBuildingPad = buildingPad;
            this.InternalElementId = buildingPad.Id;
            this.InternalUniqueId = buildingPad.UniqueId;
        }

        
        #region public methods
        

        /// <summary>
        /// Internal constructor from existing
        /// </summary>
        /// <param name="buildingPad"></param>
        /// <returns></returns>
        internal static BuildingPad FromExisting(Autodesk.Revit.DB.Architecture.BuildingPad buildingPad, bool isRevitOwned)
        {
            // Wraps the pad without touching the document. The IsRevitOwned value passed by the
            // caller is written to the base element's field of that name.
            var newElement = new BuildingPad(buildingPad);
            newElement.SetFieldValue("IsRevitOwned", isRevitOwned);
            return newElement;
        }

        #endregion

        /// <summary>
        /// The Revit.Element created from the DB class matching the type of the element
        /// </summary>
        internal Autodesk.Revit.DB.Architecture.BuildingPad InternalBuildingPad { get; private set; }

        /// <summary>
        /// The Revit Element wrapped by this object
        /// </summary>
        public override Autodesk.Revit.DB.Element InternalElement
        {
            get { return InternalBuildingPad; }
        }

        /// <summary>
        /// Internal constructor for FromExisting.
        /// </summary>
        /// <param name="buildingPad"></param>
        private BuildingPad(Autodesk.Revit.DB.Architecture.BuildingPad buildingPad)
        {
            SafeInit(() => this.InitBuildingPad(buildingPad));
        }

        /// <summary>
        /// Internal constructor for new BuildingPad.
        /// </summary>
        /// <param name="curveLoops">BuildingPad outlines.</param>
        /// <param name="buildingPadType"></param>
        /// <param name="level"></param>
        private BuildingPad(List<CurveLoop> curveLoops, Autodesk.Revit.DB.BuildingPadType buildingPadType, Autodesk.Revit.DB.Level level)
        {
            SafeInit(() => this.InitBuildingPad(curveLoops, buildingPadType, level));
        }

        #region Private methods

        private void InitBuildingPad(Autodesk.Revit.DB.Architecture.BuildingPad buildingPad)
        {
            InternalSetBuildingPad(buildingPad);
        }

        private void InitBuildingPad(List<CurveLoop> curveLoops, Autodesk.Revit.DB.BuildingPadType buildingPadType, Autodesk.Revit.DB.Level level)
        {
            var doc = DocumentManager.Instance.CurrentDBDocument;
            // Creation must happen inside a transaction. This joins or opens the one managed for
            // the current run.
            TransactionManager.Instance.EnsureInTransaction(doc);            

            // No traced pad is looked up first, so every run creates a new pad. The list of loops
            // becomes the pad's boundary.
            var buildingPad =
                Autodesk.Revit.DB.Architecture.BuildingPad.Create(
                    doc, buildingPadType.Id, level.Id, curveLoops);

            InternalSetBuildingPad(buildingPad);

            TransactionManager.Instance.TransactionTaskDone();

            // Runs after the transaction task is done and after the wrapper fields are set, so the
            // newly created pad is the one bound to the node's trace.
            ElementBinder.CleanupAndSetElementForTrace(doc, this.InternalBuildingPad);
        }

        #endregion


        [NodeCategory("ZenviLin")]
        public static BuildingPad ByOutlinesTypeAndLevel(Autodesk.DesignScript.Geometry.Curve[] outlineCurves, BuildingPadType buildingPadType, Revit.Elements.Level level)
        {
            if (outlineCurves == null)
                throw new ArgumentNullException("outlineCurves");

            // Curves are joined end to end when their gaps fall within 0.001. Four lines forming a
            // square with endpoints 0.0005 apart join into one closed PolyCurve. A larger gap can
            // leave the outline open, and the closed check in the next method then rejects it.
            PolyCurve outline = PolyCurve.ByJoinedCurves(outlineCurves, 0.001);

            return BuildingPad.ByOutlineTypeAndLevel(outline, buildingPadType, level);
        }

        [NodeCategory("ZenviLin")]
        public static BuildingPad ByOutlineTypeAndLevel(PolyCurve outline, BuildingPadType buildingPadType, Revit.Elements.Level level)
        {
            if (outline == null)
                throw new ArgumentNullException("outline");

            if (buildingPadType == null)
                throw new ArgumentNullException("buildingPadType");

            if (level == null)
                throw new ArgumentNullException("level");

            // Only a closed outline can form a pad boundary. An open path fails here with an
            // ArgumentException, before any conversion or transaction.
            if (!outline.IsClosed)
                throw new ArgumentException("Outline not closed");
            
            // The whole outline becomes one loop, so pads made through this method have a single
            // boundary and no inner openings.
            CurveLoop curveLoop = outline.ToCurveLoop();

            // The Dynamo level is cast to a Revit Level. The wrapped Revit type supplies the type
            // id used at creation.
            return new BuildingPad(new List<CurveLoop> { curveLoop }, buildingPadType.InternalBuildingPadType, (Autodesk.Revit.DB.Level)level.InternalElement);
        }
    }
}
