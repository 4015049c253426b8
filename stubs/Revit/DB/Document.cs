// Stand-in for Revit's API (RevitAPI.dll): the document, an in-memory model read from the model file
// (see ModelFile.cs), written from the add-in's calls (and the host's).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Architecture;

namespace Autodesk.Revit.DB
{
    public class Document
    {
        internal List<Element> mElements = new List<Element>();             // live elements, in file then creation order
        internal Dictionary<int, Element> mById = new Dictionary<int, Element>();
        internal List<BoundParameter> mBindings = new List<BoundParameter>();
        internal Transaction mTransaction;
        internal int mNextId;
        internal ProjectInfo mProjectInfo;

        internal Document(Application application, string path)
        {
            Application = application;
            PathName = Path.GetFullPath(path);
            // The model comes from the XML file that ModelFile.Read parses, not from a Revit
            // project file as in Revit.
            ModelFile.Read(this, PathName);
        }

        public Application Application { get; }
        public string PathName { get; private set; }
        public string Title => Path.GetFileNameWithoutExtension(PathName);
        /// <summary>
        /// This is always false in this stub, unlike Revit, where a family document gives true.
        /// </summary>
        public bool IsFamilyDocument => false;
        public ProjectInfo ProjectInformation => mProjectInfo;
        public BindingMap ParameterBindings => new BindingMap(this);

        public Element GetElement(ElementId id)
        {
            if (id == null) throw new ArgumentNullException(nameof(id));
            Element e;
            return mById.TryGetValue(id.IntegerValue, out e) ? e : null;
        }

        public Element GetElement(Reference reference) => GetElement(reference.ElementId);

        public Room GetRoomAtPoint(XYZ point) => mElements.OfType<Room>().FirstOrDefault(r => r.Encloses(point));

        // Deletes the element and what stands on it (walls, rooms and views of a level, walls of a wall type).
        public ICollection<ElementId> Delete(ElementId elementId)
        {
            Transaction t = OpenTransaction();
            Element e = GetElement(elementId);
            if (e == null || e is ProjectInfo) throw new Exceptions.ArgumentException("L'élément " + elementId + " ne peut pas être supprimé.");
            List<Element> gone = new List<Element> { e };
            gone.AddRange(mElements.Where(x => x != e && (x.mLevelId == e.mId && (x is Wall || x is Room || x is View) || x is Wall && ((Wall)x).mTypeId == e.mId)));
            foreach (Element x in gone)
            {
                t.KeepBefore(x);
                x.mDeleted = true;
                mElements.Remove(x);
                mById.Remove(x.mId.IntegerValue);
                t.mModified.Remove(x);
                if (!t.mAdded.Remove(x)) t.mDeleted.Add(x);
            }
            return gone.Select(x => x.mId).ToList();
        }

        public void SaveAs(string filepath)
        {
            if (mTransaction != null) throw new Exceptions.InvalidOperationException("Le document ne peut pas être enregistré pendant une transaction.");
            string path = Path.GetFullPath(filepath);
            // This writes the XML format of ModelFile, not a Revit project file as Revit's SaveAs
            // does.
            ModelFile.Write(this, path);
            PathName = path;
        }

        internal Transaction OpenTransaction() => mTransaction ?? throw new Exceptions.ModificationOutsideTransactionException();

        // Called before an element changes.
        internal void Modify(Element e)
        {
            Transaction t = OpenTransaction();
            t.KeepBefore(e);
            if (!t.mAdded.Contains(e) && !t.mModified.Contains(e)) t.mModified.Add(e);
        }

        internal void AddNew(Element e)
        {
            Transaction t = OpenTransaction();
            e.mDoc = this;
            e.mId = new ElementId(mNextId++);
            Insert(e);
            t.mAdded.Add(e);
        }

        internal void Insert(Element e)
        {
            mById.Add(e.mId.IntegerValue, e);
            mElements.Add(e);
        }

        // A new element's name: not empty, and no element of its class has it yet.
        internal void CheckNewName(Type type, string name)
        {
            if (string.IsNullOrWhiteSpace(name) || mElements.Any(e => e.GetType() == type && e.mName == name))
                throw new Exceptions.ArgumentException("Le nom « " + name + " » est déjà utilisé.");
        }

        internal double Elevation(ElementId levelId) => (GetElement(levelId) as Level)?.mElevation ?? 0;
    }
}
