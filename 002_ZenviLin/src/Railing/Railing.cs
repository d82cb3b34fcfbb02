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
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ZenviLin;

namespace Railing
{ 
    /// <summary>
    /// Wraps an existing or newly created Revit railing so it can be passed around as a Dynamo
    /// element.
    /// </summary>
    public class Railing : Revit.Elements.Element
    {

        /// <summary>
        /// Keeps the wrapped railing, its element id and its unique id in step; every constructor
        /// path must go through here.
        /// </summary>
        private void InternalSetRailing(Autodesk.Revit.DB.Architecture.Railing railing)
        {
            this.InternalRailing = railing;
            this.InternalElementId = railing.Id;
            this.InternalUniqueId = railing.UniqueId;
        }


        #region public methods
        /// <summary>
        /// Create a new railing by path, railingtype and level
        /// </summary>
        /// <param name="path">Railing Path</param>
        /// <param name="railingType">Railing Type</param>
        /// <param name="level">Level</param>
        /// <returns>A new Revit.Railing</returns>

        public static Railing ByPathTypeAndLevel(PolyCurve path, RailingType railingType, Revit.Elements.Level level)
        {
            // Each argument is checked before any transaction opens, so a null input fails without
            // touching the document.
            if (path == null)
                throw new ArgumentNullException("path");

            if (railingType == null)
                throw new ArgumentNullException("railingType");

            if (level == null)
                throw new ArgumentNullException("level");

            // The path is converted to a single curve loop, so a polycurve that does not convert
            // cleanly fails here, before the railing is created.
            return new Railing(path.ToCurveLoop(), railingType.InternalRailingType, (Autodesk.Revit.DB.Level)level.InternalElement);
        }

        /// <summary>
        /// Internal constructor from existing
        /// </summary>
        /// <param name="railing"></param>
        /// <returns></returns>
        internal static Railing FromExisting(Autodesk.Revit.DB.Architecture.Railing railing, bool isRevitOwned)
        {
            // Goes through SafeInit like the creating constructor, but it does not start a
            // transaction or bind the element to the trace.
            var newElement = new Railing(railing);
            newElement.SetFieldValue("IsRevitOwned", isRevitOwned);
            return newElement;
        }

        #endregion

        /// <summary>
        /// The Revit.Element created from the DB class matching the type of the element
        /// </summary>
        internal Autodesk.Revit.DB.Architecture.Railing InternalRailing { get; private set; }

        /// <summary>
        /// The Revit Element wrapped by this object
        /// </summary>
        public override Autodesk.Revit.DB.Element InternalElement
        {
            get { return InternalRailing; }
        }

        /// <summary>
        /// Internal constructor for FromExisting.
        /// </summary>
        /// <param name="railing"></param>
        private Railing(Autodesk.Revit.DB.Architecture.Railing railing)
        {
            // Wraps an element that already exists; nothing is created or bound to the trace.
            SafeInit(() => InitRailing(railing));
        }

        /// <summary>
        /// Internal constructor for new Railing.
        /// </summary>
        /// <param name="curveLoop">Railing path.</param>
        /// <param name="railingType"></param>
        /// <param name="level"></param>
        private Railing(CurveLoop curveLoop, Autodesk.Revit.DB.Architecture.RailingType railingType, Autodesk.Revit.DB.Level level)
        {
            SafeInit(() => InitRailing(curveLoop, railingType, level));
        }

        #region Private methods

        private void InitRailing(Autodesk.Revit.DB.Architecture.Railing railing)
        {
            InternalSetRailing(railing);
        }

        private void InitRailing(CurveLoop curveLoop, Autodesk.Revit.DB.Architecture.RailingType railingType, Autodesk.Revit.DB.Level level)
        {
            // The transaction is shared through TransactionManager, so several nodes in one run
            // can commit together.
            var doc = DocumentManager.Instance.CurrentDBDocument;
            TransactionManager.Instance.EnsureInTransaction(doc);

            // A new railing is created on every run; any earlier railing from the trace is not
            // reused but cleaned up below.
            var railing = Autodesk.Revit.DB.Architecture.Railing.Create(doc, curveLoop, railingType.Id, level.Id);

            InternalSetRailing(railing);

            // The transaction task has to be finished before the trace binding, so the binding
            // refers to a committed element.
            TransactionManager.Instance.TransactionTaskDone();

            // Deletes the element bound to this node's trace by an earlier run and binds the new
            // railing, so rerunning the graph replaces the railing instead of piling up copies.
            ElementBinder.CleanupAndSetElementForTrace(doc, this.InternalRailing);
        }

        #endregion
    }

    /// <summary>
    /// Wraps a railing type that already exists; this class never creates types.
    /// </summary>
    public class RailingType : Revit.Elements.Element
    {
        /// <summary>
        /// Internal constructor
        /// </summary>
        /// <param name="railingType"></param>
        /// <returns></returns>
        private RailingType(Autodesk.Revit.DB.Architecture.RailingType railingType)
        {
            SafeInit(() => InitRailingType(railingType));
        }

        /// <summary>
        /// Railing Type's name.
        /// </summary>
        public string Name
        {
            get { return InternalRailingType.Name; }
        }

        #region private methods

        private void InitRailingType(Autodesk.Revit.DB.Architecture.RailingType railingType)
        {
            InternalSetRailingType(railingType);
        }

        private void InternalSetRailingType(Autodesk.Revit.DB.Architecture.RailingType railingType)
        {
            InternalRailingType = railingType;
            InternalElementId = railingType.Id;
            InternalUniqueId = railingType.UniqueId;
        }

        #endregion

        #region public methods
        /// <summary>
        /// Get a Railing Type by name
        /// </summary>
        /// <param name="name">Name of the Railing Type.</param>
        /// <returns>Railing Type</returns>
        public static RailingType ByName(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            // The name match is exact and case sensitive, and only the first match is taken. A
            // name that is not in the document throws below.
            Autodesk.Revit.DB.Architecture.RailingType railingType = DocumentManager.Instance.ElementsOfType<Autodesk.Revit.DB.Architecture.RailingType>().FirstOrDefault(x => x.Name == name);

            if (railingType == null)
                throw new Exception("Railing Type not found");

            var newRailingType = new RailingType(railingType);
            // Marked as Revit owned, so the wrapper's cleanup never deletes the shared type.
            newRailingType.SetFieldValue("IsRevitOwned", true);
            return newRailingType;
        }

        /// <summary>
        /// Internal constructor from existing
        /// </summary>
        /// <param name="railingType"></param>
        /// <returns></returns>
        internal static RailingType FromExisting(Autodesk.Revit.DB.Architecture.RailingType railingType, bool isRevitOwned)
        {
            var newRailingType = new RailingType(railingType);
            // The isRevitOwned argument is ignored here, and the type is always marked as Revit
            // owned.
            newRailingType.SetFieldValue("IsRevitOwned", true);
            return newRailingType;
        }

        public override string ToString()
        {
            return InternalRailingType.Name;
        }
        #endregion

        /// <summary>
        /// The Revit.Element created from the DB class matching the type of the element
        /// </summary>
        internal Autodesk.Revit.DB.Architecture.RailingType InternalRailingType { get; private set; }

        /// <summary>
        /// The Revit Element wrapped by this object
        /// </summary>
        public override Autodesk.Revit.DB.Element InternalElement
        {
            get { return InternalRailingType; }
        }
    }
}
