// Stand-in for Revit's API (RevitAPI.dll): element ids, the element base classes, categories, element sets
// and the filtered element collector, written from the add-in's calls (and the host's).
// An element keeps its state in fields; a change first goes through Document.Modify (which needs an open
// transaction and keeps a copy of the element for RollBack). A deleted element throws InvalidObjectException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public class ElementId
    {
        public ElementId(int id) { IntegerValue = id; }
        public static ElementId InvalidElementId { get; } = new ElementId(-1);
        public int IntegerValue { get; }

        public static bool operator ==(ElementId a, ElementId b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
        public override bool Equals(object obj) => obj is ElementId other && other.IntegerValue == IntegerValue;
        public override int GetHashCode() => IntegerValue;
        public override string ToString() => IntegerValue.ToString();
    }

    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Walls = -2000011,
        OST_Rooms = -2000160,
        OST_Levels = -2000240,
        OST_Views = -2000279,
        OST_Materials = -2000700,
        OST_ProjectInformation = -2003101,
    }

    public class Category
    {
        static readonly Dictionary<BuiltInCategory, Category> sAll = new Dictionary<BuiltInCategory, Category>();
        static readonly Dictionary<BuiltInCategory, string> sNames = new Dictionary<BuiltInCategory, string>
        {
            { BuiltInCategory.OST_Walls, "Murs" }, { BuiltInCategory.OST_Rooms, "Pièces" },
            { BuiltInCategory.OST_Levels, "Niveaux" }, { BuiltInCategory.OST_Views, "Vues" },
            { BuiltInCategory.OST_Materials, "Matériaux" }, { BuiltInCategory.OST_ProjectInformation, "Informations sur le projet" },
        };

        Category(BuiltInCategory c)
        {
            string name;
            Id = new ElementId((int)c);
            // Only six categories get a French display name here; any other category is named by
            // its enum member, unlike Revit, which gives every category its localised display
            // name.
            Name = sNames.TryGetValue(c, out name) ? name : c.ToString();
        }
        public ElementId Id { get; }
        public string Name { get; }

        /// <summary>
        /// The document argument is ignored in this stub, and every document shares one Category
        /// object per built-in category. Revit instead gives the category held by the given
        /// document.
        /// </summary>
        public static Category GetCategory(Document doc, BuiltInCategory c) => Of(c);

        internal static Category Of(BuiltInCategory c)
        {
            if (c == BuiltInCategory.INVALID) return null;
            Category cat;
            if (!sAll.TryGetValue(c, out cat)) sAll[c] = cat = new Category(c);
            return cat;
        }
    }

    public class ChangeType
    {
        internal ChangeType(int kind) { Kind = kind; }
        internal int Kind { get; }   // 0 modification, 1 addition, 2 deletion
    }

    public class ParameterSet : List<Parameter> { }

    public class Element
    {
        internal Document mDoc;
        internal ElementId mId;
        internal string mName;
        internal ElementId mLevelId = ElementId.InvalidElementId;
        internal bool mDeleted;
        internal Dictionary<string, object> mValues = new Dictionary<string, object>();   // shared parameter values by name
        internal Dictionary<Guid, Entity> mEntities = new Dictionary<Guid, Entity>();

        internal T Ok<T>(T value)
        {
            if (mDeleted) throw new Exceptions.InvalidObjectException();
            return value;
        }

        internal void Change()
        {
            Ok(0);
            mDoc.Modify(this);
        }

        internal virtual BuiltInCategory Cat => BuiltInCategory.INVALID;
        internal virtual IEnumerable<BuiltInParameter> BuiltIns => Enumerable.Empty<BuiltInParameter>();
        internal virtual object BuiltIn(BuiltInParameter p) => null;

        public bool IsValidObject => !mDeleted;
        public ElementId Id => Ok(mId);
        public Document Document => Ok(mDoc);
        public Category Category => Ok(Category.Of(Cat));
        public ElementId LevelId => Ok(mLevelId);
        public virtual Location Location => Ok<Location>(null);

        public string Name
        {
            get { return Ok(mName ?? ""); }
            set
            {
                Ok(0);
                if (string.IsNullOrWhiteSpace(value)) throw new Exceptions.ArgumentException("Le nom ne peut pas être vide.");
                if (this is ElementType && mDoc.mElements.Any(e => e != this && e.GetType() == GetType() && e.mName == value))
                    throw new Exceptions.ArgumentException("Le nom « " + value + " » est déjà utilisé.");
                Change();
                mName = value;
            }
        }

        public ParameterSet Parameters
        {
            get
            {
                Ok(0);
                ParameterSet set = new ParameterSet();
                set.AddRange(BuiltIns.Select(p => new Parameter(this, InternalDefinition.Of(p))));
                set.AddRange(mDoc.mBindings.Where(b => b.AppliesTo(this)).Select(b => new Parameter(this, b.Definition)));
                return set;
            }
        }

        public Parameter get_Parameter(BuiltInParameter p) => Ok(BuiltIns.Contains(p) ? new Parameter(this, InternalDefinition.Of(p)) : null);

        public Entity GetEntity(Schema schema)
        {
            Ok(0);
            Entity e;
            return mEntities.TryGetValue(schema.GUID, out e) ? e.Copy() : new Entity();
        }

        public void SetEntity(Entity entity)
        {
            Ok(0);
            if (entity == null || !entity.IsValid()) throw new Exceptions.ArgumentException("L'entité n'est pas valide.");
            Change();
            mEntities[entity.Schema.GUID] = entity.Copy();
        }

        public static ChangeType GetChangeTypeAny() => new ChangeType(0);
        public static ChangeType GetChangeTypeElementAddition() => new ChangeType(1);
        public static ChangeType GetChangeTypeElementDeletion() => new ChangeType(2);

        // Copy kept by a transaction before the first change; stored collections are copied, stored values
        // (entities, structures, assets, colours) are never changed in place.
        internal virtual Element Snapshot()
        {
            Element copy = (Element)MemberwiseClone();
            copy.mValues = new Dictionary<string, object>(mValues);
            copy.mEntities = new Dictionary<Guid, Entity>(mEntities);
            return copy;
        }

        internal void RestoreFrom(Element snapshot)
        {
            for (Type t = GetType(); t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(this, f.GetValue(snapshot));
        }
    }

    public class ElementType : Element
    {
        public ElementType Duplicate(string name)
        {
            Ok(0);
            mDoc.CheckNewName(GetType(), name);
            ElementType copy = (ElementType)Snapshot();
            copy.mName = name;
            mDoc.AddNew(copy);
            return copy;
        }
    }

    public class ProjectInfo : Element
    {
        internal override BuiltInCategory Cat => BuiltInCategory.OST_ProjectInformation;
    }

    public class Reference
    {
        public Reference(Element element) { ElementId = element.Id; }
        public ElementId ElementId { get; }
    }

    /// <summary>
    /// This class has no members in this stub, unlike Revit's ElementSet, which can insert, count
    /// and enumerate elements.
    /// </summary>
    public class ElementSet { }

    public class CategorySet : IEnumerable<Category>
    {
        readonly List<Category> mItems = new List<Category>();
        public bool Insert(Category c)
        {
            if (c == null) throw new ArgumentNullException(nameof(c));
            if (Contains(c)) return false;
            mItems.Add(c);
            return true;
        }
        public bool Contains(Category c) => c != null && mItems.Any(x => x.Id == c.Id);
        public int Size => mItems.Count;
        public IEnumerator<Category> GetEnumerator() => mItems.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class ElementFilter
    {
        public abstract bool PassesFilter(Element element);
    }

    public class ElementClassFilter : ElementFilter
    {
        readonly Type mType;
        /// <summary>
        /// Any type is accepted and matched with IsInstanceOfType, including API-only subclasses
        /// such as Room. Revit's ElementClassFilter rejects those with an exception, so rooms must
        /// be collected through SpatialElement or their category.
        /// </summary>
        public ElementClassFilter(Type type) { mType = type; }
        public override bool PassesFilter(Element element) => mType.IsInstanceOfType(element);
    }

    public class ElementCategoryFilter : ElementFilter
    {
        readonly BuiltInCategory mCategory;
        public ElementCategoryFilter(BuiltInCategory category) { mCategory = category; }
        public override bool PassesFilter(Element element) => element.Cat == mCategory;
    }

    // Walks the document's elements (in file then creation order) when it is enumerated.
    public class FilteredElementCollector : IEnumerable<Element>
    {
        readonly Document mDoc;
        readonly List<ElementFilter> mFilters = new List<ElementFilter>();

        public FilteredElementCollector(Document document) { mDoc = document; }

        public FilteredElementCollector OfClass(Type type) => WherePasses(new ElementClassFilter(type));
        public FilteredElementCollector OfCategory(BuiltInCategory category) => WherePasses(new ElementCategoryFilter(category));
        public FilteredElementCollector WherePasses(ElementFilter filter)
        {
            mFilters.Add(filter);
            return this;
        }

        public IList<Element> ToElements() => Items();
        public ICollection<ElementId> ToElementIds() => Items().Select(e => e.mId).ToList();
        public IEnumerator<Element> GetEnumerator() => Items().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        List<Element> Items()
        {
            if (mFilters.Count == 0) throw new Exceptions.InvalidOperationException("Le collecteur doit avoir au moins un filtre.");
            return mDoc.mElements.Where(e => mFilters.All(f => f.PassesFilter(e))).ToList();
        }
    }
}
