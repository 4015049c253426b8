// Stand-in for Revit's API (RevitAPI.dll): reads and writes the XML model file the stand-in uses in place of
// Revit's project files (Application.OpenDocumentFile, Document.SaveAs), written from the add-in's calls.
//
// The format: lengths in millimetres (feet inside), thermal values in
// W/(m.K), kg/m3 and J/(kg.K), numbers with '.', colours "r,g,b". Elements are written grouped by kind, each kind
// in file then creation order; deleted elements are not written. SaveAs adds what a reopened document needs to
// give back what was stored in it:
//   <schema guid name read write> <field name type array doc /> </schema>
//       an extensible storage schema used by an entity of the document; registered in the session on opening
//       when no schema of that GUID is there yet (type: System.String, System.Boolean, System.Int32,
//       System.Double or Autodesk.Revit.DB.ElementId).
//   <sharedParameter name guid type binding="instance|type" categories="-2000160,..." group />
//       a shared parameter bound to categories (type: a ParameterType name, group: a BuiltInParameterGroup name).
//   <param name value />                     (child of any element) value of a bound shared parameter
//   <entity schema="guid"> <field name>value</field> <field name><item>value</item>...</field> </entity>
//                                            (child of any element) an extensible storage entity
//   <projectInfo id name />                  project information; made with the next free id when absent
//   <override element lineColor />          (child of a view) graphic override of one element in that view
//   wallType: always written with its <layer>s (material only when set) and structuralIndex (the structural
//       layer; when absent, the first Structure layer);
//   wall: flipped="true"; room: height always;
//   material: cutPattern, cutColor, surfacePattern, surfaceColor (pattern ids are fill pattern ids), thermalAsset
//       (a property set id); propertySet: assetName, the thermal asset's name when it differs from the element's.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
    internal static class ModelFile
    {
        static readonly CultureInfo C = CultureInfo.InvariantCulture;
        static readonly Type[] sOrder = { typeof(Level), typeof(View), typeof(FillPatternElement), typeof(PropertySetElement),
            typeof(Material), typeof(WallType), typeof(Wall), typeof(Room), typeof(ProjectInfo) };
        static readonly string[] sTags = { "level", "view", "fillPattern", "propertySet", "material", "wallType", "wall", "room", "projectInfo" };

        internal static void Read(Document doc, string path)
        {
            XElement root = XDocument.Load(path, LoadOptions.PreserveWhitespace).Root;
            foreach (XElement x in root.Elements("schema"))
            {
                Guid guid = new Guid(S(x, "guid"));
                if (Schema.Lookup(guid) != null) continue;
                SchemaBuilder b = new SchemaBuilder(guid).SetSchemaName(S(x, "name"))
                    .SetReadAccessLevel(EnumOf<AccessLevel>(x, "read", AccessLevel.Public)).SetWriteAccessLevel(EnumOf<AccessLevel>(x, "write", AccessLevel.Public));
                foreach (XElement f in x.Elements("field"))
                {
                    Type t = Schema.sValueTypes.First(v => v.FullName == S(f, "type"));
                    (S(f, "array") == "true" ? b.AddArrayField(S(f, "name"), t) : b.AddSimpleField(S(f, "name"), t)).SetDocumentation(S(f, "doc"));
                }
                b.Finish();
            }
            foreach (XElement x in root.Elements("sharedParameter"))
                doc.mBindings.Add(new BoundParameter(new ExternalDefinition(S(x, "name"), new Guid(S(x, "guid")), EnumOf<ParameterType>(x, "type", ParameterType.Text)),
                    S(x, "binding") == "type", S(x, "categories").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(c => Category.Of((BuiltInCategory)int.Parse(c, C))),
                    EnumOf<BuiltInParameterGroup>(x, "group", BuiltInParameterGroup.PG_DATA)));

            foreach (XElement x in root.Elements())
            {
                int kind = Array.IndexOf(sTags, x.Name.LocalName);
                if (kind < 0) continue;
                Element e = (Element)Activator.CreateInstance(sOrder[kind], true);
                e.mDoc = doc;
                e.mId = new ElementId(int.Parse(S(x, "id"), C));
                e.mName = S(x, "name");
                e.mLevelId = Id(x, "level");
                ReadKind(e, x);
                foreach (XElement p in x.Elements("param"))
                {
                    BoundParameter bound = doc.mBindings.FirstOrDefault(b => b.Definition.Name == S(p, "name"));
                    if (bound != null) e.mValues[bound.Definition.Name] = Parse(S(p, "value"), bound.Definition.Storage);
                }
                foreach (XElement en in x.Elements("entity"))
                {
                    Schema schema = Schema.Lookup(new Guid(S(en, "schema")));
                    if (schema == null) continue;
                    Entity entity = new Entity(schema);
                    foreach (XElement fx in en.Elements("field"))
                    {
                        Field f = schema.GetField(S(fx, "name"));
                        if (f != null)
                            entity.mValues[f.FieldName] = f.IsArray ? Entity.ToList(f.ValueType, fx.Elements("item").Select(i => Parse(i.Value, f.ValueType))) : Parse(fx.Value, f.ValueType);
                    }
                    e.mEntities[schema.GUID] = entity;
                }
                doc.Insert(e);
            }
            doc.mNextId = doc.mById.Keys.DefaultIfEmpty(0).Max() + 1;
            doc.mProjectInfo = doc.mElements.OfType<ProjectInfo>().FirstOrDefault();
            if (doc.mProjectInfo == null)
                doc.Insert(doc.mProjectInfo = new ProjectInfo { mDoc = doc, mId = new ElementId(doc.mNextId++), mName = "Informations sur le projet" });
        }

        static void ReadKind(Element e, XElement x)
        {
            switch (e)
            {
                case Level l:
                    l.mElevation = Mm(x, "elevation", 0);
                    break;
                case View v:
                    foreach (XElement o in x.Elements("override"))
                        v.mOverrides[Id(o, "element")] = new OverrideGraphicSettings().SetProjectionLineColor(Color.Parse(S(o, "lineColor")));
                    break;
                case PropertySetElement p:
                    p.mAsset = new ThermalAsset
                    {
                        Name = S(x, "assetName") ?? p.mName,
                        ThermalConductivity = UnitUtils.ConvertToInternalUnits(D(x, "conductivity", 0), UnitTypeId.WattsPerMeterKelvin),
                        Density = UnitUtils.ConvertToInternalUnits(D(x, "density", 0), UnitTypeId.KilogramsPerCubicMeter),
                        SpecificHeat = UnitUtils.ConvertToInternalUnits(D(x, "specificHeat", 0), UnitTypeId.JoulesPerKilogramDegreeCelsius),
                    };
                    break;
                case Material m:
                    m.mColor = Color.Parse(S(x, "color")) ?? m.mColor;
                    m.mCutColor = Color.Parse(S(x, "cutColor")) ?? m.mCutColor;
                    m.mSurfaceColor = Color.Parse(S(x, "surfaceColor")) ?? m.mSurfaceColor;
                    m.mCutPattern = Id(x, "cutPattern");
                    m.mSurfacePattern = Id(x, "surfacePattern");
                    m.mThermalAsset = Id(x, "thermalAsset");
                    break;
                case WallType t:
                    List<CompoundStructureLayer> layers = x.Elements("layer").Select(l => new CompoundStructureLayer(Mm(l, "thickness", 0),
                        EnumOf<MaterialFunctionAssignment>(l, "function", MaterialFunctionAssignment.Structure), Id(l, "material"))).ToList();
                    if (layers.Count == 0) layers.Add(new CompoundStructureLayer(Mm(x, "width", 0), MaterialFunctionAssignment.Structure, null));
                    int index = S(x, "structuralIndex") != null ? int.Parse(S(x, "structuralIndex"), C) : layers.FindIndex(l => l.Function == MaterialFunctionAssignment.Structure);
                    t.mStructure = new CompoundStructure(layers, index);
                    break;
                case Wall w:
                    w.mTypeId = Id(x, "type");
                    w.mP1 = new XYZ(Mm(x, "x1", 0), Mm(x, "y1", 0), 0);
                    w.mP2 = new XYZ(Mm(x, "x2", 0), Mm(x, "y2", 0), 0);
                    w.mHeight = Mm(x, "height", 3000);
                    w.mUsage = S(x, "bearing") == "true" ? StructuralWallUsage.Bearing : StructuralWallUsage.NonBearing;
                    w.mFlipped = S(x, "flipped") == "true";
                    break;
                case Room r:
                    r.mHeight = Mm(x, "height", 2500);
                    r.mPoints = x.Elements("point").Select(p => new XYZ(Mm(p, "x", 0), Mm(p, "y", 0), 0)).ToList();
                    break;
            }
        }

        internal static void Write(Document doc, string path)
        {
            XElement root = new XElement("revitModel");
            foreach (Schema s in doc.mElements.SelectMany(e => e.mEntities.Values.Select(en => en.Schema)).Distinct())
                root.Add(new XElement("schema", A("guid", s.GUID), A("name", s.SchemaName), A("read", s.ReadAccessLevel), A("write", s.WriteAccessLevel),
                    s.mFields.Select(f => new XElement("field", A("name", f.FieldName), A("type", f.ValueType.FullName), A("array", f.IsArray ? "true" : "false"), A("doc", f.Documentation)))));
            foreach (BoundParameter b in doc.mBindings)
                root.Add(new XElement("sharedParameter", A("name", b.Definition.Name), A("guid", ((ExternalDefinition)b.Definition).GUID),
                    A("type", b.Definition.ParameterType), A("binding", b.Types ? "type" : "instance"),
                    A("categories", string.Join(",", b.Categories.Select(c => c.Id.IntegerValue))), A("group", b.Group)));
            foreach (Element e in doc.mElements.OrderBy(e => Array.IndexOf(sOrder, e.GetType())))
            {
                XElement x = new XElement(sTags[Array.IndexOf(sOrder, e.GetType())], A("id", e.mId), A("name", e.mName));
                if (e.mLevelId != ElementId.InvalidElementId) x.Add(A("level", e.mLevelId));
                WriteKind(e, x);
                foreach (var v in e.mValues.Where(v => v.Value != null))
                    x.Add(new XElement("param", A("name", v.Key), A("value", Text(v.Value))));
                foreach (Entity en in e.mEntities.Values)
                    x.Add(new XElement("entity", A("schema", en.Schema.GUID), en.mValues.Select(v => new XElement("field", A("name", v.Key),
                        en.Schema.GetField(v.Key).IsArray ? (object)((System.Collections.IEnumerable)v.Value).Cast<object>().Select(i => new XElement("item", Text(i))) : Text(v.Value)))));
                root.Add(x);
            }
            using (XmlWriter w = XmlWriter.Create(path, new XmlWriterSettings { Indent = true, NewLineHandling = NewLineHandling.Entitize }))
                root.Save(w);
        }

        static void WriteKind(Element e, XElement x)
        {
            switch (e)
            {
                case Level l:
                    x.Add(Mm("elevation", l.mElevation));
                    break;
                case View v:
                    x.Add(v.mOverrides.Select(o => new XElement("override", A("element", o.Key), A("lineColor", o.Value.ProjectionLineColor.Text))));
                    break;
                case PropertySetElement p:
                    if (p.mAsset == null) break;
                    if (p.mAsset.Name != p.mName) x.Add(A("assetName", p.mAsset.Name));
                    x.Add(Si("conductivity", p.mAsset.ThermalConductivity, UnitTypeId.WattsPerMeterKelvin),
                        Si("density", p.mAsset.Density, UnitTypeId.KilogramsPerCubicMeter), Si("specificHeat", p.mAsset.SpecificHeat, UnitTypeId.JoulesPerKilogramDegreeCelsius));
                    break;
                case Material m:
                    x.Add(A("color", m.mColor.Text), A("cutColor", m.mCutColor.Text), A("surfaceColor", m.mSurfaceColor.Text));
                    if (m.mCutPattern != ElementId.InvalidElementId) x.Add(A("cutPattern", m.mCutPattern));
                    if (m.mSurfacePattern != ElementId.InvalidElementId) x.Add(A("surfacePattern", m.mSurfacePattern));
                    if (m.mThermalAsset != ElementId.InvalidElementId) x.Add(A("thermalAsset", m.mThermalAsset));
                    break;
                case WallType t:
                    x.Add(A("structuralIndex", t.mStructure.StructuralMaterialIndex), t.mStructure.GetLayers().Select(l => new XElement("layer", Mm("thickness", l.Width),
                        A("function", l.Function), l.MaterialId != ElementId.InvalidElementId ? A("material", l.MaterialId) : null)));
                    break;
                case Wall w:
                    x.Add(A("type", w.mTypeId), Mm("x1", w.mP1.X), Mm("y1", w.mP1.Y), Mm("x2", w.mP2.X), Mm("y2", w.mP2.Y), Mm("height", w.mHeight),
                        A("bearing", w.mUsage == StructuralWallUsage.Bearing ? "true" : "false"), w.mFlipped ? A("flipped", "true") : null);
                    break;
                case Room r:
                    x.Add(Mm("height", r.mHeight), r.mPoints.Select(p => new XElement("point", Mm("x", p.X), Mm("y", p.Y))));
                    break;
            }
        }

        static string S(XElement x, string name) => (string)x.Attribute(name);
        static double D(XElement x, string name, double otherwise) => S(x, name) == null ? otherwise : double.Parse(S(x, name), C);
        static double Mm(XElement x, string name, double otherwise) => UnitUtils.ConvertToInternalUnits(D(x, name, otherwise), UnitTypeId.Millimeters);
        static ElementId Id(XElement x, string name) => S(x, name) == null ? ElementId.InvalidElementId : new ElementId(int.Parse(S(x, name), C));
        static T EnumOf<T>(XElement x, string name, T otherwise) where T : struct => S(x, name) == null ? otherwise : (T)System.Enum.Parse(typeof(T), S(x, name));

        static XAttribute A(string name, object value) => value == null ? null : new XAttribute(name, value is string s ? s : Text(value));
        static XAttribute Mm(string name, double feet) => Si(name, feet, UnitTypeId.Millimeters);
        static XAttribute Si(string name, double value, ForgeTypeId unit) => A(name, Math.Round(UnitUtils.ConvertFromInternalUnits(value, unit), 9));

        static string Text(object v)
        {
            if (v is ElementId id) return id.IntegerValue.ToString(C);
            if (v is double d) return d.ToString("R", C);
            if (v is bool b) return b ? "true" : "false";
            return Convert.ToString(v, C);
        }

        static object Parse(string text, Type type)
        {
            if (type == typeof(string)) return text;
            if (type == typeof(ElementId)) return new ElementId(int.Parse(text, C));
            return Convert.ChangeType(text, type, C);
        }
    }
}
