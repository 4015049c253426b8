/*
 * Holds a wall configuration read from and written to XML with a bimconfig root. It contains a
 * catalogue of materials, wall types built from material layers, and affectations that tie
 * comma-separated wall element ids to a list of candidate wall type ids. Initialise classifies
 * each saved affectation against the walls listed by the building analyser, fills the type widths,
 * and groups the leftover walls by their pair of room kinds into new affectations. Apply runs
 * ApplyAffectation on each affectation flagged Compute; that creates the Revit materials it needs,
 * finds or duplicates the chosen wall type, rebuilds its layers, fills its parameters and may flip
 * each wall. Shared parameters go through a temporary file in the user's application data folder,
 * which is swapped in as Revit's shared parameter file and swapped back afterwards.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using SoldaRix.Dialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace SoldaRix.Datas
{
    /// <summary>
    /// Root of the XML document. XmlSerializer fills its three arrays from repeated material,
    /// wallType and wallAffectation elements. The private fields hold state for one apply run and
    /// are not written out.
    /// </summary>
    [XmlRoot("bimconfig")]
    public class SoldaRixWallAffectationsDatas
    {
        /// <summary>
        /// One catalogue material, keyed by Id. Every value is kept as raw text and parsed on
        /// demand by the Get methods, so a malformed value only fails when its getter runs.
        /// </summary>
        public class MaterialData
        {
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

            /// <summary>
            /// bool.Parse accepts "true" or "false" in any case. Other text such as "yes" or "1"
            /// throws FormatException, and a missing element leaves null, which throws
            /// ArgumentNullException.
            /// </summary>
            public bool GetStructure()
            {
                return bool.Parse(this.Structure);
            }

            /// <summary>
            /// The text is split on commas into red, green and blue, so "255,128,0" gives
            /// Color(255,128,0). Parts past the third are ignored, fewer than three parts throw
            /// IndexOutOfRangeException, and any part outside 0 to 255 makes byte.Parse throw.
            /// </summary>
            public Color GetColor()
            {
                string[] separator = { "," };
                string[] strlist = this.Color.Split(separator, StringSplitOptions.None);
                return new Color(byte.Parse(strlist[0]), byte.Parse(strlist[1]), byte.Parse(strlist[2]));
            }

            /// <summary>
            /// Same three-part comma format as GetColor; CreateMaterial uses it as the surface
            /// background pattern colour.
            /// </summary>
            public Color GetSurfaceColor()
            {
                string[] separator = { "," };
                string[] strlist = this.SurfaceColor.Split(separator, StringSplitOptions.None);
                return new Color(byte.Parse(strlist[0]), byte.Parse(strlist[1]), byte.Parse(strlist[2]));
            }

            /// <summary>
            /// Parsed with the current culture. CreateMaterial uses the result as a position in the
            /// document's list of fill pattern elements.
            /// </summary>
            public int GetSurfacePattern()
            {
                return System.Int32.Parse(this.SurfacePattern);
            }

            /// <summary>
            /// Same rule as GetSurfacePattern, for the cut background pattern.
            /// </summary>
            public int GetCutPattern()
            {
                return System.Int32.Parse(this.CutPattern);
            }

            /// <summary>
            /// Uses the invariant culture, so "0.04" reads as 0.04 even where the user's culture
            /// writes decimals with a comma. CreateMaterial converts it from W/(m·K).
            /// </summary>
            public double GetThermalConductivity()
            {
                return System.Double.Parse(this.ThermalConductivity, System.Globalization.CultureInfo.InvariantCulture);
            }

            public double GetDensity()
            {
                // CreateMaterial converts this value from kg/m³.
                return System.Double.Parse(this.Density, System.Globalization.CultureInfo.InvariantCulture);
            }

            public double GetSpecificHeat()
            {
                // CreateMaterial converts this value from J/(kg·°C).
                return System.Double.Parse(this.SpecificHeat, System.Globalization.CultureInfo.InvariantCulture);
            }

            /// <summary>
            /// Same three-part comma format as GetColor; it becomes the cut background pattern
            /// colour.
            /// </summary>
            public Color GetCutColor()
            {
                string[] separator = { "," };
                string[] strlist = this.CutColor.Split(separator, StringSplitOptions.None);
                return new Color(byte.Parse(strlist[0]), byte.Parse(strlist[1]), byte.Parse(strlist[2]));
            }

            /// <summary>
            /// Not stored in the XML. CreateMaterial sets it to the Revit material found or created
            /// by name, and ApplyWallType reads it for each layer, so until then it is null.
            /// </summary>
            [XmlIgnore]
            public ElementId RevitMaterialId { get; set; }
        }

        /// <summary>
        /// A wall type template: its layers in document order, plus optional type parameters to set
        /// on the Revit wall type of the same Name.
        /// </summary>
        public class WallTypeData
        {
            [XmlAttribute("id")]
            public string Id { get; set; }

            [XmlElement("name")]
            public string Name { get; set; }

            [XmlElement("description")]
            public string Description { get; set; }

            /// <summary>
            /// Each layer element becomes one compound structure layer in ApplyWallType, in the
            /// same order.
            /// </summary>
            [XmlElement("layer")]
            public WallTypeLayerData[] WallTypeLayerDatas { get; set; }

            /// <summary>
            /// Can be null when the XML has no parameter element; ApplyWallType checks for that
            /// before looping.
            /// </summary>
            [XmlElement("parameter")]
            public WallTypeParameterData[] WallTypeParameterDatas { get; set; }

            /// <summary>
            /// Filled by Initialise with the sum of the layer thicknesses, so layers of 13, 100 and
            /// 13 give 126. It stays 0 until then.
            /// </summary>
            [XmlIgnore]
            // en mm
            public double Width { get; set; }

            /// <summary>
            /// A layer that refers to a catalogue material by its Id and keeps its thickness as
            /// text.
            /// </summary>
            public class WallTypeLayerData
            {
                [XmlAttribute("id")]
                public string MaterialId { get; set; }

                [XmlAttribute("thickness")]
                public string Thickness { get; set; }

                /// <summary>
                /// Uses the invariant culture, so "12.5" reads as 12.5 whatever the user's culture.
                /// A null or non-numeric Thickness throws.
                /// </summary>
                public double GetThickness()
                {
                    return System.Double.Parse(Thickness, System.Globalization.CultureInfo.InvariantCulture);
                }
            }

            /// <summary>
            /// One type parameter: its Revit data type, the bounds used by GenerateFormula, whether
            /// users may edit it, and the value to set.
            /// </summary>
            public class WallTypeParameterData
            {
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
                /// Only "string", "int" and "float" are recognised, matching case. Any other text,
                /// or null, falls back to Text.
                /// </summary>
                public ParameterType GetParameterType()
                {
                    switch (this.Type)
                    {
                        case "string":
                            return ParameterType.Text;
                        case "int":
                            return ParameterType.Integer;
                        case "float":
                            return ParameterType.Number;
                    }
                    return ParameterType.Text;
                }

                /// <summary>
                /// Only the exact lowercase "yes" gives true; "Yes", "true" or null give false.
                /// </summary>
                public bool GetUserModifiable()
                {
                    if (this.UserModifiable == "yes")
                        return true;
                    return false;
                }

                /// <summary>
                /// An unknown type leaves the parameter untouched. Numbers are read with a '.'
                /// whatever the user's culture.
                /// </summary>
                public void SetValue(Parameter inParam)
                {
                    switch (this.Type)
                    {
                        case "string":
                            inParam.Set(this.Value);
                            break;
                        case "int":
                            inParam.Set(int.Parse(this.Value));
                            break;
                        case "float":
                            inParam.Set(double.Parse(this.Value, System.Globalization.CultureInfo.InvariantCulture));
                            break;
                    }
                }

                /// <summary>
                /// Builds a clamping formula that includes the surrounding double quotes. For
                /// example, Name "H", Min "0" and Max "10" give "IF (H&gt;10,10,IF (H&lt;0,0,H))",
                /// quotes included. Min and Max are inserted as raw text.
                /// </summary>
                public string GenerateFormula()
                {
                    string formula = "\"";
                    formula += "IF (" + this.Name + ">" + this.Max + ",";
                    formula += this.Max + ",";
                    formula += "IF (" + this.Name + "<" + this.Min + ",";
                    formula += this.Min + ",";
                    formula += this.Name;
                    formula += "))";
                    formula += "\"";
                    return formula;
                }
            }
        }

        /// <summary>
        /// One affectation: a set of walls, given as comma-separated element ids, and the candidate
        /// wall type ids for them. Only Description, Walls and WallTypes are stored in the XML; the
        /// other members are worked out by Initialise or set at run time.
        /// </summary>
        public class WallAffectationData
        {
            /// <summary>
            /// Initialise picks one of four cases: one candidate the walls already carry, one
            /// candidate of the same total width, several candidates or a width change, or no
            /// candidate. ApplyAffectation sets kSingleAffected once the affectation is applied.
            /// </summary>
            public enum EAffectationType
            {
                kSingleAffected,
                kSingleNoWidthChange,
                kMultipleOrWidthChange,
                kNoAffectations
            }

            /// <summary>
            /// Affectations start flagged for Apply, with CurrentWallType at -1, which names no
            /// candidate. It must be set to an index into GetWallTypes before ApplyAffectation
            /// runs.
            /// </summary>
            public WallAffectationData()
            {
                this.Compute = true;
                this.CurrentWallType = -1;
            }

            [XmlIgnore]
            public EAffectationType Type
            {
                get;
                set;
            }

            /// <summary>
            /// Room kind of the first exterior room of the group's first wall, or "Extérieur" when
            /// there is none. Apply shows it in its error message.
            /// </summary>
            [XmlIgnore]
            public string RoomAKind
            {
                get;
                set;
            }

            /// <summary>
            /// Room kind of the first interior room of the group's first wall, or "Extérieur" when
            /// there is none.
            /// </summary>
            [XmlIgnore]
            public string RoomBKind
            {
                get;
                set;
            }

            [XmlElement("description")]
            public string Description { get; set; }

            /// <summary>
            /// Element ids as text, for example "101,205". Groups built by Initialise start with a
            /// comma, as in ",101,205"; the split in GetWallInfos drops that empty entry.
            /// </summary>
            [XmlElement("wall")]
            public string Walls { get; set; }

            /// <summary>
            /// Ids of WallTypeData entries, separated by commas.
            /// </summary>
            [XmlElement("wallTypes")]
            public string WallTypes { get; set; }

            /// <summary>
            /// An index into the list returned by GetWallTypes, not into WallTypeDatas.
            /// </summary>
            [XmlIgnore]
            public int CurrentWallType { get; set; }

            /// <summary>
            /// When false, Apply skips this affectation but still advances the progress bar.
            /// </summary>
            [XmlIgnore]
            public bool Compute { get; set; }

            /// <summary>
            /// Keeps the order of the ids and keeps duplicates, but drops empty entries and ids
            /// with no matching wall type. For example, "a,,b,zz" with no type zz gives the types
            /// for a and b.
            /// </summary>
            public List<WallTypeData> GetWallTypes(SoldaRixWallAffectationsDatas inStructure)
            {
                List<WallTypeData> ret = new List<WallTypeData>();
                string[] separator = { "," };
                string[] strlist = this.WallTypes.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                foreach (string s in strlist)
                {
                    WallTypeData data = inStructure.FindWallTypeData(s);
                    if (data != null)
                        ret.Add(data);
                }
                return ret;
            }

            /// <summary>
            /// Compares each id with the integer value of the wall ids the analyser knows and takes
            /// the first match. Ids of walls the analyser does not list are dropped, so the result
            /// can be shorter than Walls.
            /// </summary>
            public List<WallInfo> GetWallInfos(SoldaRixBatimentAnalyser inAnalyser)
            {
                List<WallInfo> ret = new List<WallInfo>();
                string[] separator = { "," };
                string[] strlist = this.Walls.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                foreach (string s in strlist)
                {
                    WallInfo data = inAnalyser.mWalls.Find(x => x.mWall.Id.IntegerValue.ToString() == s);
                    if (data != null)
                        ret.Add(data);
                }
                return ret;
            }
        }

        [XmlElement("material")]
        public MaterialData[] MaterialDatas { get; set; }

        [XmlElement("wallType")]
        public WallTypeData[] WallTypeDatas { get; set; }

        /// <summary>
        /// Initialise replaces this with a larger array each time it adds a group.
        /// </summary>
        [XmlElement("wallAffectation")]
        public WallAffectationData[] WallAffectationDatas { get; set; }

        /// <summary>
        /// Revit's shared parameter file name, saved by OpenDefinitionFile and put back by
        /// CloseDefinitionFile.
        /// </summary>
        private string mOldSharedParameterDefinitionFile = null;
        /// <summary>
        /// The opened temporary file. CreateParameter can only run after OpenDefinitionFile has set
        /// it.
        /// </summary>
        private DefinitionFile mSharedParameterDefinitionFile = null;
        /// <summary>
        /// Materials already passed to CreateMaterial by this instance. Contains compares
        /// references, since MaterialData does not override Equals, so each catalogue entry is
        /// created once per instance.
        /// </summary>
        private List<MaterialData> mMaterialsCreated = null;

        /// <summary>
        /// XmlSerializer also runs this constructor, so the list exists after Deserialize as well.
        /// </summary>
        public SoldaRixWallAffectationsDatas()
        {
            this.mMaterialsCreated = new List<MaterialData>();
        }

        /// <summary>
        /// Writes only the public members that are not XmlIgnore. It returns true whenever it
        /// returns, because serializer errors are thrown rather than reported.
        /// </summary>
        public bool Serialize(System.IO.StreamWriter inWriter)
        {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(SoldaRixWallAffectationsDatas));
            serializer.Serialize(inWriter, this);
            return true;
        }

        /// <summary>
        /// Reads a whole bimconfig document. The ignored members keep their defaults until
        /// Initialise runs.
        /// </summary>
        public static SoldaRixWallAffectationsDatas Deserialize(System.IO.StreamReader inReader)
        {
            XmlSerializer deserializer = new XmlSerializer(typeof(SoldaRixWallAffectationsDatas));
            return deserializer.Deserialize(inReader) as SoldaRixWallAffectationsDatas;
        }

        /// <summary>
        /// Same as the stream overload, for XML already held in a string.
        /// </summary>
        public static SoldaRixWallAffectationsDatas Deserialize(string inXmlString)
        {
            XmlSerializer deserializer = new XmlSerializer(typeof(SoldaRixWallAffectationsDatas));
            TextReader reader = new StringReader(inXmlString);
            return deserializer.Deserialize(reader) as SoldaRixWallAffectationsDatas;
        }

        /// <summary>
        /// Linear search for the first wall type whose Id equals the given text exactly, matching
        /// case; returns null when none matches.
        /// </summary>
        public WallTypeData FindWallTypeData(string inId)
        {
            foreach (WallTypeData data in this.WallTypeDatas)
            {
                if (data.Id == inId)
                {
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// Linear search for the first material whose Id equals the given text exactly, matching
        /// case; returns null when none matches.
        /// </summary>
        public MaterialData FindMaterialData(string inId)
        {
            foreach (MaterialData data in this.MaterialDatas)
            {
                if (data.Id == inId)
                {
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// For a saved group, only the first wall is read for width, type name and room kinds; the
        /// other walls of the group only count as used.
        /// </summary>
        public void Initialise(SoldaRixDocument doc, List<WallInfo> allConcernedWalls)
        {
            // With no saved affectation, the concerned walls still make the new groups below.
            if (this.WallAffectationDatas == null)
                this.WallAffectationDatas = new WallAffectationData[0];
            // Walls already held by a saved affectation; the second pass skips them.
            List<WallInfo> allWallInfoUsed = new List<WallInfo>();
            foreach (WallAffectationData data in this.WallAffectationDatas)
            {
                // Saved ids whose walls the analyser lacks vanish here. A group left with no wall
                // keeps Type at kSingleAffected, the enum's default value, and null room kinds.
                List<WallInfo> wallInfos = data.GetWallInfos(doc.BatimentAnalyser);
                List<WallTypeData> allWallTypeData = data.GetWallTypes(this);
                if (wallInfos.Count != 0)
                {
                    // Revit stores the width in feet. It is converted so it can be compared with
                    // the millimetre thicknesses from the XML.
                    double realwidth = UnitUtils.ConvertFromInternalUnits(wallInfos[0].mWall.Width, UnitTypeId.Millimeters);
                    string wallTypeName = wallInfos[0].mWall.WallType.Name;

                    // With no wall type the type is kNoAffectations.
                    if (allWallTypeData.Count == 0)
                        data.Type = WallAffectationData.EAffectationType.kNoAffectations;

                    else if (allWallTypeData.Count == 1)
                    {
                        // For example, a wall 0.656 ft wide is about 199.95 mm, so against a 200
                        // mm candidate the gap is 0.05 and it counts as a width change.
                        double widthtype = 0;
                        foreach (WallTypeData.WallTypeLayerData lay in allWallTypeData[0].WallTypeLayerDatas)
                            widthtype += System.Double.Parse(lay.Thickness, System.Globalization.CultureInfo.InvariantCulture);
                        // For example, a 200 mm wall against a candidate with a different name and
                        // layers of 13, 174 and 13 sums to 200 and becomes kSingleNoWidthChange.
                        // With layers summing to 210 it becomes kMultipleOrWidthChange.
                        allWallTypeData[0].Width = widthtype;

                        // A matching name means the wall already carries this type. Otherwise an
                        // equal total width allows a type swap without changing thickness, and any
                        // other width counts as a change. The widths are in millimetres, equal
                        // within the rounding of the conversion from feet.
                        if (allWallTypeData[0].Name == wallTypeName)
                            data.Type = WallAffectationData.EAffectationType.kSingleAffected;
                        else if (Math.Abs(realwidth - widthtype) < 0.01)
                            data.Type = WallAffectationData.EAffectationType.kSingleNoWidthChange;
                        else
                            data.Type = WallAffectationData.EAffectationType.kMultipleOrWidthChange;
                    }
                    else
                    {
                        // Several candidates always give kMultipleOrWidthChange, whatever their
                        // widths; each candidate still gets its Width filled.
                        data.Type = WallAffectationData.EAffectationType.kMultipleOrWidthChange;
                        foreach (WallTypeData wtd in allWallTypeData)
                        {
                            double widthtype = 0;
                            foreach (WallTypeData.WallTypeLayerData lay in wtd.WallTypeLayerDatas)
                                widthtype += System.Double.Parse(lay.Thickness, System.Globalization.CultureInfo.InvariantCulture);
                            wtd.Width = widthtype;
                        }
                    }

                    if (wallInfos.Count > 0)
                    {
                        foreach (WallInfo info in wallInfos)
                            allWallInfoUsed.Add(info);

                        // Room kinds come only from the first room on each side of the first wall;
                        // a side with no room is named "Extérieur".
                        if (wallInfos[0].mExteriorRooms.Count > 0)
                            data.RoomAKind = wallInfos[0].mExteriorRooms[0].mRoomKind;
                        else
                            data.RoomAKind = "Extérieur";

                        if (wallInfos[0].mInteriorRooms.Count > 0)
                            data.RoomBKind = wallInfos[0].mInteriorRooms[0].mRoomKind;
                        else
                            data.RoomBKind = "Extérieur";
                    }
                }
            }

            // dictionnaire des typologies de piece associées aux murs
            Dictionary<KeyValuePair<string, string>, WallAffectationData> dicoRoom = new Dictionary<KeyValuePair<string, string>, WallAffectationData>();


            // chercher les murs isolés pour les ajouter dans une affectation
            foreach (WallInfo wi in allConcernedWalls)
            {
                // A wall joins a new group only if no saved affectation holds it and its state is
                // KStateOK. Any other wall stays outside every affectation.
                if (allWallInfoUsed.Find(x => x.mWall.Id == wi.mWall.Id) == null && wi.mState == WallInfo.EParoiState.KStateOK)
                {
                    string wallRoomAKind, wallRoomBKind;
                    // Walls with no room on a side get "Extérieur", as the saved affectations above.
                    wallRoomAKind = wi.mExteriorRooms.Count > 0 ? wi.mExteriorRooms[0].mRoomKind : "Extérieur";
                    wallRoomBKind = wi.mInteriorRooms.Count > 0 ? wi.mInteriorRooms[0].mRoomKind : "Extérieur";

                    // The pair of room kinds is treated as unordered. A wall between kinds X and Y
                    // and a wall between Y and X land in the same group, stored under whichever
                    // order was added first.
                    KeyValuePair<string, string> keyPair = new KeyValuePair<string, string>(wallRoomAKind, wallRoomBKind);
                    KeyValuePair<string, string> switched = new KeyValuePair<string, string>(wallRoomBKind, wallRoomAKind);

                    // dicoRoom holds only the groups made in this pass, so a new group is made
                    // even when a saved affectation has the same pair of room kinds. The array is
                    // rebuilt with one more element each time, and that new element is what the
                    // dictionary keeps.
                    if (!dicoRoom.ContainsKey(keyPair) && !dicoRoom.ContainsKey(switched))
                    {
                        List<WallAffectationData> newDatas = this.WallAffectationDatas.ToList();
                        newDatas.Add(new WallAffectationData() { WallTypes = "", Walls = "" });
                        dicoRoom.Add(keyPair, newDatas[newDatas.Count - 1]);
                        this.WallAffectationDatas = newDatas.ToArray();
                    }

                    if (dicoRoom.ContainsKey(keyPair))
                    {
                        if (dicoRoom[keyPair].Walls == null)
                            dicoRoom[keyPair].Walls = "";
                        // Each id is appended after a comma, so the first wall gives ",101" and
                        // the next ",101,205".
                        dicoRoom[keyPair].Walls = String.Format("{0},{1}", dicoRoom[keyPair].Walls, wi.mWall.Id.IntegerValue);
                        // Each added wall overwrites the room kinds, so in a group found under the
                        // switched key they follow the order of the latest wall.
                        dicoRoom[keyPair].RoomAKind = wallRoomAKind;
                        dicoRoom[keyPair].RoomBKind = wallRoomBKind;
                        // Only KStateOK walls reach this point, so the type set here is
                        // kNoAffectations.
                        dicoRoom[keyPair].Type = wi.mState == WallInfo.EParoiState.KStateOK ? WallAffectationData.EAffectationType.kNoAffectations : WallAffectationData.EAffectationType.kSingleAffected;
                    }
                    else if (dicoRoom.ContainsKey(switched))
                    {
                        if (dicoRoom[switched].Walls == null)
                            dicoRoom[switched].Walls = "";
                        dicoRoom[switched].Walls = String.Format("{0},{1}", dicoRoom[switched].Walls, wi.mWall.Id.IntegerValue);
                        dicoRoom[switched].RoomAKind = wallRoomAKind;
                        dicoRoom[switched].RoomBKind = wallRoomBKind;
                        dicoRoom[switched].Type = wi.mState == WallInfo.EParoiState.KStateOK ? WallAffectationData.EAffectationType.kNoAffectations : WallAffectationData.EAffectationType.kSingleAffected;
                    }
                }
            }
        }

        public void Apply(SoldaRixDocument doc, ProgressBarDialog progressBarDlg, int currentPercentage)
        {
            // Spreads the progress still left over the affectations. For example, starting at 40
            // with 3 affectations gives a step of 20, reporting 60, 80 and 100.
            double step = 100 - currentPercentage;
            step /= WallAffectationDatas.Length;
            double current = currentPercentage;

            // Opened once around the whole loop, so Revit's own shared parameter file name is
            // saved before any affectation swaps in the temporary one.
            OpenDefinitionFile(doc.RevitDocument.Application);

            foreach (WallAffectationData data in this.WallAffectationDatas)
            {
                // One failing affectation is skipped so that the others still apply; the user is
                // told which one failed and why.
                try 
                {
                    if (data.Compute)
                        ApplyAffectation(doc, data);
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show("L'affectation " + data.RoomAKind + " / " + data.RoomBKind + " n'a pas pu être appliquée :\n" + e.Message, "Configuration des parois");
                }

                current += step;
                progressBarDlg.UpdateStatus("Apply datas to project", (int)current);
            }

            // Puts back the file name saved when the temporary file was first swapped in.
            CloseDefinitionFile(doc.RevitDocument.Application);
        }

        /// <summary>
        /// Uses the candidate at CurrentWallType, so -1 or an index past the candidates throws
        /// ArgumentOutOfRangeException, which Apply catches and reports.
        /// </summary>
        public void ApplyAffectation(SoldaRixDocument doc, WallAffectationData affect)
        {
            List<WallTypeData> allWallTypeData = affect.GetWallTypes(this);
            WallTypeData wallTypeData = allWallTypeData[affect.CurrentWallType];

            // When Apply has already swapped in the temporary file, this call wipes it again but
            // keeps the saved original name, because Revit already points at the temporary path.
            OpenDefinitionFile(doc.RevitDocument.Application);

            // Materials are created before the wall type is built, so each layer can read its
            // material's RevitMaterialId.
            foreach (WallTypeData.WallTypeLayerData layer in wallTypeData.WallTypeLayerDatas)
            {
                MaterialData materialData = FindMaterialData(layer.MaterialId);
                // Layer ids absent from the catalogue are skipped here and give layers with no
                // material in ApplyWallType.
                if (materialData != null && !mMaterialsCreated.Contains(materialData))
                {
                    CreateMaterial(doc, materialData);
                    mMaterialsCreated.Add(materialData);
                }
            }

            List<WallInfo> wallInfos = affect.GetWallInfos(doc.BatimentAnalyser);
            ApplyWallType(doc, wallTypeData, wallInfos);

            foreach (WallInfo wall in wallInfos)
            {
                // IsAffected is set on every wall of the group before the analyser writes its wall
                // state parameters.
                wall.IsAffected = true;
            }
            doc.BatimentAnalyser.ApplyWallStateParameters(true);

            // Restores the original file name; Apply's own close afterwards sets the same value
            // again.
            CloseDefinitionFile(doc.RevitDocument.Application);

            // Reached only when nothing above has thrown.
            affect.Type = WallAffectationData.EAffectationType.kSingleAffected;
        }

        /// <summary>
        /// For each wall, it picks or makes the Revit wall type named like the template, replaces
        /// its layers, fills its parameters, assigns it and flips the wall if needed. Because the
        /// type is matched by name, each later wall rewrites the same type again.
        /// </summary>
        private void ApplyWallType(SoldaRixDocument doc, WallTypeData inType, List<WallInfo> inWallInfos)
        {
            foreach (WallInfo wallInfo in inWallInfos)
            {
                WallType newType = null;
                // Only types valid for this wall are searched, and the first exact name match is
                // taken.
                ICollection<ElementId> types = wallInfo.mWall.GetValidTypes();
                foreach (ElementId typeId in types)
                {
                    if (doc.RevitDocument.GetElement(typeId).Name == inType.Name)
                    {
                        newType = doc.RevitDocument.GetElement(typeId) as WallType;
                        break;
                    }
                }

                if (newType == null)
                {
                    // When no valid type has the name, the wall's current type is copied under
                    // that name, so any settings other than layers and parameters come from that
                    // type.
                    newType = wallInfo.mWall.WallType.Duplicate(inType.Name) as WallType;
                }

                List<CompoundStructureLayer> allLayers = new List<CompoundStructureLayer>();
                // structIndex ends as the index of the last structural layer, or -1 when no layer
                // is structural.
                int structIndex = -1;
                int index = 0;
                foreach (WallTypeData.WallTypeLayerData layer in inType.WallTypeLayerDatas)
                {
                    // Thicknesses go from millimetres to Revit's feet, so 200 mm becomes about
                    // 0.656 ft.
                    double thickness = UnitUtils.Convert(layer.GetThickness(), UnitTypeId.Millimeters, UnitTypeId.Feet);
                    // A zero thickness becomes 1 mm, as Revit does not support 0 mm.
                    if (thickness == 0)
                        thickness = UnitUtils.Convert(1, UnitTypeId.Millimeters, UnitTypeId.Feet);
                    MaterialData mat = FindMaterialData(layer.MaterialId);

                    // An id unknown to the catalogue gives no material: the layer is neither
                    // structural nor given one. RevitMaterialId is only set once CreateMaterial
                    // has run for the material.
                    bool isStructure = mat != null && mat.GetStructure();
                    if (isStructure)
                        structIndex = index;

                    CompoundStructureLayer newLayer = new CompoundStructureLayer(thickness, isStructure ? MaterialFunctionAssignment.Structure : MaterialFunctionAssignment.None, mat != null ? mat.RevitMaterialId : ElementId.InvalidElementId);
                    allLayers.Add(newLayer);

                    index++;
                }

                CompoundStructure compoundStructure = newType.GetCompoundStructure();
                // A type with no compound structure is left as found, and this wall keeps its
                // current type and orientation.
                if (compoundStructure == null)
                    continue;
                // SetLayers replaces every layer, so the old type's layers are not kept.
                compoundStructure.SetLayers(allLayers);

                if (structIndex >= 0)
                {
                    // The last structural layer gets the Structure function again and is made the
                    // structural material layer.
                    compoundStructure.SetLayerFunction(structIndex, MaterialFunctionAssignment.Structure);
                    compoundStructure.StructuralMaterialIndex = structIndex;
                }

                IDictionary<int, CompoundStructureError> errMap = null;
                IDictionary<int, int> twoLayerErrorsMap = null;
                compoundStructure.IsValid(doc.RevitDocument, out errMap, out twoLayerErrorsMap);
                newType.SetCompoundStructure(compoundStructure);


                if (inType.WallTypeParameterDatas != null)
                {
                    // mise à jour des paramètres de type SANS FORMULE
                    foreach (WallTypeData.WallTypeParameterData pr in inType.WallTypeParameterDatas)
                    {
                        // The parameter is looked up by definition name among the type's
                        // parameters, and the first match is taken.
                        Parameter newParam = null;
                        {
                            foreach (Parameter param in newType.Parameters)
                            {
                                if (param.Definition.Name == pr.Name)
                                {
                                    newParam = param;
                                    break;
                                }
                            }
                        }

                        // le parametre n'existe pas encore, le creer
                        if (newParam == null)
                        {
                            // Adds a definition to the temporary file in its SoldaRix group, which
                            // OpenDefinitionFile must already have opened.
                            ExternalDefinition def = CreateParameter(pr);

                            // The binding is a type binding on the Walls category, placed in the
                            // Constraints group. The parameter is then searched for again on the
                            // wall type, and it is used only if it is found there.
                            CategorySet categories = doc.RevitDocument.Application.Create.NewCategorySet();
                            Category wallCategory = Category.GetCategory(doc.RevitDocument, BuiltInCategory.OST_Walls);
                            categories.Insert(wallCategory);
                            TypeBinding typeBinding = doc.RevitDocument.Application.Create.NewTypeBinding(categories);
                            // If Insert returns false, the parameter is not looked up again and no
                            // value is set on this wall.
                            if (doc.RevitDocument.ParameterBindings.Insert(def, typeBinding, BuiltInParameterGroup.PG_CONSTRAINTS))
                            {
                                // charger le parametre
                                foreach (Parameter param in newType.Parameters)
                                {
                                    if (param.Definition.Name == pr.Name)
                                    {
                                        newParam = param;
                                        break;
                                    }
                                }
                            }

                        }

                        // initialiser la valeur du parametre
                        if (newParam != null)
                            pr.SetValue(newParam);
                    }
                }

                // The type is assigned only after its structure and parameters have been set.
                wallInfo.mWall.WallType = newType;

                // determiner si qu'on a besoin flip le mur
                // A side without a room counts as -1, as the server's room indexes do.
                int roomAIndex = SoldaRixServerConnection.GetRoomIndex(doc, wallInfo.mExteriorRooms);
                int roomBIndex = SoldaRixServerConnection.GetRoomIndex(doc, wallInfo.mInteriorRooms);
                // The wall is flipped only when the exterior side's index is the greater one: 3
                // against 1 flips, while 1 against 3 or two equal indexes do not.
                if (roomAIndex > roomBIndex)
                    wallInfo.mWall.Flip();
            }
        }

        private string ManageDefinitionFile()
        {
            // The shared parameter file under %AppData%\SoldaRix is wiped and recreated empty on
            // every call, so definitions never persist between opens.
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string filePath = System.IO.Path.Combine(appDataPath, "SoldaRix");
            if (!System.IO.Directory.Exists(filePath))
                System.IO.Directory.CreateDirectory(filePath);
            filePath = System.IO.Path.Combine(filePath, "SoldaRixParameters.txt");
            if (System.IO.File.Exists(filePath))
                System.IO.File.Delete(filePath);
            // The stream is closed straight away, so the empty file is not held open when Revit
            // opens it.
            System.IO.FileStream fs = System.IO.File.Create(filePath);
            fs.Close();
            return filePath;
        }

        /// <summary>
        /// Points Revit at a fresh empty parameter file and opens it into
        /// mSharedParameterDefinitionFile. The current name is saved only when it differs from the
        /// temporary path, so a second call made while the first is still open does not lose the
        /// original name.
        /// </summary>
        private void OpenDefinitionFile(Autodesk.Revit.ApplicationServices.Application application)
        {
            string configFile = ManageDefinitionFile();
            if (application.SharedParametersFilename != configFile)
                this.mOldSharedParameterDefinitionFile = application.SharedParametersFilename;
            application.SharedParametersFilename = configFile;
            this.mSharedParameterDefinitionFile = application.OpenSharedParameterFile();

            // s'il n'existe pas le groupe de parametre SoldaRix, le créer
            var group = mSharedParameterDefinitionFile.Groups.Where(x => x.Name == "SoldaRix").FirstOrDefault();
            // CreateParameter looks up the group by this name, so the group must exist before any
            // parameter is created.
            if (group == null)
                mSharedParameterDefinitionFile.Groups.Create("SoldaRix");
        }

        private void CloseDefinitionFile(Autodesk.Revit.ApplicationServices.Application application)
        {
            // Restores whatever name was saved, which is null if OpenDefinitionFile has never run
            // on this instance.
            application.SharedParametersFilename = this.mOldSharedParameterDefinitionFile;
        }

        private ExternalDefinition CreateParameter(WallTypeData.WallTypeParameterData inParam)
        {
            // Initialize the shared parameter instance 
            // including its name and type.
            DefinitionGroup group = this.mSharedParameterDefinitionFile.Groups["SoldaRix"];
            // The definition is named like the parameter and typed by GetParameterType; it is made
            // user-editable only when the XML says "yes".
            ExternalDefinitionCreationOptions eDefCreationOptions = new ExternalDefinitionCreationOptions(inParam.Name, inParam.GetParameterType());
            eDefCreationOptions.Visible = true;
            eDefCreationOptions.UserModifiable = inParam.GetUserModifiable();

            // Create the shared parameter instance.
            return group.Definitions.Create(eDefCreationOptions) as ExternalDefinition;
        }

        /// <summary>
        /// Finds a document material with the same name, taking the last one listed if there are
        /// several, or creates one with a thermal asset. In both cases it sets the colours and
        /// patterns and records the element id in RevitMaterialId.
        /// </summary>
        private void CreateMaterial(SoldaRixDocument doc, MaterialData inMaterial)
        {
            var materialElements = new FilteredElementCollector(doc.RevitDocument).WherePasses(new ElementClassFilter(typeof(Autodesk.Revit.DB.Material))).Cast<Autodesk.Revit.DB.Material>();

            Autodesk.Revit.DB.Material material = null;
            PropertySetElement thermalAsset = null;

            foreach (var element in materialElements)
            {
                if (element.Name == inMaterial.Name)
                {
                    material = element;
                }
            }

            // Only a newly created material gets a thermal asset; an existing material keeps its
            // own.
            if (material == null)
            {
                ElementId newMaterialId = Autodesk.Revit.DB.Material.Create(doc.RevitDocument, inMaterial.Name);
                material = doc.RevitDocument.GetElement(newMaterialId) as Autodesk.Revit.DB.Material;

                var thermalCollector = new FilteredElementCollector(doc.RevitDocument).WherePasses(new ElementClassFilter(typeof(PropertySetElement))).Cast<PropertySetElement>();

                // The first property set element with a thermal asset that duplicates without
                // throwing becomes the template for the thermal asset. Failures move on to the
                // next one.
                foreach (var thermalColl in thermalCollector)
                {
                    try
                    {
                        thermalAsset = thermalColl;
                        if (thermalAsset != null && thermalAsset.GetThermalAsset() != null)
                        {
                            PropertySetElement newThermalAsset = thermalAsset.Duplicate(doc.RevitDocument, inMaterial.Name);
                            ThermalAsset asset = newThermalAsset.GetThermalAsset();
                            // The catalogue values are converted from kg/m³, J/(kg·°C) and W/(m·K)
                            // into Revit's internal units before they are stored.
                            asset.Density = UnitUtils.ConvertToInternalUnits(inMaterial.GetDensity(), UnitTypeId.KilogramsPerCubicMeter);
                            asset.SpecificHeat = UnitUtils.ConvertToInternalUnits(inMaterial.GetSpecificHeat(), UnitTypeId.JoulesPerKilogramDegreeCelsius);
                            asset.ThermalConductivity = UnitUtils.ConvertToInternalUnits(inMaterial.GetThermalConductivity(), UnitTypeId.WattsPerMeterKelvin);
                            asset.Name = inMaterial.Name + "_thermal asset";
                            newThermalAsset.SetThermalAsset(asset);
                            material.ThermalAssetId = newThermalAsset.Id;
                            break;
                        }
                    }
                    catch
                    {

                    }
                }
            }

            if (material != null)
            {
                // Patterns are picked by position in this list, so a cut pattern of 3 takes the
                // fourth fill pattern element. An index at or past the count leaves the pattern
                // unchanged, while the colour is still set.
                List<Element> fillPatterns = new FilteredElementCollector(doc.RevitDocument).OfClass(typeof(FillPatternElement)).ToList();
                // Set color
                material.Color = inMaterial.GetColor();

                // Set cut pattern, color
                if (inMaterial.GetCutPattern() < fillPatterns.Count)
                    material.CutBackgroundPatternId = fillPatterns[inMaterial.GetCutPattern()].Id;

                material.CutBackgroundPatternColor = inMaterial.GetCutColor();

                // Set surface pattern, color
                if (inMaterial.GetSurfacePattern() < fillPatterns.Count)
                    material.SurfaceBackgroundPatternId = fillPatterns[inMaterial.GetSurfacePattern()].Id;

                material.SurfaceBackgroundPatternColor = inMaterial.GetSurfaceColor();

                // ApplyWallType reads this id for every layer that uses this material.
                inMaterial.RevitMaterialId = material.Id;
            }
        }
    }
}
