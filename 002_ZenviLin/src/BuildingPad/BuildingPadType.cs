/*
 * Wraps a Revit building pad type so it can be looked up by name and passed to pad creation.
 * ByName searches the current document for the first type whose name matches exactly and wraps it;
 * FromExisting wraps a type already in hand. Both paths go through the private constructor and
 * InternalSetBuildingPadType, which store the wrapped type with its Id and UniqueId.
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
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ZenviLin;

namespace BuildingPad
{
    public class BuildingPadType : Revit.Elements.Element
    {
        /// <summary>
        /// Internal constructor
        /// </summary>
        /// <param name="buildingPadType"></param>
        /// <returns></returns>
        private BuildingPadType(Autodesk.Revit.DB.BuildingPadType buildingPadType)
        {
            SafeInit(() => InitBuildingPadType(buildingPadType));
        }

        /// <summary>
        /// BuildingPad Type's name.
        /// </summary>
        public string Name
        {
            get { return InternalBuildingPadType.Name; }
        }

        #region private methods

        private void InitBuildingPadType(Autodesk.Revit.DB.BuildingPadType buildingPadType)
        {
            InternalSetBuildingPadType(buildingPadType);
        }

        /// <summary>
        /// Must run before the wrapper is used, since Name, ToString and InternalElement all read
        /// InternalBuildingPadType.
        /// </summary>
        private void InternalSetBuildingPadType(Autodesk.Revit.DB.BuildingPadType buildingPadType)
        {
            InternalBuildingPadType = buildingPadType;
            InternalElementId = buildingPadType.Id;
            InternalUniqueId = buildingPadType.UniqueId;
        }

        #endregion

        #region public methods
        /// <summary>
        /// Get a BuildingPad Type by name
        /// </summary>
        /// <param name="name">Name of the BuildingPad Type.</param>
        /// <returns>BuildingPad Type</returns>
        public static BuildingPadType ByName(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            // The comparison is exact and case-sensitive, and the first match in collector order
            // wins. If two types share a name, only one of them can be reached this way.
            var buildingPadType = DocumentManager.Instance.ElementsOfType<Autodesk.Revit.DB.BuildingPadType>().FirstOrDefault(x => x.Name == name);

            // A missing name raises a plain Exception instead of returning null, so callers never
            // receive a null wrapper from this method.
            if (buildingPadType == null)
                throw new Exception("Building Pad Type not found");

            var newBuildingPadType = new BuildingPadType(buildingPadType);
            // Types found by name are marked as owned by Revit.
            newBuildingPadType.SetFieldValue("IsRevitOwned", true);
            return newBuildingPadType;
        }


        /// <summary>
        /// Internal constructor from existing
        /// </summary>
        /// <param name="buildingPadType"></param>
        /// <returns></returns>
        internal static BuildingPadType FromExisting(Autodesk.Revit.DB.BuildingPadType buildingPadType, bool isRevitOwned)
        {
            var newBuildingPadType = new BuildingPadType(buildingPadType);
            newBuildingPadType.SetFieldValue("IsRevitOwned", true);
            return newBuildingPadType;
        }

        /// <summary>
        /// Returns the type's name so the wrapper displays by name. It reads the wrapped type, so
        /// it needs initialization to have completed.
        /// </summary>
        public override string ToString()
        {
            return InternalBuildingPadType.Name;
        }
        #endregion



        /// <summary>
        /// The Revit.Element created from the DB class matching the type of the element
        /// </summary>
        internal Autodesk.Revit.DB.BuildingPadType InternalBuildingPadType { get; private set; }

        /// <summary>
        /// The Revit Element wrapped by this object
        /// </summary>
        public override Autodesk.Revit.DB.Element InternalElement
        {
            get { return InternalBuildingPadType; }
        }
    }
}
