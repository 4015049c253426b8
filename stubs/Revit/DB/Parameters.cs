// Stand-in for Revit's API (RevitAPI.dll): parameters (the built-in ones the add-in reads, and shared ones bound
// to categories through the document's BindingMap) and shared parameter files in Revit's text format, written
// from the add-in's calls (and the host's).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Autodesk.Revit.DB
{
    public enum BuiltInParameter
    {
        INVALID = -1,
        WALL_USER_HEIGHT_PARAM = -1001300,
        CURVE_ELEM_LENGTH = -1004005,
        ROOM_LEVEL_ID = -1006120,
    }

    public enum BuiltInParameterGroup { INVALID = -1, PG_CONSTRAINTS = -5000000, PG_TEXT = -5000016, PG_DATA = -5000100, PG_IDENTITY_DATA = -5000101 }

    public enum ParameterType { Invalid, Text, Integer, Number, Length, Area, Volume, Angle, URL, Material, YesNo }

    public abstract class Definition
    {
        public string Name { get; internal set; }
        public ParameterType ParameterType { get; internal set; }

        // Type of the values a parameter of this definition holds.
        internal Type Storage
        {
            get
            {
                switch (ParameterType)
                {
                    case ParameterType.Integer: case ParameterType.YesNo: return typeof(int);
                    case ParameterType.Number: case ParameterType.Length: case ParameterType.Area:
                    case ParameterType.Volume: case ParameterType.Angle: return typeof(double);
                    case ParameterType.Material: return typeof(ElementId);
                    default: return typeof(string);
                }
            }
        }
    }

    public class InternalDefinition : Definition
    {
        static readonly Dictionary<BuiltInParameter, InternalDefinition> sAll = new Dictionary<BuiltInParameter, InternalDefinition>
        {
            { BuiltInParameter.WALL_USER_HEIGHT_PARAM, new InternalDefinition(BuiltInParameter.WALL_USER_HEIGHT_PARAM, "Hauteur non contrainte", ParameterType.Length) },
            { BuiltInParameter.CURVE_ELEM_LENGTH, new InternalDefinition(BuiltInParameter.CURVE_ELEM_LENGTH, "Longueur", ParameterType.Length) },
            { BuiltInParameter.ROOM_LEVEL_ID, new InternalDefinition(BuiltInParameter.ROOM_LEVEL_ID, "Niveau", ParameterType.Invalid) },
        };

        InternalDefinition(BuiltInParameter p, string name, ParameterType type)
        {
            BuiltInParameter = p;
            Name = name;
            ParameterType = type;
        }

        public BuiltInParameter BuiltInParameter { get; }
        internal static InternalDefinition Of(BuiltInParameter p) => sAll[p];
    }

    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(string name, Guid guid, ParameterType type)
        {
            Name = name;
            GUID = guid;
            ParameterType = type;
        }
        public Guid GUID { get; }
        public bool Visible { get; internal set; } = true;
        public bool UserModifiable { get; internal set; } = true;
        public string Description { get; internal set; } = "";
    }

    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ParameterType type)
        {
            Name = name;
            Type = type;
        }
        public string Name { get; set; }
        public ParameterType Type { get; set; }
        public bool Visible { get; set; } = true;
        public bool UserModifiable { get; set; } = true;
    }

    public class Parameter
    {
        readonly Element mElement;
        internal Parameter(Element element, Definition definition)
        {
            mElement = element;
            Definition = definition;
        }

        public Definition Definition { get; }

        object Value
        {
            get
            {
                InternalDefinition builtIn = Definition as InternalDefinition;
                if (builtIn != null) return mElement.Ok(mElement.BuiltIn(builtIn.BuiltInParameter));
                object v;
                return mElement.Ok(mElement.mValues.TryGetValue(Definition.Name, out v) ? v : null);
            }
        }

        public string AsString() => Value as string;
        public int AsInteger() => Value is int i ? i : 0;
        public double AsDouble() => Value is double d ? d : 0;
        public ElementId AsElementId() => Value as ElementId ?? ElementId.InvalidElementId;

        public bool Set(string value) => Put(value, typeof(string));
        public bool Set(int value) => Put(value, typeof(int));
        public bool Set(double value) => Put(value, typeof(double));
        public bool Set(ElementId value) => Put(value, typeof(ElementId));

        bool Put(object value, Type type)
        {
            mElement.Ok(0);
            if (Definition is InternalDefinition || Definition.Storage != type) return false;
            mElement.Change();
            mElement.mValues[Definition.Name] = value;
            return true;
        }
    }

    public abstract class Binding { }

    public abstract class ElementBinding : Binding
    {
        internal ElementBinding(CategorySet categories) { Categories = categories; }
        public CategorySet Categories { get; set; }
    }

    public class InstanceBinding : ElementBinding
    {
        internal InstanceBinding(CategorySet categories) : base(categories) { }
    }

    public class TypeBinding : ElementBinding
    {
        internal TypeBinding(CategorySet categories) : base(categories) { }
    }

    // One shared parameter bound in a document: instances (or types) of its categories have it.
    internal class BoundParameter
    {
        internal BoundParameter(Definition definition, bool types, IEnumerable<Category> categories, BuiltInParameterGroup group)
        {
            Definition = definition;
            Types = types;
            Categories = categories.ToList();
            Group = group;
        }
        internal Definition Definition { get; }
        internal bool Types { get; }
        internal List<Category> Categories { get; }
        internal BuiltInParameterGroup Group { get; }

        internal bool AppliesTo(Element e) => (e is ElementType) == Types && Categories.Any(c => c.Id.IntegerValue == (int)e.Cat);

        internal bool Binds(Definition d) => d is ExternalDefinition x && Definition is ExternalDefinition y ? x.GUID == y.GUID : d == Definition;
    }

    public class BindingMap
    {
        readonly Document mDoc;
        internal BindingMap(Document doc) { mDoc = doc; }

        public bool Contains(Definition definition) => mDoc.mBindings.Any(b => b.Binds(definition));

        // False when the definition (or a parameter of the same name) is already bound.
        public bool Insert(Definition definition, Binding binding, BuiltInParameterGroup group)
        {
            ElementBinding elementBinding = binding as ElementBinding;
            if (definition == null || elementBinding == null || elementBinding.Categories == null)
                throw new Exceptions.ArgumentException("Définition ou liaison invalide.");
            mDoc.OpenTransaction();
            if (Contains(definition) || mDoc.mBindings.Any(b => b.Definition.Name == definition.Name)) return false;
            mDoc.mBindings.Add(new BoundParameter(definition, binding is TypeBinding, elementBinding.Categories, group));
            return true;
        }
    }

    public class DefinitionFile
    {
        DefinitionFile(string path)
        {
            Filename = path;
            Groups = new DefinitionGroups(this);
        }

        public string Filename { get; }
        public DefinitionGroups Groups { get; }

        // Null when there is no such file or it is not a shared parameter file.
        internal static DefinitionFile Open(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
            DefinitionFile file = new DefinitionFile(path);
            try
            {
                string[][] lines = File.ReadAllLines(path).Select(l => l.Split('\t')).ToArray();
                foreach (string[] c in lines.Where(c => c[0] == "GROUP"))
                    file.Groups.mList.Add(new DefinitionGroup(file, int.Parse(c[1]), c[2]));
                foreach (string[] c in lines.Where(c => c[0] == "PARAM"))
                {
                    ParameterType type;
                    if (!Enum.TryParse(c[3], true, out type)) type = ParameterType.Invalid;
                    DefinitionGroup group = file.Groups.mList.First(g => g.mId == int.Parse(c[5]));
                    group.Definitions.mList.Add(new ExternalDefinition(c[2], new Guid(c[1]), type)
                    {
                        Visible = c[6] != "0",
                        Description = c.Length > 7 ? c[7] : "",
                        UserModifiable = c.Length <= 8 || c[8] != "0",
                    });
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is InvalidOperationException)
            {
                return null;
            }
            return file;
        }

        internal void Write()
        {
            List<string> lines = new List<string>
            {
                "# This is a Revit shared parameter file.", "# Do not edit manually.",
                "*META\tVERSION\tMINVERSION", "META\t2\t1", "*GROUP\tID\tNAME",
            };
            lines.AddRange(Groups.mList.Select(g => "GROUP\t" + g.mId + "\t" + g.Name));
            lines.Add("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE");
            foreach (DefinitionGroup g in Groups.mList)
                foreach (ExternalDefinition d in g.Definitions.mList)
                    lines.Add(string.Join("\t", "PARAM", d.GUID.ToString("D"), d.Name, d.ParameterType.ToString().ToUpperInvariant(), "",
                        g.mId.ToString(), d.Visible ? "1" : "0", d.Description, d.UserModifiable ? "1" : "0"));
            File.WriteAllLines(Filename, lines, Encoding.Unicode);
        }
    }

    public class DefinitionGroups : IEnumerable<DefinitionGroup>
    {
        readonly DefinitionFile mFile;
        internal readonly List<DefinitionGroup> mList = new List<DefinitionGroup>();
        internal DefinitionGroups(DefinitionFile file) { mFile = file; }

        public DefinitionGroup this[string name] => mList.FirstOrDefault(g => g.Name == name);

        public DefinitionGroup Create(string name)
        {
            if (string.IsNullOrWhiteSpace(name) || this[name] != null) throw new Exceptions.ArgumentException("Le groupe « " + name + " » existe déjà.");
            DefinitionGroup group = new DefinitionGroup(mFile, mList.Select(g => g.mId).DefaultIfEmpty(0).Max() + 1, name);
            mList.Add(group);
            mFile.Write();
            return group;
        }

        public IEnumerator<DefinitionGroup> GetEnumerator() => mList.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DefinitionGroup
    {
        internal readonly int mId;
        internal DefinitionGroup(DefinitionFile file, int id, string name)
        {
            mId = id;
            Name = name;
            Definitions = new Definitions(file);
        }
        public string Name { get; }
        public Definitions Definitions { get; }
    }

    public class Definitions : IEnumerable<Definition>
    {
        readonly DefinitionFile mFile;
        internal readonly List<ExternalDefinition> mList = new List<ExternalDefinition>();
        internal Definitions(DefinitionFile file) { mFile = file; }

        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            if (string.IsNullOrWhiteSpace(options.Name) || mList.Any(x => x.Name == options.Name))
                throw new Exceptions.ArgumentException("Le paramètre « " + options.Name + " » existe déjà dans ce groupe.");
            ExternalDefinition d = new ExternalDefinition(options.Name, Guid.NewGuid(), options.Type)
            {
                Visible = options.Visible,
                UserModifiable = options.UserModifiable,
            };
            mList.Add(d);
            mFile.Write();
            return d;
        }

        public IEnumerator<Definition> GetEnumerator() => mList.Cast<Definition>().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
