/*
 * Wraps a Revit workset so Dynamo can show its name and integer id, and offers static lookups
 * against the current document. Name lookups and SelectAll search only user worksets through
 * FilteredWorksetCollector. Id and element lookups go through the document's workset table.
 * AssignToElement writes the workset's integer id into the element's Workset parameter.
 */
using Autodesk.DesignScript.Runtime;
using Autodesk.Revit.DB;
using Revit.Elements;
using RevitServices.Persistence;
using RevitServices.Transactions;
using System.Collections.Generic;
using System.Linq;

namespace ZenviLin
{
    public class Workset
    {
        /// <summary>
        /// The wrapped Revit workset; Name and Id read from it on every access.
        /// </summary>
        private readonly Autodesk.Revit.DB.Workset internalWorkset;

        internal Workset(Autodesk.Revit.DB.Workset workset)
        {
            this.internalWorkset = workset;
        }

        public string Name => internalWorkset.Name;

        public int Id => internalWorkset.Id.IntegerValue;

        public override string ToString()
        {
            return string.Format("Workset(Name={0}, ID={1})", Name, Id);
        }

        /// <summary>
        /// The dictionary keys match the MultiReturn names, so each entry appears as a separate
        /// Dynamo output.
        /// </summary>
        [MultiReturn("Workset", "ID", "Name")]
        public static Dictionary<string, object> InfoFromElement(Revit.Elements.Element element)
        {
            var internalEl = element.InternalElement;
            var doc = DocumentManager.Instance.CurrentDBDocument;
            var worksetTable = doc.GetWorksetTable();
            // The element's WorksetId is resolved through the workset table of the current
            // document.
            var workset = worksetTable.GetWorkset(internalEl.WorksetId);
            var wstWorkset = new Workset(workset);

            var wstId = workset.Id;
            var wstName = workset.Name;
            return new Dictionary<string, object> { { "Workset", wstWorkset }, { "ID", wstId.IntegerValue }, { "Name", wstName } };
        }

        public static int IdFromName(string name)
        {
            var doc = DocumentManager.Instance.CurrentDBDocument;
            var worksetCollection = new FilteredWorksetCollector(doc).OfKind(WorksetKind.UserWorkset);
            // First throws InvalidOperationException when no user workset has exactly this name;
            // the match is case-sensitive.
            var workset = worksetCollection.First(i => i.Name == name);
            return workset.Id.IntegerValue;
        }

        public static string NameFromId(int id)
        {
            var doc = DocumentManager.Instance.CurrentDBDocument;
            var worksetTable = doc.GetWorksetTable();
            var workSetId = new WorksetId(id);
            var workset = worksetTable.GetWorkset(workSetId);
            return workset.Name;
        }

        public static Workset ByName(string name)
        {
            var doc = DocumentManager.Instance.CurrentDBDocument;
            var worksetCollection = new FilteredWorksetCollector(doc).OfKind(WorksetKind.UserWorkset);
            // As in IdFromName, a missing name throws instead of returning null.
            var workset = worksetCollection.First(i => i.Name == name);
            return new Workset(workset);
        }

        public static Revit.Elements.Element AssignToElement(Workset workset, Revit.Elements.Element element)
        {
            // Workset membership is changed by setting the element's Workset parameter to the
            // integer id.
            element.SetParameterByName("Workset", workset.Id);
            return element;
        }

        public static Workset[] SelectAll()
        {
            var doc = DocumentManager.Instance.CurrentDBDocument;
            // Only user worksets are collected, so other workset kinds never appear in the result.
            var worksetCollection = new FilteredWorksetCollector(doc).OfKind(WorksetKind.UserWorkset);
            var workSets = worksetCollection.ToWorksets().Select(i => new Workset(i));
            return workSets.ToArray();
        }
    }
}
