/*
 * Reads and writes a "bimconfig" XML description of materials, wall types and wall affectations,
 * and applies those affectations to the walls of a Revit document. Initialise runs first: it
 * classifies each saved affectation by comparing the layer widths of its wall types with the walls
 * it lists. It also groups each remaining analysed wall in state OK into new affectations, keyed
 * by the pair of room kinds on its two sides. Apply then runs ApplyAffectation for each
 * affectation marked Compute, which creates missing materials, builds or reuses a wall type named
 * after the chosen type and its materials, sets its layers and parameters and assigns it to the
 * walls. A temporary shared parameter file replaces the application's own between
 * OpenDefinitionFile and CloseDefinitionFile.
 */
using SoldaRix.Dialogs;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

using Autodesk.Revit.DB;

namespace SoldaRix.Datas
{
    /// <summary>
    /// The root element is "bimconfig"; each array below maps to repeated child elements directly
    /// under it, with no wrapping element.
    /// </summary>
    [XmlRoot("bimconfig")]
    public class SoldaRixWallAffectationsDatasV2
    {
        /// <summary>
        /// XmlSerializer builds instances through this parameterless constructor, so the
        /// created-materials list is ready after Deserialize as well as after new.
        /// </summary>
        public SoldaRixWallAffectationsDatasV2()
        {
            mMaterialsCreated = new List<MaterialData>();
        }

        /// <summary>
        /// Material definitions looked up by Id through FindMaterialData; wall type layers refer to
        /// them by those ids.
        /// </summary>
        [XmlElement("material")]
        public MaterialData[] MaterialDatas { get; set; }

        /// <summary>
        /// Wall type definitions looked up by Id through FindWallTypeData, from the comma-separated
        /// ids in each affectation's WallTypes.
        /// </summary>
        [XmlElement("wallType")]
        public WallTypeData[] WallTypeDatas { get; set; }

        /// <summary>
        /// Saved affectations; Initialise appends new ones for walls not listed in any of them, and
        /// Apply walks all of them.
        /// </summary>
        [XmlElement("wallAffectation")]
        public WallAffectationData[] WallAffectationDatas { get; set; }

        [XmlElement("warning")]
        public string[] Warnings { get; set; }

        [XmlElement("error")]
        public ErrorData[] Errors { get; set; }

        /// <summary>
        /// Writes this object as XML to the given writer; the result is always true, and a
        /// serializer failure surfaces as an exception rather than as false.
        /// </summary>
        public bool Serialize(StreamWriter inWriter)
        {
            // Write datas
            XmlSerializer serializer = new XmlSerializer(typeof(SoldaRixWallAffectationsDatasV2));
            serializer.Serialize(inWriter, this);
            return true;
        }

