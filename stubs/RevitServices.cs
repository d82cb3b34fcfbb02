// Stand-in for RevitServices, Dynamo for Revit's services: the document Dynamo works on, the
// transaction it keeps open over a run, and the element binder that ties elements to a node's trace.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RevitServices.Transactions;

namespace RevitServices.Persistence
{
    public class DocumentManager
    {
        private DocumentManager() { }

        public static DocumentManager Instance { get; } = new DocumentManager();

        /// <summary>The host hands in the document the nodes work on.</summary>
        public Document CurrentDBDocument { get; set; }

        public IEnumerable<T> ElementsOfType<T>() where T : Element =>
            new FilteredElementCollector(CurrentDBDocument).OfClass(typeof(T)).Cast<T>();
    }

    /// <summary>
    /// Dynamo gives each node its own trace, where the element it bound is found on its next run.
    /// </summary>
    public static class ElementBinder
    {
        private static readonly Dictionary<(Document, string), ElementId> traces = new Dictionary<(Document, string), ElementId>();

        /// <summary>The node whose call runs now, said by the host; null makes each call a node of its own.</summary>
        public static string CurrentNode { get; set; }

        public static T GetElementFromTrace<T>(Document document) where T : Element =>
            CurrentNode != null && traces.TryGetValue((document, CurrentNode), out var id) ? document.GetElement(id) as T : null;

        public static void SetElementForTrace(Element element)
        {
            if (CurrentNode != null) traces[(element.Document, CurrentNode)] = element.Id;
        }

        /// <summary>Deletes the element the node bound before, when it is another one, and binds this one.</summary>
        public static void CleanupAndSetElementForTrace(Document document, Element element)
        {
            var before = GetElementFromTrace<Element>(document);
            if (before != null && before.Id != element.Id)
            {
                TransactionManager.Instance.EnsureInTransaction(document);
                document.Delete(new[] { before.Id });
                TransactionManager.Instance.TransactionTaskDone();
            }
            SetElementForTrace(element);
        }
    }
}

namespace RevitServices.Transactions
{
    /// <summary>
    /// Dynamo keeps one transaction open over a run: nodes ensure it and mark their task done, and
    /// it is closed when the run ends or a node forces it closed.
    /// </summary>
    public class TransactionManager
    {
        private Document open;

        private TransactionManager() { }

        public static TransactionManager Instance { get; } = new TransactionManager();

        public void EnsureInTransaction(Document document)
        {
            if (open != document) ForceCloseTransaction();
            open = document;
            document.IsModifiable = true;
        }

        /// <summary>The transaction stays open for the nodes that follow in the run.</summary>
        public void TransactionTaskDone() { }

        public void ForceCloseTransaction()
        {
            if (open != null) open.IsModifiable = false;
            open = null;
        }
    }
}
