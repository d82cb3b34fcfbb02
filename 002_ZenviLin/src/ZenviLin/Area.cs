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

namespace ZenviLin
{
    /// <summary>
    /// Registered for trace, so a rerun can find the area bound by the previous run.
    /// </summary>
    [RegisterForTrace]
    public class Area : Revit.Elements.Element
    {

        private void InternalSetElement(Autodesk.Revit.DB.Area element)
        {
            this.InternalRevitElement = element;
            this.InternalElementId = element.Id;
            this.InternalUniqueId = element.UniqueId;
        }

        #region public methods     
        
        /// <summary>
        /// Create a new Area by place coordinates
        /// </summary>
        /// <param name="areaPlan">Reference Area Plan View</param>
        /// <param name="point">Area Center Point</param>
        /// <returns>A new Revit.Area</returns>
        public static Area ByAreaPlanAndPoint(Revit.Elements.Element areaPlan, Autodesk.DesignScript.Geometry.Point point)
        {
            // The element has to wrap a ViewPlan, or the cast throws. The area's placement also
            // needs an area plan view.
            return new Area((Autodesk.Revit.DB.ViewPlan)(areaPlan.InternalElement), point.ToXyz());
        }               
        
        #endregion

        #region Internal constructors

        /// <summary>
        /// Revit.Element that is created from the DB.Element produced by Revit
        /// </summary>
        internal Autodesk.Revit.DB.Area InternalRevitElement { get; private set; }

        /// <summary>
        /// The Revit Element wrapped by this object
        /// </summary>
        [SupressImportIntoVM]
        public override Autodesk.Revit.DB.Element InternalElement
        {
            get { return this.InternalRevitElement; }
        }

        /// <summary>
        /// Revit.Area constructor from existing element
        /// </summary>
        /// <param name="area">The existing element</param>
        internal Area(Autodesk.Revit.DB.Area area)
        {
            SafeInit(() => InitElement(area));
        }
        #endregion

        #region constructors for normal creation

        /// <summary>
        /// Area constructor.
        /// </summary>
        /// <param name="planView">Area plan view.</param>
        /// <param name="point">Area placement point.</param>
        private Area(Autodesk.Revit.DB.ViewPlan planView, Autodesk.Revit.DB.XYZ point)
        {
            SafeInit(() => Init(planView, point));
        }

        #endregion

        #region Private methods

        private void InitElement(Autodesk.Revit.DB.Area element)
        {
            InternalSetElement(element);
        }

        private void Init(Autodesk.Revit.DB.ViewPlan planView, Autodesk.Revit.DB.XYZ point)
        {
            var doc = DocumentManager.Instance.CurrentDBDocument;
            TransactionManager.Instance.EnsureInTransaction(doc);

            var area = ElementBinder.GetElementFromTrace<Autodesk.Revit.DB.Area>(doc);

            if (area == null)
            {
                try
                {
                    // Only the X and Y of the point are used; Z is dropped, because placement
                    // happens in the plan of the view. A failure is passed on to the caller.
                    area = doc.Create.NewArea(planView, new Autodesk.Revit.DB.UV(point.X, point.Y));
                }
                catch
                { throw; }
            }
            else
            {
                // A new area is placed even when a traced one exists; the traced one is deleted
                // when the new one is bound to the trace below.
                area = doc.Create.NewArea(planView, new Autodesk.Revit.DB.UV(point.X, point.Y));
            }

            InternalSetElement(area);

            TransactionManager.Instance.TransactionTaskDone();

            ElementBinder.CleanupAndSetElementForTrace(doc, this.InternalElement);
        }

        #endregion
    }
}