        /// <summary>
        /// Reads a whole document from the reader; the cast gives null only if the serializer
        /// returns something other than this type.
        /// </summary>
        public static SoldaRixWallAffectationsDatasV2 Deserialize(StreamReader inReader)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(SoldaRixWallAffectationsDatasV2));
            return serializer.Deserialize(inReader) as SoldaRixWallAffectationsDatasV2;
        }

        /// <summary>
        /// Same as the reader overload, for XML already held in a string.
        /// </summary>
        public static SoldaRixWallAffectationsDatasV2 Deserialize(string inXmlString)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(SoldaRixWallAffectationsDatasV2));
            TextReader reader = new StringReader(inXmlString);
            return serializer.Deserialize(reader) as SoldaRixWallAffectationsDatasV2;
        }

        /// <summary>
        /// Linear search for the first wall type whose Id matches exactly; null when none does.
        /// </summary>
        public WallTypeData FindWallTypeData(string inId)
        {
            foreach (WallTypeData data in WallTypeDatas)
            {
                if (data.Id == inId)
                    return data;
            }

            return null;
        }

        /// <summary>
        /// Linear search for the first material whose Id matches exactly; null for an unknown id,
        /// which ApplyAffectation and ApplyWallType treat as a layer with no material.
        /// </summary>
        public MaterialData FindMaterialData(string inId)
        {
            foreach(MaterialData data in MaterialDatas)
            {
                if (data.Id == inId)
                    return data;
            }

            return null;
        }

        /// <summary>
        /// Type, RoomAKind and RoomBKind are not saved in the XML, so they are recomputed here from
        /// the current walls, and new affectations are appended for concerned walls that no saved
        /// affectation covers.
        /// </summary>
        public void Initialise(SoldaRixDocument doc, List<WallInfo> allConcernedWalls)
        {
            // With no saved affectation, the concerned walls still make the new groups below.
            if (WallAffectationDatas == null)
                WallAffectationDatas = new WallAffectationData[0];

            // Collects every wall already claimed by a saved affectation, so the second loop does
            // not put it in a new group.
            List<WallInfo> wallsdone = new List<WallInfo>();
            foreach (WallAffectationData data in WallAffectationDatas)
            {
                List<WallInfo> wallInfos = data.GetWallInfos(doc.BatimentAnalyser);
                List<WallTypeData> wallTypes = data.GetWallTypes(this);

                // An affectation whose wall ids no longer match any analysed wall keeps its
                // previous Type and room kinds, and none of its walls are added to wallsdone.
                if (wallInfos.Count == 0)
                {
                    continue;
                }

                // Only the first wall is used: its width, converted from Revit's internal feet to
                // millimetres, and its type name stand for the whole group.
                double currentWidth = UnitUtils.ConvertFromInternalUnits(wallInfos[0].mWall.Width, UnitTypeId.Millimeters);
                string typeName = wallInfos[0].mWall.WallType.Name;

                // The affectation is affectable when at least one of its wall types has a layer;
                // with no wall types at all it stays false.
                bool isAffectable = false;
                foreach (WallTypeData def in wallTypes)
                {
                    isAffectable = isAffectable || def.WallTypeLayerDatas.Length > 0;
                }
                if (!isAffectable)
                {
                    data.Type = WallAffectationData.EAffectationType.kNoAffectations;
                }
                else if (wallTypes.Count == 1)
                {
                    double width = 0;
                    foreach (WallTypeData.WallTypeLayerData layer in wallTypes[0].WallTypeLayerDatas)
                    {
                        // The width is the sum of the layer thicknesses in millimetres, such as 13
                        // + 100 + 13 = 126, written with a '.', and it is compared with the current
                        // width in millimetres within the rounding of the conversion from feet.
                        width += double.Parse(layer.Thickness, CultureInfo.InvariantCulture);
                    }
                    // Width is kept on the shared WallTypeData, so every affectation offering the
                    // same type sees the same value.
                    wallTypes[0].Width = width;

                    // kSingleAffected when the walls already carry a type with the same name;
                    // otherwise the width decides between kSingleNoWidthChange and
                    // kMultipleOrWidthChange.
                    if (wallTypes[0].Name == typeName)
                    {
                        data.Type = WallAffectationData.EAffectationType.kSingleAffected;
                    }
                    else if (Math.Abs(currentWidth - width) < 0.01)
                    {
                        data.Type = WallAffectationData.EAffectationType.kSingleNoWidthChange;
                    }
                    else
                    {
                        data.Type = WallAffectationData.EAffectationType.kMultipleOrWidthChange;
                    }
                }
                else
                {
                    // With two or more wall types the choice is kMultipleOrWidthChange; widths are
                    // still stored on each type for display.
                    data.Type = WallAffectationData.EAffectationType.kMultipleOrWidthChange;

                    foreach (WallTypeData def in wallTypes)
                    {
                        double width = 0;
                        foreach (WallTypeData.WallTypeLayerData layer in def.WallTypeLayerDatas)
                        {
                            width += double.Parse(layer.Thickness, CultureInfo.InvariantCulture);
                        }
                        def.Width = width;
                    }
                }

                // Always true here, since groups with no walls were skipped above.
                if (wallInfos.Count > 0)
                {
                    foreach (WallInfo wallinfo in wallInfos)
                    {
                        wallsdone.Add(wallinfo);
                    }

                    // Only the first room on each side of the first wall gives the room kind; with
                    // no room on a side, that side is "Extérieur".
                    if (wallInfos[0].mExteriorRooms.Count > 0)
                    {
                        data.RoomAKind = wallInfos[0].mExteriorRooms[0].mRoomKind;
                    }
                    else
                    {
                        // The same spelling as the new groups below.
                        data.RoomAKind = "Extérieur";
                    }

                    if (wallInfos[0].mInteriorRooms.Count > 0)
                    {
                        data.RoomBKind = wallInfos[0].mInteriorRooms[0].mRoomKind;
                    }
                    else
                    {
                        data.RoomBKind = "Extérieur";
                    }
                }
            }

            // Groups the new affectations by the pair (exterior kind, interior kind); a pair is
            // looked up in both orders, so a wall between kinds A and B and one between B and A
            // join the same group.
            Dictionary<KeyValuePair<string, string>, WallAffectationData> datas = new Dictionary<KeyValuePair<string, string>, WallAffectationData>();
            foreach (WallInfo wallinfo in allConcernedWalls)
            {
                // Skips walls already in a saved affectation, compared by element id.
                if (wallsdone.Find(x => x.mWall.Id == wallinfo.mWall.Id) != null)
                    continue;

                // Only walls whose state is KStateOK get a new group.
                if (wallinfo.mState != WallInfo.EParoiState.KStateOK)
                    continue;

                string roomAName = "Extérieur";
                if (wallinfo.mExteriorRooms.Count > 0)
                {
                    roomAName = wallinfo.mExteriorRooms[0].mRoomKind;
                }

                string roomBName = "Extérieur";
                if (wallinfo.mInteriorRooms.Count > 0)
                {
                    roomBName = wallinfo.mInteriorRooms[0].mRoomKind;
                }

                KeyValuePair<string, string> key = new KeyValuePair<string, string>(roomAName, roomBName);
                KeyValuePair<string, string> key2 = new KeyValuePair<string, string>(roomBName, roomAName);

                if ((!datas.ContainsKey(key)) && (!datas.ContainsKey(key2)))
                {
                    // The array is rebuilt with one new empty affectation at its end, and the
                    // dictionary keeps a reference to that same object, so later changes made
                    // through the dictionary show in WallAffectationDatas.
                    List<WallAffectationData> newDatas = WallAffectationDatas.ToList<WallAffectationData>();
                    newDatas.Add(new WallAffectationData() { WallTypes = "", Walls = "" });
                    datas.Add(key, newDatas[newDatas.Count - 1]);
                    WallAffectationDatas = newDatas.ToArray();
                }

                if (datas.ContainsKey(key))
                {
                    if (datas[key].Walls == null)
                    {
                        datas[key].Walls = "";
                    }

                    // Ids are appended with a leading comma, so walls 101 and 205 give ",101,205";
                    // GetWallInfos drops the empty first entry when it splits.
                    datas[key].Walls = string.Format("{0},{1}", datas[key].Walls, wallinfo.mWall.Id.IntegerValue.ToString());
                    // The room kinds are overwritten by each wall added, so the group shows the
                    // side order of its last wall.
                    datas[key].RoomAKind = roomAName;
                    datas[key].RoomBKind = roomBName;
                    // Every wall reaching this point has state KStateOK, so this gives
                    // kNoAffectations.
                    datas[key].Type = (wallinfo.mState == WallInfo.EParoiState.KStateOK) ?
                        WallAffectationData.EAffectationType.kNoAffectations :
                        WallAffectationData.EAffectationType.kSingleAffected;
                }
                else if (datas.ContainsKey(key2))
                {
                    if (datas[key2].Walls == null)
                    {
                        datas[key2].Walls = "";
                    }

                    datas[key2].Walls = string.Format("{0},{1}", datas[key2].Walls, wallinfo.mWall.Id.IntegerValue.ToString());
                    // The matching group was stored under the reversed pair; the room kinds still
                    // take this wall's own order.
                    datas[key2].RoomAKind = roomAName;
                    datas[key2].RoomBKind = roomBName;
                    datas[key2].Type = (wallinfo.mState == WallInfo.EParoiState.KStateOK) ?
                        WallAffectationData.EAffectationType.kNoAffectations :
                        WallAffectationData.EAffectationType.kSingleAffected;
                }
            }
        }

        /// <summary>
        /// Applies every affectation with Compute set, and moves the progress bar from
        /// currentPercentage towards 100 in equal steps, one per affectation.
        /// </summary>
        public void Apply(SoldaRixDocument doc, ProgressBarDialog progressBarDlg, int currentPercentage)
        {
            // Compute percentage
            double percentage = 100 - currentPercentage;
            // Each affectation's share of what remains; for example, starting at 40 with 3
            // affectations gives steps of 20, reaching 60, 80 and then 100.
            percentage = percentage / WallAffectationDatas.Length;
            double progressStatus = currentPercentage;

            // Set definition file for parameter
            OpenDefinitionFile(doc.RevitDocument.Application);

            // Apply modif to every wall
            foreach (WallAffectationData affect in WallAffectationDatas)
            {
                // A failing affectation is skipped, so the others are still applied and the
                // progress bar still advances; the user is told which one failed and why.
                try
                {
                    // An affectation with Compute cleared is skipped, but it still counts for the
                    // progress bar.
                    if (affect.Compute)
                    {
                        ApplyAffectation(doc, affect);
                    }
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show("L'affectation " + affect.RoomAKind + " / " + affect.RoomBKind + " n'a pas pu être appliquée :\n" + e.Message, "Configuration des parois");
                }

                progressStatus += percentage;
                // The total is truncated only when sent to the dialog, so the running double keeps
                // the fractions between steps.
                progressBarDlg.UpdateStatus("Apply datas to project", (int)progressStatus);
            }

            // Close definition file for parameter
            CloseDefinitionFile(doc.RevitDocument.Application);
        }

        /// <summary>
        /// LayerMaterialsIndex holds, for each layer of the chosen type in order, the index of the
        /// chosen material among that layer's MaterialIds. Both it and CurrentWallType must be set
        /// before this call, since CurrentWallType starts at -1.
        /// </summary>
        public void ApplyAffectation(SoldaRixDocument doc, WallAffectationData affect)
        {
            // Compute wall type name and create it if it does not exist
            WallTypeData wallType = affect.GetWallTypes(this)[affect.CurrentWallType];

            // Set definition file for parameters
            OpenDefinitionFile(doc.RevitDocument.Application);

            // The new type name is the wall type name followed by each distinct material name in
            // layer order; for example, type "T" with layer materials X, Y, X gives "T - X - Y".
            string newTypeName = wallType.Name;
            List<String> materialUsed = new List<string>();

            // The loop runs over LayerMaterialsIndex, so it must not hold more entries than the
            // wall type has layers.
            for (int i = 0; i < affect.LayerMaterialsIndex.Count; ++i)
            {
                int materialIndex = affect.LayerMaterialsIndex[i];

                WallTypeData.WallTypeLayerData layer = wallType.WallTypeLayerDatas[i];

                MaterialData material = FindMaterialData(layer.MaterialIds[materialIndex]);
                if (material != null)
                {
                    if (!materialUsed.Contains(material.Name))
                    {
                        newTypeName += " - " + material.Name;
                    }

                    // mMaterialsCreated holds MaterialData objects compared by reference, so each
                    // material is created or updated in Revit at most once per instance of this
                    // class, even across affectations.
                    if (!mMaterialsCreated.Contains(material))
                    {
                        CreateMaterial(doc, material);
                        mMaterialsCreated.Add(material);
                    }

                    // The name is recorded after the check, so only its first use adds it to the
                    // type name.
                    materialUsed.Add(material.Name);
                }
            }

            // Find all walls concerned by this affectation
            List<WallInfo> walls = affect.GetWallInfos(doc.BatimentAnalyser);

            // Create type
            ApplyWallType(doc, wallType, newTypeName, walls, affect);

            // Compute parmaters of all analysed wall using this affectation
            foreach (WallInfo wallinfo in walls)
            {
                // Marks the walls as affected before the analyser writes its wall state
                // parameters.
                wallinfo.IsAffected = true;
            }
            doc.BatimentAnalyser.ApplyWallStateParameters(true);

            // Close definition file for parameters
            CloseDefinitionFile(doc.RevitDocument.Application);

            // Reached only when nothing above threw, so a failed affectation keeps its previous
            // Type.
            affect.Type = WallAffectationData.EAffectationType.kSingleAffected;
        }

        /// <summary>
        /// For each wall this finds or creates the named wall type, rebuilds its layers, sets its
        /// parameters, assigns it to the wall and flips the wall when needed. The layer list
        /// depends only on inType and affect, so walls after the first find the type by name and
        /// get the same layers again.
        /// </summary>
        private void ApplyWallType(SoldaRixDocument doc, WallTypeData inType, string inNewTypeName, List<WallInfo> inWallInfos, WallAffectationData affect)
        {
            foreach (WallInfo wallInfo in inWallInfos)
            {
                // If type does not exist, redefine it
                WallType revitWallType = null;
                // Only the types valid for this wall are searched, by exact name.
                foreach (ElementId id in wallInfo.mWall.GetValidTypes())
                {
                    if (doc.RevitDocument.GetElement(id).Name == inNewTypeName)
                    {
                        revitWallType = doc.RevitDocument.GetElement(id) as WallType;
                        break;
                    }
                }
                if (revitWallType == null)
                {
                    // The new type copies the wall's current type and is then given its layers
                    // below.
                    revitWallType = wallInfo.mWall.WallType.Duplicate(inNewTypeName) as WallType;
                }

                // Create layers
                List<CompoundStructureLayer> layers = new List<CompoundStructureLayer>();
                // Stays -1 when no layer's material is structural; when several are, the last one
                // wins.
                int structureIndex = -1;
                int i = 0;
                foreach (WallTypeData.WallTypeLayerData layer in inType.WallTypeLayerDatas)
                {
                    // Layer thicknesses are stored in millimetres and converted to feet, Revit's
                    // internal length unit.
                    double thickness = UnitUtils.Convert(layer.GetThickness(), UnitTypeId.Millimeters, UnitTypeId.Feet);
                    if (thickness == 0)
                    {
                        thickness = UnitUtils.Convert(1, UnitTypeId.Millimeters, UnitTypeId.Feet); // Revit does not support 0mm; set to 1mm in that case
                    }

                    // The same index i runs over the layers here and over LayerMaterialsIndex, so
                    // both must follow the same order and the list must cover every layer.
                    string materialId = layer.MaterialIds[affect.LayerMaterialsIndex[i]];
                    MaterialData materialData = FindMaterialData(materialId);

                    // FindMaterialData returns null for an unknown id: the layer is then neither
                    // structural nor given a material. The material must also have gone through
                    // CreateMaterial first so that RevitMaterialId is set.
                    bool isStructure = materialData != null && materialData.GetStructure();
                    if (isStructure)
                    {
                        structureIndex = i;
                    }
                    CompoundStructureLayer newLayer = new CompoundStructureLayer(
                        thickness,
                        isStructure ? MaterialFunctionAssignment.Structure : MaterialFunctionAssignment.None,
                        materialData != null ? materialData.RevitMaterialId : ElementId.InvalidElementId);
                    layers.Add(newLayer);
                    ++i;
                }

                // Create parameters
                CompoundStructure structure = revitWallType.GetCompoundStructure();
                // GetCompoundStructure gives null for a type without layers; such a type is left
                // unchanged and is not assigned to the wall.
                if (structure != null)
                {
                    structure.SetLayers(layers);
                    if (structureIndex >= 0)
                    {
                        // The structural layer is set both as the structure's structural material
                        // and with the Structure function.
                        structure.StructuralMaterialIndex = structureIndex;
                        structure.SetLayerFunction(structureIndex, MaterialFunctionAssignment.Structure);
                    }

                    IDictionary<int, CompoundStructureError> errors = null;
                    IDictionary<int, int> twoLayerErrorsMap = null;
                    structure.IsValid(doc.RevitDocument, out errors, out twoLayerErrorsMap);

                    revitWallType.SetCompoundStructure(structure);

                    // Each parameter is looked up on the type by name; when missing, a shared
                    // parameter is created in the SoldaRix group of the temporary file, bound to
                    // the wall category as a type parameter, and then looked up again.
                    if (inType.WallTypeParameterDatas != null)
                    {
                        foreach (WallTypeData.WallTypeParameterData param in inType.WallTypeParameterDatas)
                        {
                            Parameter revitParam = null;
                            foreach (Parameter p in revitWallType.Parameters)
                            {
                                if (p.Definition.Name == param.Name)
                                {
                                    revitParam = p;
                                    break;
                                }
                            }
                            if (revitParam == null)
                            {
                                ExternalDefinition definitionInfo = CreateParameter(param);
                                CategorySet categories = doc.RevitDocument.Application.Create.NewCategorySet();
                                Category wallCategory = Category.GetCategory(doc.RevitDocument, BuiltInCategory.OST_Walls);
                                categories.Insert(wallCategory);
                                TypeBinding newBinding = doc.RevitDocument.Application.Create.NewTypeBinding(categories);
                                // Insert returns false when the binding is not added; the
                                // parameter then stays null and its value is not set.
                                if (doc.RevitDocument.ParameterBindings.Insert(definitionInfo, newBinding, BuiltInParameterGroup.PG_TEXT))
                                {
                                    foreach (Parameter p in revitWallType.Parameters)
                                    {
                                        if (p.Definition.Name == param.Name)
                                        {
                                            revitParam = p;
                                            break;
                                        }
                                    }
                                }
                            }

                            if (revitParam != null)
                            {
                                // How the value is written depends on the declared type; see
                                // WallTypeParameterData.SetValue.
                                param.SetValue(revitParam);
                            }
                        }
                    }

                    // The type is assigned only after its structure and parameters are set.
                    wallInfo.mWall.WallType = revitWallType;

                    // The wall is flipped when its exterior side has a room kind that comes later
                    // in ConfigurationRoomTypes than the interior side; a side without a room
                    // counts as -1. For example, kinds at positions 3 and 1 give a flip, and
                    // positions 1 and 3 leave the wall as it is.
                    int indexExt = SoldaRixServerConnection.GetRoomIndex(doc, wallInfo.mExteriorRooms);
                    int indexInt = SoldaRixServerConnection.GetRoomIndex(doc, wallInfo.mInteriorRooms);
                    if (indexExt > indexInt)
                    {
                        wallInfo.mWall.Flip();
                    }
                }
            }
        }

        // Manage definition file
        private string ManageDefinitionFile()
        {
            // Documents et paramétres, dossier de l'utilisateur.
            string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SoldaRix");
            // The folder is created on first use under the user's roaming application data.
            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }
            filePath = Path.Combine(filePath, "SoldaRixParameters.txt");
            // The file is deleted and recreated empty on every call, so each open of the
            // definition file starts with no groups or definitions.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            // The handle returned by File.Create is disposed at once so Revit can open the file.
            using (File.Create(filePath))
            {
                // Create the file.
            }

            return filePath;
        }

        /// <summary>
        /// Points the application at the temporary file and opens it;
        /// mSharedParameterDefinitionFile must be set this way before CreateParameter runs.
        /// </summary>
        private void OpenDefinitionFile(Autodesk.Revit.ApplicationServices.Application application)
        {
            // Create or retreive the default shared parameter definition file
            string filePath = ManageDefinitionFile();

            // Open it; the user's file is remembered only if it is not ours, so that an open
            // within an open (Apply, then ApplyAffectation) keeps it.
            if (application.SharedParametersFilename != filePath)
                mOldSharedParameterDefinitionFile = application.SharedParametersFilename;
            application.SharedParametersFilename = filePath;
            mSharedParameterDefinitionFile = application.OpenSharedParameterFile();

            // Create the special group
            DefinitionGroup group = mSharedParameterDefinitionFile.Groups.Where(x => x.Name == "SoldaRix").FirstOrDefault();
            // The file was just emptied, so the group is created here; CreateParameter relies on
            // it existing.
            if (group == null)
            {
                group = mSharedParameterDefinitionFile.Groups.Create("SoldaRix");
            }
        }

        /// <summary>
        /// Restores the file remembered by OpenDefinitionFile; the temporary file itself stays on
        /// disk.
        /// </summary>
        private void CloseDefinitionFile(Autodesk.Revit.ApplicationServices.Application application)
        {
            application.SharedParametersFilename = mOldSharedParameterDefinitionFile;
        }

        /// <summary>
        /// Returns an existing definition with the same name from the SoldaRix group, or creates a
        /// visible one whose type and user-modifiable flag come from the XML attributes.
        /// </summary>
        private ExternalDefinition CreateParameter(WallTypeData.WallTypeParameterData inParam)
        {
            // Find group
            DefinitionGroup group = mSharedParameterDefinitionFile.Groups["SoldaRix"];

            // Check if parameter is already defined
            IEnumerable<Definition> definitions = group.Definitions.Where(x => x.Name == inParam.Name);
            if (definitions != null && definitions.Count() > 0)
            {
                // Return it
                return definitions.ElementAt(0) as ExternalDefinition;
            }

            ExternalDefinitionCreationOptions option = new ExternalDefinitionCreationOptions(inParam.Name, inParam.GetParameterType());
            option.Visible = true;
            option.UserModifiable = inParam.GetUserModifiable();

            return group.Definitions.Create(option) as ExternalDefinition;
        }

        /// <summary>
        /// Finds a Revit material with the same name or creates one with a thermal asset copied
        /// from an existing property set. In both cases the colours and patterns are then set from
        /// the XML, and RevitMaterialId is recorded for ApplyWallType.
        /// </summary>
        private void CreateMaterial(SoldaRixDocument doc, MaterialData inMaterial)
        {
            IEnumerable<Material> materialCollector = new FilteredElementCollector(doc.RevitDocument)
                .WherePasses(new ElementClassFilter(typeof(Material))).Cast<Material>();

            Material material = null;
            PropertySetElement thermalProps = null;
            // There is no break, so when several materials share the name the last one found is
            // used.
            foreach (Material mat in materialCollector)
            {
                if (mat.Name == inMaterial.Name)
                {
                    material = mat;
                }
            }
            // An existing material keeps its thermal asset; only new ones get one built from the
            // XML values.
            if (material == null)
            {
                ElementId newId = Material.Create(doc.RevitDocument, inMaterial.Name);

                material = doc.RevitDocument.GetElement(newId) as Material;

                IEnumerable<PropertySetElement> thermalPropsCollector = new FilteredElementCollector(doc.RevitDocument)
                .WherePasses(new ElementClassFilter(typeof(PropertySetElement))).Cast<PropertySetElement>();

                // Only the first property set with a thermal asset that duplicates without an
                // exception is used as a template; a failure on one property set simply moves on
                // to the next.
                foreach (PropertySetElement pSetElmt in thermalPropsCollector)
                {
                    try
                    {
                        thermalProps = pSetElmt;
                        if (thermalProps != null && thermalProps.GetThermalAsset() != null)
                        {
                            PropertySetElement newTProps = thermalProps.Duplicate(doc.RevitDocument, inMaterial.Name);
                            ThermalAsset asset = newTProps.GetThermalAsset();

                            // The XML values are in kg/m³, J/(kg·°C) and W/(m·K) and are converted
                            // to Revit's internal units.
                            asset.Density = UnitUtils.ConvertToInternalUnits(inMaterial.GetDensity(), UnitTypeId.KilogramsPerCubicMeter);
                            asset.SpecificHeat = UnitUtils.ConvertToInternalUnits(inMaterial.GetSpecificHeat(), UnitTypeId.JoulesPerKilogramDegreeCelsius);
                            asset.ThermalConductivity = UnitUtils.ConvertToInternalUnits(inMaterial.GetThermalConductivity(), UnitTypeId.WattsPerMeterKelvin);
                            asset.Name = inMaterial.Name + "_thermal asset";
                            newTProps.SetThermalAsset(asset);
                            material.ThermalAssetId = newTProps.Id;
                            break;
                        }
                    }
                    catch
                    { }
                }
            }

            if (material != null)
            {
                List<Element> fillPatterns = new FilteredElementCollector(doc.RevitDocument).OfClass(typeof(FillPatternElement)).ToList();

                material.Color = inMaterial.GetColor();
                // Patterns are chosen by position among the document's fill pattern elements, in
                // collector order; an index at or past the count leaves the current pattern.
                if (inMaterial.GetCutPattern() < fillPatterns.Count)
                {
                    material.CutBackgroundPatternId = fillPatterns[inMaterial.GetCutPattern()].Id;
                }

                material.CutBackgroundPatternColor = inMaterial.GetCutColor();

                if (inMaterial.GetSurfacePattern() < fillPatterns.Count)
                {
                    material.SurfaceBackgroundPatternId = fillPatterns[inMaterial.GetSurfacePattern()].Id;
                }

                material.SurfaceBackgroundPatternColor = inMaterial.GetSurfaceColor();

                // ApplyWallType reads this id when building layers.
                inMaterial.RevitMaterialId = material.Id;
            }
        }

        /// <summary>
        /// One material as read from the XML; most values are kept as strings and parsed by the
        /// getters below when applied.
        /// </summary>
        public class MaterialData
        {
            public MaterialData()
            { }

            [XmlAttribute("id")]
            public string Id { get; set; }
            [XmlElement("name")]
            public string Name { get; set; }
            [XmlElement("description")]
            public string Description { get; set; }
            [XmlElement("supplier")]
            public string Supplier { get; set; }
            [XmlElement("supplierUrl")]
            public string SupplierUrl { get; set; }
            [XmlElement("color")]
            public string Color { get; set; }
            [XmlElement("surfaceColor")]
            public string SurfaceColor { get; set; }
            [XmlElement("surfacePattern")]
            public string SurfacePattern { get; set; }
            [XmlElement("cutColor")]
            public string CutColor { get; set; }
            [XmlElement("cutPattern")]
            public string CutPattern { get; set; }
            [XmlElement("thermalConductivity")]
            public string ThermalConductivity { get; set; }
            [XmlElement("density")]
            public string Density { get; set; }
            [XmlElement("specificHeat")]
            public string SpecificHeat { get; set; }
            [XmlElement("structure")]
            public string Structure { get; set; }
            [XmlElement("variantName")]
            public string VariantName { get; set; }
            [XmlElement("variantDescription")]
            public string VariantDescription { get; set; }

            [XmlIgnore]
            public ElementId RevitMaterialId { get; set; }

            /// <summary>
            /// bool.Parse accepts "true" or "false" in any letter case and throws on anything else.
            /// </summary>
            public bool GetStructure()
            {
                return bool.Parse(Structure);
            }

            /// <summary>
            /// Colours are stored as "r,g,b" with each component from 0 to 255, for example
            /// "200,180,150"; only the first three parts are read.
            /// </summary>
            public Autodesk.Revit.DB.Color GetColor()
            {
                string[] components = Color.Split(',');
                return new Autodesk.Revit.DB.Color(byte.Parse(components[0]), byte.Parse(components[1]), byte.Parse(components[2]));
            }

            public Autodesk.Revit.DB.Color GetSurfaceColor()
            {
                string[] components = SurfaceColor.Split(',');
                return new Autodesk.Revit.DB.Color(byte.Parse(components[0]), byte.Parse(components[1]), byte.Parse(components[2]));
            }

            /// <summary>
            /// Index into the document's fill pattern elements; see CreateMaterial.
            /// </summary>
            public int GetSurfacePattern()
            {
                return int.Parse(SurfacePattern);
            }

            public int GetCutPattern()
            {
                return int.Parse(CutPattern);
            }

            /// <summary>
            /// Parsed with the invariant culture, so the XML uses '.' as decimal separator.
            /// </summary>
            public double GetThermalConductivity()
            {
                return double.Parse(ThermalConductivity, CultureInfo.InvariantCulture);
            }

            public double GetDensity()
            {
                return double.Parse(Density, CultureInfo.InvariantCulture);
            }

            public double GetSpecificHeat()
            {
                return double.Parse(SpecificHeat, CultureInfo.InvariantCulture);
            }

            public Autodesk.Revit.DB.Color GetCutColor()
            {
                string[] components = CutColor.Split(',');
                return new Autodesk.Revit.DB.Color(byte.Parse(components[0]), byte.Parse(components[1]), byte.Parse(components[2]));
            }
        }

        /// <summary>
        /// One wall type definition: its layers in order and the parameters to set on the Revit
        /// type.
        /// </summary>
        public class WallTypeData
        {
            public WallTypeData()
            { }

            [XmlAttribute("id")]
            public string Id { get; set; }
            [XmlElement("name")]
            public string Name { get; set; }
            [XmlElement("description")]
            public string Description { get; set; }

            [XmlArray("layers")]
            [XmlArrayItem(ElementName = "layer", Type = typeof(WallTypeLayerData))]
            public WallTypeLayerData[] WallTypeLayerDatas { get; set; }

            [XmlElement("parameter")]
            public WallTypeParameterData[] WallTypeParameterDatas { get; set; }

            // Info
            [XmlIgnore]
            public double Width { get; set; }

            /// <summary>
            /// One layer: its thickness and the material ids the user can choose from for it.
            /// </summary>
            public class WallTypeLayerData
            {
                public WallTypeLayerData()
                {
                }

                [XmlAttribute("id")]
                public string MaterialId { get; set; }
                /// <summary>
                /// Candidate materials for this layer; ApplyAffectation and ApplyWallType pick one
                /// by the index stored in LayerMaterialsIndex.
                /// </summary>
                [XmlElement("material")]
                public string[] MaterialIds;
                [XmlAttribute("thickness")]
                public string Thickness { get; set; }
                /// <summary>
                /// Thickness in millimetres with '.' as decimal separator; ApplyWallType converts
                /// it to feet.
                /// </summary>
                public double GetThickness()
                {
                    return double.Parse(Thickness, CultureInfo.InvariantCulture);
                }
                [XmlAttribute("structure")]
                public string Structure { get; set; }
                /// <summary>
                /// Only the exact lower-case string "true" counts; null or any other value gives
                /// false.
                /// </summary>
                public bool IsStructure()
                {
                    return Structure != null && Structure == "true";
                }
                [XmlAttribute("description")]
                public string Description { get; set; }
            }

            /// <summary>
            /// A parameter to set on the Revit wall type, created as a shared parameter when the
            /// type lacks it.
            /// </summary>
            public class WallTypeParameterData
            {
                public WallTypeParameterData()
                {
                }

                [XmlAttribute("name")]
                public string Name { get; set; }
                [XmlAttribute("type")]
                public string Type { get; set; }
                [XmlAttribute("min")]
                public string Min { get; set; }
                [XmlAttribute("max")]
                public string Max { get; set; }
                [XmlAttribute("userModifiable")]
                public string UserModifiable { get; set; }
                [XmlAttribute("values")]
                public string Values { get; set; }
                [XmlAttribute("value")]
                public string Value { get; set; }

                /// <summary>
                /// "float" gives a number and "int" an integer; "string", "enum" and any other type
                /// give text.
                /// </summary>
                public ParameterType GetParameterType()
                {
                    switch(Type)
                    {
                        case "float": return ParameterType.Number;
                        case "int": return ParameterType.Integer;
                        case "string": return ParameterType.Text;
                        default: return ParameterType.Text;
                    }
                }

                /// <summary>
                /// Only the exact string "yes" makes the parameter user-modifiable.
                /// </summary>
                public bool GetUserModifiable()
                {
                    if (UserModifiable == "yes")
                        return true;
                    return false;
                }

                /// <summary>
                /// The value is parsed according to Type; "enum" and unknown types set nothing.
                /// </summary>
                public void SetValue(Parameter inParam)
                {
                    switch (Type)
                    {
                        case "float": inParam.Set(double.Parse(Value, CultureInfo.InvariantCulture)); break;
                        case "int": inParam.Set(int.Parse(Value)); break;
                        case "enum": break;
                        case "string": inParam.Set(Value); break;
                    }
                }

                /// <summary>
                /// Builds a clamping formula from the name and bounds; for Name "h", Min "0" and
                /// Max "10" it gives IF (h&gt;10,10,IF (h&lt;0,0,h)), wrapped in double quotes.
                /// </summary>
                public string GenerateFormula()
                {
                    string result = "\"";
                    result += "IF (" + Name + ">" + Max + ",";
                    result += Max + ",";
                    result += "IF (" + Name + "<" + Min + ",";
                    result += Min + ",";
                    result += Name;
                    result += "))";
                    result += "\"";
                    return result;
                }
            }
        }

        /// <summary>
        /// One group of walls with the wall types offered for them; only Description, Walls and
        /// WallTypes are saved, while the other properties are set by Initialise or before
        /// ApplyAffectation.
        /// </summary>
        public class WallAffectationData
        {
            public WallAffectationData()
            {
                // New affectations are applied by default and have no chosen wall type yet.
                Compute = true;
                CurrentWallType = -1;
                LayerMaterialsIndex = new List<int>();
            }

            // Info panel
            [XmlIgnore]
            public EAffectationType Type { get; set; }
            [XmlIgnore]
            public string RoomAKind { get; set; }
            [XmlIgnore]
            public string RoomBKind { get; set; }

            // Saved affectation
            [XmlElement("description")]
            public string Description { get; set; }
            /// <summary>
            /// Comma-separated Revit element ids of the walls, as integers.
            /// </summary>
            [XmlElement("wall")]
            public string Walls { get; set; }
            /// <summary>
            /// Comma-separated ids of the WallTypeData entries offered for these walls.
            /// </summary>
            [XmlElement("wallType")]
            public string WallTypes { get; set; }

            // Current wall type
            [XmlIgnore]
            public int CurrentWallType { get; set; }
            [XmlIgnore]
            public List<int> LayerMaterialsIndex { get; set; }
            [XmlIgnore]
            public bool Compute { get; set; }

            /// <summary>
            /// Resolves WallTypes to definitions in the order of the ids; empty entries and unknown
            /// ids are skipped, so the list can be shorter than the ids, and CurrentWallType
            /// indexes this shortened list.
            /// </summary>
            public List<WallTypeData> GetWallTypes(SoldaRixWallAffectationsDatasV2 inStructure)
            {
                List<WallTypeData> wallTypes = new List<WallTypeData>();

                string[] typeIds = WallTypes.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach(string typeId in typeIds)
                {
                    WallTypeData wallTypeData = inStructure.FindWallTypeData(typeId);
                    if (wallTypeData != null)
                    {
                        wallTypes.Add(wallTypeData);
                    }
                }

                return wallTypes;
            }

            /// <summary>
            /// Resolves Walls to the analyser's walls by integer id; ids with no matching wall are
            /// dropped, so an empty list means none of the walls was found.
            /// </summary>
            public List<WallInfo> GetWallInfos(SoldaRixBatimentAnalyser inAnalyser)
            {
                List<WallInfo> wallInfos = new List<WallInfo>();

                string[] wallIds = Walls.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string wallId in wallIds)
                {
                    WallInfo wallInfo = inAnalyser.mWalls.Find(x => x.mWall.Id.IntegerValue.ToString() == wallId);
                    if (wallInfo != null)
                    {
                        wallInfos.Add(wallInfo);
                    }
                }

                return wallInfos;
            }

            /// <summary>
            /// Set by Initialise: kNoAffectations when no offered type has layers, kSingleAffected
            /// when the single type's name is already on the walls, kSingleNoWidthChange when its
            /// layers add up to the current width, otherwise kMultipleOrWidthChange;
            /// ApplyAffectation sets kSingleAffected after it succeeds.
            /// </summary>
            public enum EAffectationType
            {
                kSingleAffected,
                kSingleNoWidthChange,
                kMultipleOrWidthChange,
                kNoAffectations
            }
        }

        /// <summary>
        /// One error entry as read from the XML.
        /// </summary>
        public class ErrorData
        {
            [XmlElement("Id")]
            public string Id { get; set; }
            [XmlElement("errorCode")]
            public string ErrorCode { get; set; }
            [XmlElement("description")]
            public string Description { get; set; }
        }

        // Manage generation
        List<MaterialData> mMaterialsCreated;

        // Backup
        string mOldSharedParameterDefinitionFile;
        /// <summary>
        /// Opened by OpenDefinitionFile and read by CreateParameter; it refers to the temporary
        /// file, which is emptied on each open.
        /// </summary>
        DefinitionFile mSharedParameterDefinitionFile;
    }
}
