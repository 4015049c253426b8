// Stand-in for Revit's API (RevitAPI.dll): extensible storage (schemas registered for the session, entities
// stored on elements), written from the add-in's calls. Field values: string, bool, int, double, ElementId,
// or lists of them for array fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel { Public = 1, Vendor = 2, Application = 3 }

    public class Field
    {
        internal Field(Schema schema, FieldBuilder b)
        {
            Schema = schema;
            FieldName = b.mName;
            ValueType = b.mType;
            IsArray = b.mArray;
            Documentation = b.mDocumentation;
        }
        public Schema Schema { get; }
        public string FieldName { get; }
        public Type ValueType { get; }
        public string Documentation { get; }
        internal bool IsArray { get; }
        internal Type ApiType => IsArray ? typeof(IList<>).MakeGenericType(ValueType) : ValueType;
    }

    public class FieldBuilder
    {
        internal string mName, mDocumentation = "";
        internal Type mType;
        internal bool mArray;

        public FieldBuilder SetDocumentation(string documentation)
        {
            mDocumentation = documentation ?? "";
            return this;
        }
    }

    public class SchemaBuilder
    {
        readonly Guid mGuid;
        readonly List<FieldBuilder> mFields = new List<FieldBuilder>();
        string mName;
        AccessLevel mRead = AccessLevel.Public, mWrite = AccessLevel.Public;
        bool mFinished;

        public SchemaBuilder(Guid guid) { mGuid = guid; }

        public SchemaBuilder SetReadAccessLevel(AccessLevel level) { mRead = level; return this; }
        public SchemaBuilder SetWriteAccessLevel(AccessLevel level) { mWrite = level; return this; }
        public SchemaBuilder SetSchemaName(string name) { mName = name; return this; }
        public FieldBuilder AddSimpleField(string name, Type type) => Add(name, type, false);
        public FieldBuilder AddArrayField(string name, Type type) => Add(name, type, true);

        FieldBuilder Add(string name, Type type, bool array)
        {
            // This stub accepts only string, bool, int, double and ElementId fields, or arrays of
            // them, and it has no map fields; Revit also allows other types such as short, float,
            // Guid, XYZ, UV and sub-entities.
            if (!Schema.sValueTypes.Contains(type)) throw new Exceptions.ArgumentException("Type de champ non pris en charge : " + type + ".");
            if (string.IsNullOrWhiteSpace(name) || mFields.Any(f => f.mName == name)) throw new Exceptions.ArgumentException("Nom de champ invalide ou déjà utilisé : " + name + ".");
            FieldBuilder b = new FieldBuilder { mName = name, mType = type, mArray = array };
            mFields.Add(b);
            return b;
        }

        public Schema Finish()
        {
            if (mFinished) throw new Exceptions.InvalidOperationException("Le schéma est déjà construit.");
            // Only an empty or blank name is refused here; Revit also requires a schema name to be
            // a valid identifier, made of letters, digits and underscores and starting with a
            // letter.
            if (string.IsNullOrWhiteSpace(mName)) throw new Exceptions.InvalidOperationException("Le schéma n'a pas de nom.");
            if (Schema.Lookup(mGuid) != null) throw new Exceptions.ArgumentException("Un schéma de GUID " + mGuid + " existe déjà.");
            Schema schema = new Schema(mGuid, mName, mRead, mWrite);
            schema.mFields.AddRange(mFields.Select(b => new Field(schema, b)));
            Schema.sAll.Add(schema);
            mFinished = true;
            return schema;
        }
    }

    public class Schema
    {
        internal static readonly List<Schema> sAll = new List<Schema>();   // the session's schemas
        internal static readonly Type[] sValueTypes = { typeof(string), typeof(bool), typeof(int), typeof(double), typeof(ElementId) };
        internal readonly List<Field> mFields = new List<Field>();

        internal Schema(Guid guid, string name, AccessLevel read, AccessLevel write)
        {
            GUID = guid;
            SchemaName = name;
            ReadAccessLevel = read;
            WriteAccessLevel = write;
        }

        public Guid GUID { get; }
        public string SchemaName { get; }
        public AccessLevel ReadAccessLevel { get; }
        public AccessLevel WriteAccessLevel { get; }

        public Field GetField(string name) => mFields.FirstOrDefault(f => f.FieldName == name);
        public static IList<Schema> ListSchemas() => sAll.ToList();
        public static Schema Lookup(Guid guid) => sAll.FirstOrDefault(s => s.GUID == guid);
    }

    public class Entity
    {
        internal readonly Dictionary<string, object> mValues = new Dictionary<string, object>();

        public Entity() { }
        public Entity(Schema schema) { Schema = schema ?? throw new ArgumentNullException(nameof(schema)); }

        public Schema Schema { get; }
        public bool IsValid() => Schema != null;

        public T Get<T>(string fieldName) => Get<T>(FieldOf(fieldName));
        /// <summary>
        /// This stub reads a double field without a unit; Revit requires double fields to carry a
        /// unit spec set on the field builder, and a unit when reading or writing their values.
        /// </summary>
        public T Get<T>(Field field)
        {
            Check<T>(field);
            object v;
            if (!mValues.TryGetValue(field.FieldName, out v)) v = Default(field);
            else if (field.IsArray) v = Activator.CreateInstance(v.GetType(), v);   // a copy of the stored list
            return (T)v;
        }

        public void Set<T>(string fieldName, T value) => Set(FieldOf(fieldName), value);
        public void Set<T>(Field field, T value)
        {
            Check<T>(field);
            if (value == null) throw new ArgumentNullException(nameof(value));
            mValues[field.FieldName] = field.IsArray ? ToList(field.ValueType, (IEnumerable)value) : value;
        }

        internal Entity Copy()
        {
            Entity e = new Entity(Schema);
            foreach (var kv in mValues) e.mValues[kv.Key] = kv.Value;   // stored lists are never changed in place
            return e;
        }

        internal static object ToList(Type itemType, IEnumerable items)
        {
            IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
            foreach (object o in items) list.Add(o);
            return list;
        }

        Field FieldOf(string name)
        {
            if (!IsValid()) throw new Exceptions.InvalidOperationException("L'entité n'est pas valide.");
            return Schema.GetField(name) ?? throw new Exceptions.ArgumentException("Le schéma " + Schema.SchemaName + " n'a pas de champ " + name + ".");
        }

        void Check<T>(Field field)
        {
            if (!IsValid()) throw new Exceptions.InvalidOperationException("L'entité n'est pas valide.");
            if (field == null || field.Schema != Schema) throw new Exceptions.ArgumentException("Ce champ n'appartient pas au schéma de l'entité.");
            if (typeof(T) != field.ApiType) throw new Exceptions.ArgumentException("Le champ " + field.FieldName + " n'est pas de type " + typeof(T).Name + ".");
        }

        static object Default(Field f)
        {
            if (f.IsArray) return ToList(f.ValueType, new object[0]);
            if (f.ValueType == typeof(string)) return "";
            if (f.ValueType == typeof(ElementId)) return ElementId.InvalidElementId;
            return Activator.CreateInstance(f.ValueType);
        }
    }
}
