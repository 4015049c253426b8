/*
 * Reads and writes the plugin's data through Revit extensible storage. The document schema, stored
 * on ProjectInformation, holds the building name, its options, the room configuration types and
 * the serialized room initializers; the wall schema holds one boolean per wall. Schemas are looked
 * up by name among those loaded; the writers create one with a fixed GUID when it is missing. Load
 * copies stored values into a SoldaRixDocument, InitialiseDocument writes them back, and
 * SetWallAffected and IsWallAffected handle the wall flag; the loader and writers swallow
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.IO;

namespace SoldaRix.Datas
{
    public class SoldaRixExtendedStorage
    {
        /// <summary>
        /// Linear search over the schemas Revit currently has loaded; returns the first with that
        /// name, or null.
        /// </summary>
        public static Schema FindSchema(String schemaName)
        {
            foreach (Schema s in Schema.ListSchemas())
            {
                if (s.SchemaName == schemaName)
                {
                    return s;
                }
            }
            return null;
        }

        /// <summary>
        /// A document counts as a SoldaRix one only when its stored building name contains more than
        /// whitespace.
        /// </summary>
        static public bool IsSoldaRixDocument(Document doc)
        {
            // False when the project has no ProjectInformation, the schema is not loaded, or no
            // entity is stored; for a stored building of "   " the whitespace check also gives
            // false.
            if (doc.ProjectInformation != null)
            {
                foreach (Schema s in Schema.ListSchemas())
                {
                    if (s.SchemaName == "SoldaRix_DocumentDataSchema")
                    {
                        // An element without data yields an entity for which IsValid is false.
                        Entity ent = doc.ProjectInformation.GetEntity(s);
                        if (ent.IsValid())
                        {
                            string building = ent.Get<string>(s.GetField("SoldaRix_DocumentBuilding"));
                            if (!string.IsNullOrWhiteSpace(building))
                                return true;
                            return false;
                        }
                    }
                }
            }
            return false;
        }

        //! Load schema information and store inside SoldaRixDocument
        static public void Load(SoldaRixDocument doc)
        {
            // Any exception is swallowed; fields assigned before it keep their new values, so a
            // failure after the initializers leaves the building, options and room types
            // unchanged.
            try
            {
                foreach (Schema s in Schema.ListSchemas())
                {
                    if (s.SchemaName == "SoldaRix_DocumentDataSchema")
                    {
                        Entity ent = doc.RevitDocument.ProjectInformation.GetEntity(s);
                        if (ent.IsValid())
                        {
                            using (TextReader tr = new StringReader(ent.Get<string>(s.GetField("SoldaRix_DocumentInitializers"))))
                            {
                                // Initializers are read first, so a broken initializer string
                                // throws and leaves the building, options and room types unread. A
                                // document stored without initializers has an empty string: no rules.
                                doc.Initializers = tr.Peek() == -1 ? new SoldaRixRoomInitializers() : SoldaRixRoomInitializers.Deserialize(tr);
                            }
                            string building = ent.Get<string>(s.GetField("SoldaRix_DocumentBuilding"));
                            // The stored IList values are copied into arrays and then into new
                            // lists on the document.
                            string[] options = ent.Get<IList<string>>(s.GetField("SoldaRix_DocumentOptions")).ToArray();
                            string[] configurationRoomTypes = ent.Get<IList<string>>(s.GetField("SoldaRix_DocumentConfigurationRoomTypes")).ToArray();
                            doc.ConfigurationRoomTypes = configurationRoomTypes.ToList<string>();
                            doc.CurrentDocumentBuilding = building;
                            doc.CurrentDocumentOptions = options.ToList<string>();
                            // Stops at the first schema with the matching name.
                            return;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        //! Initialize SoldaRixDocument values at current document
        static public void InitialiseDocument(SoldaRixDocument doc)
        {
            try
            {
                // An already registered schema is reused; otherwise it is built with the fixed
                // GUID, so the same schema is found again when the document is reopened.
                Schema schema = FindSchema("SoldaRix_DocumentDataSchema");
                if (schema == null)
                {
                    SchemaBuilder schemaBuilder = new SchemaBuilder(new Guid("91FB375D-CCB5-4C47-B752-947A3A1D7F93"));
                    // set read access
                    schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                    // set write access
                    schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
                    // set schema name
                    schemaBuilder.SetSchemaName("SoldaRix_DocumentDataSchema");
                    schemaBuilder.AddSimpleField("SoldaRix_DocumentBuilding", typeof(String))
                        .SetDocumentation("The Building model used by the Document");
                    schemaBuilder.AddArrayField("SoldaRix_DocumentOptions", typeof(String))
                        .SetDocumentation("The Building options associated to the building model of the Document");
                    schemaBuilder.AddArrayField("SoldaRix_DocumentConfigurationRoomTypes", typeof(String))
                        .SetDocumentation("The Building room configuration types");
                    // Initializers
                    schemaBuilder.AddSimpleField("SoldaRix_DocumentInitializers", typeof(String))
                        .SetDocumentation("List of patterns used to initialize rooms");
                    // register the Schema object
                    schema = schemaBuilder.Finish();
                }
                // Stops without writing when no schema was obtained.
                if (schema == null)
                {
                    return;
                }
                // Create an entity (object) for this schema (class)
                Entity entity = new Entity(schema);
                // If CurrentDocumentOptions or ConfigurationRoomTypes is null, ToArray throws and
                // the catch returns without storing anything.
                entity.Set<String>("SoldaRix_DocumentBuilding", doc.CurrentDocumentBuilding);
                entity.Set<IList<String>>("SoldaRix_DocumentOptions", doc.CurrentDocumentOptions.ToArray());
                entity.Set<IList<String>>("SoldaRix_DocumentConfigurationRoomTypes", doc.ConfigurationRoomTypes.ToArray());
                // With no initializers the field keeps its empty default, which Load reads as no
                // rules.
                if (doc.Initializers != null)
                {
                    // The initializers are serialized to a string, because the field holds a
                    // single String.
                    StringBuilder sb = new StringBuilder();
                    using (TextWriter writer = new StringWriter(sb))
                    {
                        doc.Initializers.Serialize(writer);
                        entity.Set<String>("SoldaRix_DocumentInitializers", sb.ToString());
                    }
                }
                // Set the entity on the element
                doc.RevitDocument.ProjectInformation.SetEntity(entity);
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Stores the flag as an entity on the wall, creating the wall schema on first use;
        /// failures are swallowed and leave the wall as it was.
        /// </summary>
        static public void SetWallAffected(Wall w, bool value)
        {
            try
            {
                Schema schema = FindSchema("SoldaRix_WallAffectationSchema");
                if (schema == null)
                {
                    SchemaBuilder schemaBuilder = new SchemaBuilder(new Guid("1CFD8370-0A9C-4674-BA47-E1BBF719E47C"));
                    // set read access
                    schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                    // set write access
                    schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
                    // set schema name
                    schemaBuilder.SetSchemaName("SoldaRix_WallAffectationSchema");
                    schemaBuilder.AddSimpleField("SoldaRix_AffectedWall", typeof(Boolean))
                        .SetDocumentation("The flag indicates that wall is affected or not");
                    // register the Schema object
                    schema = schemaBuilder.Finish();
                }
                if (schema == null)
                {
                    return;
                }
                // Create an entity (object) for this schema (class)
                Entity entity = new Entity(schema);

                entity.Set<Boolean>("SoldaRix_AffectedWall", value);
                // Replaces any earlier flag entity on this wall.
                w.SetEntity(entity);
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Reads the flag back; a wall is reported as not affected when the schema is not loaded or
        /// the wall carries no entity of it.
        /// </summary>
        static public bool IsWallAffected(Wall w)
        {
            foreach (Schema s in Schema.ListSchemas())
            {
                if (s.SchemaName == "SoldaRix_WallAffectationSchema")
                {
                    Entity ent = w.GetEntity(s);
                    if (ent.IsValid())
                    {
                        return ent.Get<bool>(s.GetField("SoldaRix_AffectedWall"));
                    }
                }
            }
            return false; // No storage default false
        }
    }
}
