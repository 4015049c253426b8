// Stand-in for Revit's API (RevitAPI.dll): transactions (one open at a time per document, with an undo log so
// that RollBack restores what changed) and dynamic model updaters run by Commit, written from the add-in's
// calls (and the host's).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error, Proceed }

    public class Transaction : IDisposable
    {
        readonly Document mDoc;
        readonly string mName;
        TransactionStatus mStatus = TransactionStatus.Uninitialized;

        // Undo log: the document's lists as they were at Start, and each changed element as it was before
        // its first change.
        List<Element> mElements;
        Dictionary<int, Element> mById;
        List<BoundParameter> mBindings;
        readonly Dictionary<Element, Element> mBefore = new Dictionary<Element, Element>();
        internal readonly List<Element> mAdded = new List<Element>(), mModified = new List<Element>(), mDeleted = new List<Element>();

        public Transaction(Document document, string name)
        {
            mDoc = document ?? throw new ArgumentNullException(nameof(document));
            mName = name;
        }

        public TransactionStatus GetStatus() => mStatus;

        public TransactionStatus Start()
        {
            if (mDoc.mTransaction != null)
                throw new Exceptions.InvalidOperationException("Impossible de commencer la transaction « " + mName + " » : une autre transaction est ouverte.");
            mElements = mDoc.mElements.ToList();
            mById = new Dictionary<int, Element>(mDoc.mById);
            mBindings = mDoc.mBindings.ToList();
            mBefore.Clear();
            mAdded.Clear();
            mModified.Clear();
            mDeleted.Clear();
            mDoc.mTransaction = this;
            return mStatus = TransactionStatus.Started;
        }

        // Runs the updaters on what this transaction added, modified and deleted (their own changes are part
        // of the transaction but trigger nothing), then ends it.
        public TransactionStatus Commit()
        {
            // Unlike Revit's Commit, which also regenerates the document and runs its failure
            // processing before the transaction ends, this one only runs the updaters and then
            // closes the transaction.
            CheckStarted();
            UpdaterRegistry.Run(mDoc, mAdded.ToList(), mModified.ToList(), mDeleted.ToList());
            mDoc.mTransaction = null;
            return mStatus = TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            CheckStarted();
            foreach (var kv in mBefore) kv.Key.RestoreFrom(kv.Value);
            foreach (Element e in mAdded) e.mDeleted = true;
            mDoc.mElements = mElements;
            mDoc.mById = mById;
            mDoc.mBindings = mBindings;
            mDoc.mTransaction = null;
            return mStatus = TransactionStatus.RolledBack;
        }

        public void Dispose()
        {
            if (mStatus == TransactionStatus.Started) RollBack();
        }

        void CheckStarted()
        {
            if (mStatus != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("La transaction « " + mName + " » n'est pas commencée.");
        }

        internal void KeepBefore(Element e)
        {
            if (!mBefore.ContainsKey(e)) mBefore[e] = e.Snapshot();
        }
    }

    public enum ChangePriority
    {
        Annotations, DetailComponents, DoorsOpeningsWindows, FloorsRoofsStructuralWalls, FreeFormElements,
        GridsLevelsReferencePlanes, Massing, MEPAccessoriesFittingsSegmentsWires, MEPCalculations, MEPFixtures,
        MEPSystems, Rebar, RoomsSpacesZones, Structure, Views,
    }

    public class AddInId
    {
        readonly Guid mGuid;
        public AddInId(Guid guid) { mGuid = guid; }
        public Guid GetGUID() => mGuid;
        public override bool Equals(object obj) => obj is AddInId other && other.mGuid == mGuid;
        public override int GetHashCode() => mGuid.GetHashCode();
    }

    public class UpdaterId
    {
        readonly AddInId mAddIn;
        readonly Guid mGuid;
        public UpdaterId(AddInId addInId, Guid guid)
        {
            mAddIn = addInId ?? throw new ArgumentNullException(nameof(addInId));
            mGuid = guid;
        }
        public Guid GetGUID() => mGuid;
        public override bool Equals(object obj) => obj is UpdaterId other && other.mGuid == mGuid && other.mAddIn.Equals(mAddIn);
        public override int GetHashCode() => mGuid.GetHashCode();
    }

    public interface IUpdater
    {
        void Execute(UpdaterData data);
        UpdaterId GetUpdaterId();
        ChangePriority GetChangePriority();
        string GetUpdaterName();
        string GetAdditionalInformation();
    }

    public class UpdaterData
    {
        readonly Document mDoc;
        readonly ICollection<ElementId> mAdded, mModified, mDeleted;
        internal UpdaterData(Document doc, ICollection<ElementId> added, ICollection<ElementId> modified, ICollection<ElementId> deleted)
        {
            mDoc = doc;
            mAdded = added;
            mModified = modified;
            mDeleted = deleted;
        }
        public Document GetDocument() => mDoc;
        public ICollection<ElementId> GetAddedElementIds() => mAdded.ToList();
        public ICollection<ElementId> GetModifiedElementIds() => mModified.ToList();
        public ICollection<ElementId> GetDeletedElementIds() => mDeleted.ToList();
    }

    public static class UpdaterRegistry
    {
        class Registered
        {
            internal IUpdater Updater;
            internal readonly List<Tuple<ElementFilter, ChangeType>> Triggers = new List<Tuple<ElementFilter, ChangeType>>();
        }

        static readonly List<Registered> sAll = new List<Registered>();   // the session's updaters

        internal static void Clear() => sAll.Clear();

        public static void RegisterUpdater(IUpdater updater)
        {
            if (updater == null) throw new ArgumentNullException(nameof(updater));
            if (IsUpdaterRegistered(updater.GetUpdaterId())) throw new Exceptions.ArgumentException("L'updater « " + updater.GetUpdaterName() + " » est déjà enregistré.");
            sAll.Add(new Registered { Updater = updater });
        }

        public static bool IsUpdaterRegistered(UpdaterId id) => Find(id) != null;

        public static void AddTrigger(UpdaterId id, ElementFilter filter, ChangeType change)
        {
            Registered r = Find(id) ?? throw new Exceptions.ArgumentException("Aucun updater enregistré sous cet identifiant.");
            r.Triggers.Add(Tuple.Create(filter, change));
        }

        static Registered Find(UpdaterId id) => sAll.FirstOrDefault(r => r.Updater.GetUpdaterId().Equals(id));

        // An updater gets the elements that pass one of its triggers' filters for that kind of change. What it
        // throws is reported, as Revit does, and the transaction goes on.
        internal static void Run(Document doc, List<Element> added, List<Element> modified, List<Element> deleted)
        {
            foreach (Registered r in sAll.OrderBy(x => x.Updater.GetChangePriority()).ToList())
            {
                Func<List<Element>, int, List<ElementId>> pick = (elements, kind) => elements
                    .Where(e => r.Triggers.Any(t => t.Item2.Kind == kind && t.Item1.PassesFilter(e))).Select(e => e.mId).ToList();
                List<ElementId> a = pick(added, 1), m = pick(modified, 0), d = pick(deleted, 2);
                if (a.Count + m.Count + d.Count == 0) continue;
                try
                {
                    r.Updater.Execute(new UpdaterData(doc, a, m, d));
                }
                catch (Exception e)
                {
                    Handlers.Report(e);
                }
            }
        }
    }
}
