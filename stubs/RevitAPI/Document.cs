// Stand-in for the Revit API (Autodesk.Revit.DB Document, transactions, failures): Revit is the host program and is not on these machines.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public class Document
    {
        internal readonly Dictionary<int, Element> elements = new Dictionary<int, Element>();
        internal Transaction openTransaction;
        internal int nextId = 1000000;
        internal List<ElementId> selection = new List<ElementId>();
        internal Units units = new Units(UnitSystem.Imperial);

        internal Document() { }
        internal IEnumerable<Element> Elements => elements.Values;

        public ApplicationServices.Application Application { get; internal set; }
        public string Title { get; internal set; } = "";
        public string PathName { get; internal set; } = "";
        public ProjectInfo ProjectInformation => Elements.OfType<ProjectInfo>().FirstOrDefault();
        public View ActiveView { get; internal set; }
        public DocumentSettings Settings { get; } = new DocumentSettings();
        public BindingMap ParameterBindings { get; } = new BindingMap();

        public Element GetElement(ElementId id) => id != null && elements.TryGetValue(id.IntegerValue, out var e) ? e : null;
        public Element GetElement(Reference reference) => reference == null ? null : GetElement(reference.ElementId);
        public Units GetUnits() => units;
        /// <summary>
        /// Does nothing in this stub; in Revit, Regenerate updates the model after changes.
        /// </summary>
        public void Regenerate() { }

        public ICollection<ElementId> Delete(ElementId elementId)
        {
            var gone = new List<ElementId>();
            var e = GetElement(elementId);
            if (e == null) return gone;
            Change();
            elements.Remove(e.Id.IntegerValue);
            gone.Add(e.Id);
            // Hosted instances and sub-components go with their host, as in Revit.
            foreach (var f in Elements.OfType<FamilyInstance>().Where(f => f.hostId == e.Id || f.superId == e.Id).ToList())
                gone.AddRange(Delete(f.Id));
            return gone;
        }
        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
        {
            var gone = new List<ElementId>();
            foreach (var id in elementIds.ToList()) gone.AddRange(Delete(id));
            return gone;
        }

        internal void Add(Element e)
        {
            e.Document = this;
            elements[e.Id.IntegerValue] = e;
            if (e.Id.IntegerValue >= nextId) nextId = e.Id.IntegerValue + 1;
        }

        // Every change needs an open transaction; the first change after Start takes a snapshot of the model, which RollBack puts back.
        internal void Change()
        {
            if (openTransaction == null)
                throw new Exceptions.InvalidOperationException("Attempt to modify the model outside of transaction.");
            if (openTransaction.snapshot == null) openTransaction.snapshot = Snapshot();
        }
        internal ModelSnapshot Snapshot() => new ModelSnapshot(this);
    }

    internal class ModelSnapshot
    {
        readonly Dictionary<int, Element> elements;
        readonly Dictionary<Parameter, object> values = new Dictionary<Parameter, object>();
        readonly Dictionary<Element, Dictionary<Guid, Entity>> entities = new Dictionary<Element, Dictionary<Guid, Entity>>();
        public ModelSnapshot(Document doc)
        {
            elements = new Dictionary<int, Element>(doc.elements);
            foreach (var e in doc.elements.Values)
            {
                foreach (var p in e.parameters) values[p] = p.value;
                entities[e] = e.entities.ToDictionary(k => k.Key, k => k.Value.Copy());
            }
        }
        public void Restore(Document doc)
        {
            doc.elements.Clear();
            foreach (var kv in elements) doc.elements[kv.Key] = kv.Value;
            foreach (var kv in values) kv.Key.value = kv.Value;
            foreach (var kv in entities)
            {
                kv.Key.entities.Clear();
                foreach (var en in kv.Value) kv.Key.entities[en.Key] = en.Value;
            }
        }
    }

    public enum TransactionStatus { Uninitialized = 0, Started = 1, RolledBack = 2, Committed = 3 }

    public class Transaction : IDisposable
    {
        readonly Document doc;
        internal ModelSnapshot snapshot;
        FailureHandlingOptions options = new FailureHandlingOptions();
        TransactionStatus status = TransactionStatus.Uninitialized;
        public Transaction(Document document) { doc = document; }
        /// <summary>
        /// The name is ignored here, as is the one passed to Start; in Revit it names the
        /// transaction in the undo list.
        /// </summary>
        public Transaction(Document document, string name) { doc = document; }
        public TransactionStatus Start()
        {
            if (doc.openTransaction != null)
                throw new Exceptions.InvalidOperationException("A transaction is already open in the document.");
            doc.openTransaction = this;
            snapshot = null;
            return status = TransactionStatus.Started;
        }
        public TransactionStatus Start(string name) => Start();
        /// <summary>
        /// Commit here runs no failure processing, so a preprocessor set through the failure
        /// handling options is never called; in Revit, Commit passes any failures to it before
        /// finishing.
        /// </summary>
        public TransactionStatus Commit()
        {
            if (status != TransactionStatus.Started)
                throw new Exceptions.InvalidOperationException("The transaction has not been started.");
            doc.openTransaction = null;
            snapshot = null;
            return status = TransactionStatus.Committed;
        }
        public TransactionStatus RollBack()
        {
            if (status != TransactionStatus.Started)
                throw new Exceptions.InvalidOperationException("The transaction has not been started.");
            snapshot?.Restore(doc);
            doc.openTransaction = null;
            snapshot = null;
            return status = TransactionStatus.RolledBack;
        }
        public FailureHandlingOptions GetFailureHandlingOptions() => options;
        public void SetFailureHandlingOptions(FailureHandlingOptions o) { options = o; }
        public void Dispose() { if (status == TransactionStatus.Started) RollBack(); }
    }

    // Failure handling: plain pass-through (the in-memory model raises no failures).
    public class FailureHandlingOptions
    {
        /// <summary>
        /// Both setters return the same object and keep nothing. In Revit, the preprocessor and the
        /// clear-after-rollback flag take effect on commit and rollback.
        /// </summary>
        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor p) => this;
        public FailureHandlingOptions SetClearAfterRollback(bool clear) => this;
    }
    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }
    public enum FailureProcessingResult { Continue = 0, ProceedWithCommit = 1 }
    public enum FailureSeverity { None = 0, Warning = 1 }
    public class FailuresAccessor
    {
        /// <summary>
        /// Always an empty list in this stub; Revit lists the failures raised in the transaction.
        /// </summary>
        public IList<FailureMessageAccessor> GetFailureMessages() => new List<FailureMessageAccessor>();
        public void DeleteWarning(FailureMessageAccessor failure) { }
    }
    public class FailureMessageAccessor
    {
        public FailureSeverity GetSeverity() => FailureSeverity.Warning;
        public FailureDefinitionId GetFailureDefinitionId() => new FailureDefinitionId(Guid.Empty);
        public string GetDescriptionText() => "";
    }
    public class FailureDefinitionId
    {
        public FailureDefinitionId(Guid guid) { }
    }
}
