/*
 * Checks the rules behind the add-in's analysis and wall-type jobs against the test model: how
 * rooms, levels and walls are linked, how the updater keeps level room lists, how wall states and
 * the wall state parameter are derived, how naming rules type rooms and are saved, how
 * configurations are found, and how saved affectations are classified and applied. Each test calls
 * Open first, which replaces the static SoldaRixApplication.App and sets the thread culture, so
 * every test starts from a fresh application object and analysis. Any write to the model goes
 * through Change, because Revit accepts changes only inside a transaction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using SoldaRix.Datas;
using SoldaRix.Dialogs;
using Xunit;
using State = SoldaRix.Datas.WallInfo.EParoiState;
using V1 = SoldaRix.Datas.SoldaRixWallAffectationsDatas;
using V2 = SoldaRix.Datas.SoldaRixWallAffectationsDatasV2;

namespace SoldaRix.Tests
{
    /// <summary>
    /// The rules the jobs rest on, in-process on the test model (see JobTests), in a fresh stand-in session
    /// with the add-in's application set up as at start (no updater: the analysis changes only when told),
    /// in the French culture of its users.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// The room types of the single "Logement" building. Open uses them for the configuration
        /// and for Initialise, and the naming-rule test uses them to build the expected default
        /// rules.
        /// </summary>
        static readonly List<string> Rooms = new List<string> { "Chambre", "Séjour", "Salle de bain" };

        static SoldaRixDocument Open()
        {
            // Set before anything else is created, so any parsing or formatting in the add-in
            // follows French conventions. A decimal comma, for example, is why the affectation
            // tests write thicknesses in the invariant culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
            Autodesk.Revit.ApplicationServices.Application app = new Autodesk.Revit.ApplicationServices.Application();
            // A new application object on every call, so room kinds or affectations set by an
            // earlier test are not seen here. Its configuration is built from Rooms, giving
            // <building name="Logement"> with one <room> element per entry.
            SoldaRixApplication.App = new SoldaRixApplication
            {
                RevitControlledApplication = new UIControlledApplication(app),
                SoldaRixConfigurations = SoldaRixConfigurationData.Deserialize(
                    "<bimconfig><building name=\"Logement\">" + string.Concat(Rooms.Select(r => "<room>" + r + "</room>")) + "</building></bimconfig>"),
            };
            SoldaRixApplication.App.DocumentMgr = new SoldaRixDocumentMgr();
            // The analysis is built over the opened model, and Initialise then selects the
            // "Logement" building and its room types; the empty list is passed as it stands.
            SoldaRixDocument document = new SoldaRixDocument(app.OpenDocumentFile(Host.Model));
            document.Initialise("Logement", new List<string>(), Rooms);
            return document;
        }

        static void Change(SoldaRixDocument document, Action change)
        {
            // If change throws, Commit is never reached, and disposing the transaction leaves the
            // model unchanged. Assertions placed inside change also run while the transaction is
            // open.
            using (Transaction t = new Transaction(document.RevitDocument, "test"))
            {
                t.Start();
                change();
                t.Commit();
            }
        }

        static RoomInfo Room(SoldaRixDocument document, string name, string kind = null)
        {
            // Setting kind writes mRoomKind straight on the analyser's own RoomInfo; no
            // transaction is needed, and the change lasts for the rest of the test. An empty
            // string marks the room as untyped, while null leaves the kind as it is.
            RoomInfo room = document.BatimentAnalyser.FindRoomInfoByName(name);
            if (kind != null)
                room.mRoomKind = kind;
            return room;
        }

        static WallInfo Wall(SoldaRixDocument document, int id)
        {
            // Matches the wall's integer element id and returns null when no analysed wall has it.
            return document.BatimentAnalyser.mWalls.Find(w => w.mWall.Id.IntegerValue == id);
        }

        /// <summary>A new analysis of the wall with the given rooms on its sides.</summary>
        static WallInfo Sides(SoldaRixDocument document, int id, RoomInfo[] exterior, RoomInfo[] interior)
        {
            // A fresh WallInfo over the same Revit wall, so the analyser's own analysis of that
            // wall is left untouched. The rooms must be added before ComputeState, which derives
            // mState from both side lists.
            WallInfo wall = new WallInfo(Wall(document, id).mWall);
            wall.mExteriorRooms.AddRange(exterior);
            wall.mInteriorRooms.AddRange(interior);
            wall.ComputeState();
            return wall;
        }

        static string[] Names(IEnumerable<RoomInfo> rooms)
        {
            // Keeps the input order, so the assertions check order as well as content.
            return rooms.Select(r => r.mName).ToArray();
        }

        [Fact]
        public void Linking_RoomsToLevelsWallsToTheirSidesOpenAndUnplacedRooms()
        {
            SoldaRixBatimentAnalyser analyser = Open().BatimentAnalyser;
            // Niveau 1 lists its five rooms in this order. Niveau 2 exists but has none, and
            // Réserve has no level at all.
            Assert.Equal(new[] { "Chambre 1", "Chambre 2", "SdB", "Séjour", "Cellier" }, Names(analyser.mLevels.Find(l => l.mLevel.Name == "Niveau 1").mRooms));
            Assert.Empty(analyser.mLevels.Find(l => l.mLevel.Name == "Niveau 2").mRooms);
            Assert.Equal("Niveau 1", analyser.FindRoomInfoByName("Chambre 1").mLevel.mLevel.Name);
            Assert.Null(analyser.FindRoomInfoByName("Réserve").mLevel);
            Assert.Equal(new[] { "Cellier", "Réserve" }, Names(analyser.mRooms.Where(r => r.mIsOpen)));

            // Exterior: the side the wall's Orientation points to.
            WallInfo wall = analyser.mWalls.Find(w => w.mWall.Id.IntegerValue == 1005);
            Assert.Equal(new[] { "Chambre 1", "Chambre 2" }, Names(wall.mExteriorRooms));
            Assert.Equal(new[] { "SdB" }, Names(wall.mInteriorRooms));
            wall = analyser.mWalls.Find(w => w.mWall.Id.IntegerValue == 1002);
            Assert.Empty(wall.mExteriorRooms);
            Assert.Equal(new[] { "Séjour" }, Names(wall.mInteriorRooms));
            // Sorted because only the set of walls around the room is checked, not their order in
            // mWalls.
            Assert.Equal(new[] { 1000, 1001, 1005, 1006 }, analyser.FindRoomInfoByName("Chambre 1").mWalls.Select(w => w.mWall.Id.IntegerValue).OrderBy(i => i));

            int rooms = 0, typed = 0, open = 0;
            analyser.CountRoomInfo(ref rooms, ref typed, ref open);
            Assert.Equal(new[] { 6, 0, 2 }, new[] { rooms, typed, open });
        }

        [Fact]
        public void Update_ALevelKeepsItsRoomsOnceWhenARoomOrTheLevelChanges()
        {
            // As at start: the SoldaRix document of the active view, followed by the updater.
            Document revit = Open().RevitDocument;
            UIApplication ui = new UIApplication(revit.Application) { ActiveAddInId = new AddInId(Guid.NewGuid()) };
            SoldaRixApplication.App.RevitApplication = ui;
            SoldaRixApplication.App.RevitControlledApplication.ActivateView(ui, new FilteredElementCollector(revit).OfClass(typeof(View)).Cast<View>().First());
            // The document the manager made active for that view is used from here on. It may be a
            // different object from the one Open returned, which is only used to reach the Revit
            // document.
            SoldaRixDocument document = SoldaRixApplication.App.DocumentMgr.ActiveDocument;
            new SoldaRixUpdater();
            // Captured before either rename, so both assertions check the same LevelInfo object.
            LevelInfo level = document.BatimentAnalyser.mLevels.Find(l => l.mLevel.Name == "Niveau 1");

            // After the rename, the room appears once, at the end of the list, instead of staying
            // in its third place under its old name.
            Change(document, () => Room(document, "SdB").mRoom.Name = "Buanderie");
            Assert.Equal(new[] { "Chambre 1", "Chambre 2", "Séjour", "Cellier", "Buanderie" }, Names(level.mRooms));
            Change(document, () => level.mLevel.Name = "Rez-de-chaussée");
            Assert.Equal(new[] { "Chambre 1", "Chambre 2", "Séjour", "Cellier", "Buanderie" }, Names(level.mRooms));
        }

        [Fact]
        public void WallStates_FlagsPerSideAndTheParameterInPriorityOrder()
        {
            SoldaRixDocument document = Open();
            RoomInfo chambre1 = Room(document, "Chambre 1", "Chambre"), chambre2 = Room(document, "Chambre 2", "Chambre");
            RoomInfo sejour = Room(document, "Séjour", "Séjour"), sdb = Room(document, "SdB", "");
            // A second analysis of Chambre 2's Revit room, placed on Niveau 2. It lets one side
            // carry rooms on two levels without editing the model.
            RoomInfo upstairs = new RoomInfo(chambre2.mRoom) { mRoomKind = "Chambre", mLevel = document.BatimentAnalyser.mLevels.Find(l => l.mLevel.Name == "Niveau 2") };

            // Each side on its own: other kinds across the wall raise nothing.
            Assert.Equal(State.KStateOK, Sides(document, 1006, new[] { chambre1 }, new[] { sejour }).mState);
            // An untyped room on one side adds the uninitialised flag, and KStateOK stays set.
            Assert.Equal(State.KStateOK | State.KStateRoomUnitialized, Sides(document, 1006, new[] { chambre1 }, new[] { sejour, sdb }).mState);
            // Two different kinds on the exterior side give multiple configurations, even though
            // the interior has a single kind.
            Assert.Equal(State.KStateOK | State.kStateMultipleRoomConfigurations, Sides(document, 1006, new[] { chambre1, sejour }, new[] { chambre2 }).mState);
            Assert.Equal(State.KStateOK | State.kStateMultipleLevels, Sides(document, 1006, new[] { chambre1 }, new[] { chambre2, upstairs }).mState);

            // 0: to link, 1: not concerned or configured, 2: to configure.
            SoldaRixBatimentAnalyser analyser = document.BatimentAnalyser;
            // Writes the wall's state parameter with the flag set, then reads it back. It must run
            // inside Change because it writes to the model.
            Func<WallInfo, string> state = w => { analyser.ApplyWallStateParameter(w, true); return w.GetWallStateParameter(); };
            Change(document, () =>
            {
                // No room on one side and only an untyped room on the other: the wall reads 1.
                Assert.Equal("1", state(Sides(document, 1006, new RoomInfo[0], new[] { sdb })));
                Assert.Equal("1", state(Sides(document, 1000, new[] { chambre1 }, new[] { sdb })));
                WallInfo wall = Sides(document, 1006, new[] { chambre1 }, new[] { sdb });
                wall.IsAffected = true;
                Assert.Equal("0", state(wall));
                // Chambre on both sides reads 1 as computed, and 2 once IsAffected is set false.
                wall = Sides(document, 1006, new[] { chambre1 }, new[] { chambre2 });
                Assert.Equal("1", state(wall));
                wall.IsAffected = false;
                Assert.Equal("2", state(wall));

                // Writes 3 directly. The one-argument call then leaves that value in place, and
                // only the call with true rewrites it from the wall, giving 2 again.
                analyser.ApplyWallStateParameter(wall.mWall, "3", true);
                analyser.ApplyWallStateParameter(wall);
                Assert.Equal("3", wall.GetWallStateParameter());
                analyser.ApplyWallStateParameter(wall, true);
                Assert.Equal("2", wall.GetWallStateParameter());
            });
        }

        [Fact]
        public void NamingRules_UserTextFirstMatchObsoleteDefaultsAndOrder()
        {
            // The user's * becomes .*, the pattern is anchored at the start and made
            // case-insensitive, and RegExpToUser undoes exactly that.
            Assert.Equal("(?i)^Ch.*bre.*", SoldaRixRoomInitializers.UserToRegExp("Ch*bre*"));
            Assert.Equal("Ch*bre*", SoldaRixRoomInitializers.RegExpToUser("(?i)^Ch.*bre.*"));

            SoldaRixDocument document = Open();
            SoldaRixRoomInitializers rules = new SoldaRixRoomInitializers();
            rules.AddInitializer(new SoldaRixRoomInitializers.RoomInitializer("Chambre", SoldaRixRoomInitializers.UserToRegExp("ch")));
            rules.AddInitializer(new SoldaRixRoomInitializers.RoomInitializer("Séjour", ".*"));
            document.Initializers = rules;
            // The first matching rule wins. Chambre 1 and Chambre 2 match ^ch before the
            // catch-all, and the other four rooms fall through to Séjour.
            Change(document, () => SoldaRixRoomInitializers.InitializeRooms(document));
            Assert.Equal(new[] { "Chambre", "Chambre", "Séjour", "Séjour", "Séjour", "Séjour" }, document.BatimentAnalyser.mRooms.Select(r => r.mRoomKind));
            // Each rule counts every name it matches, whatever rules come before it. That is why
            // the catch-all reports all six rooms, not only the four it typed.
            Assert.Equal(new[] { 2, 6 }, SoldaRixRoomInitializers.GetRoomInitializerInfos(document).Values);

            // Equal: the same rules in the same order.
            SoldaRixRoomInitializers same = new SoldaRixRoomInitializers(), reversed = new SoldaRixRoomInitializers();
            // Same shares the array itself. Reversed holds the same two rules in the opposite
            // order, which is enough to make Equals false.
            same.Initializers = rules.Initializers;
            reversed.Initializers = rules.Initializers.Reverse().ToArray();
            Assert.True(rules.Equals(same));
            Assert.False(rules.Equals(reversed));

            // Saved default rules naming a room type the typology no longer has: replaced by the defaults.
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SoldaRix", "Logement.xml");
            SoldaRixRoomInitializers.SaveDefaultInitializers(document, reversed);
            Assert.True(reversed.Equals(SoldaRixRoomInitializers.LoadDefaultInitializers(document)));
            // "Garage" is not one of the Rooms types, so these saved rules no longer fit the
            // typology.
            rules.AddInitializer(new SoldaRixRoomInitializers.RoomInitializer("Garage"));
            SoldaRixRoomInitializers.SaveDefaultInitializers(document, rules);
            SoldaRixRoomInitializers defaults = new SoldaRixRoomInitializers();
            defaults.InitializeDefault(Rooms);
            Assert.True(defaults.Equals(SoldaRixRoomInitializers.LoadDefaultInitializers(document)));
            // After the reload, the saved file no longer exists, and the rules come back as
            // InitializeDefault builds them from Rooms.
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void Configuration_FindConfigByExactName()
        {
            SoldaRixConfigurationData configurations = SoldaRixConfigurationData.Deserialize(
                "<bimconfig><building name=\"Logement\"><room>A</room></building><building name=\"Logement\"><room>B</room></building></bimconfig>");
            // With two buildings of the same name, the first one's rooms are returned. The lookup
            // is case-sensitive, so "logement" finds nothing, just like an absent name.
            Assert.Equal(new[] { "A" }, configurations.FindConfig("Logement").RoomConfigurations);
            Assert.Null(configurations.FindConfig("logement"));
            Assert.Null(configurations.FindConfig("Bureaux"));

            // Written, renamed in the file and read back: the name is its attribute's.
            using (MemoryStream stream = new MemoryStream())
            {
                StreamWriter writer = new StreamWriter(stream);
                configurations.Serialize(writer);
                // Flush is needed before reading, or bytes still held in the writer's buffer would
                // be missing from stream.ToArray.
                writer.Flush();
                // Replace renames both buildings. The first one is still found, now under
                // "Maison", so the name is read back from the attribute.
                configurations = SoldaRixConfigurationData.Deserialize(Encoding.UTF8.GetString(stream.ToArray()).Replace("name=\"Logement\"", "name=\"Maison\""));
            }
            Assert.Equal(new[] { "A" }, configurations.FindConfig("Maison").RoomConfigurations);
        }

        // The walls of the new groups: 1004 and 1005 between Chambre and Séjour either way round, 1002 against
        // the outside, 1003 in error (an untyped room): left out.
        static List<WallInfo> Concerned(SoldaRixDocument document)
        {
            // Chambre 1 and Séjour are typed and SdB is left untyped. Wall 1006 keeps the
            // analyser's own analysis, and the others get fresh side lists.
            RoomInfo chambre = Room(document, "Chambre 1", "Chambre"), sejour = Room(document, "Séjour", "Séjour"), sdb = Room(document, "SdB", "");
            return new List<WallInfo> { Wall(document, 1006), Sides(document, 1004, new[] { chambre }, new[] { sejour }),
                Sides(document, 1005, new[] { sejour }, new[] { chambre }), Sides(document, 1002, new[] { sejour }, new RoomInfo[0]),
                Sides(document, 1003, new[] { sdb }, new[] { sejour }) };
        }

        // Wall 1006 is a "Cloison 72" (72 mm); wall type a: same name, b: another name, 72 mm (12.5 + 59.5, read
        // whatever the culture), c: 98 mm. Without saved affectations, the new groups alone.
        [Fact]
        public void AffectationsV1_ClassifiedByNameAndWidthNewGroupsByRoomPair()
        {
            SoldaRixDocument document = Open();
            // Thicknesses are written with a decimal point, as in 12.5, while the thread runs in
            // fr-FR.
            Func<string, string, double[], V1.WallTypeData> type = (id, name, layers) => new V1.WallTypeData
            { Id = id, Name = name, WallTypeLayerDatas = layers.Select(t => new V1.WallTypeData.WallTypeLayerData { Thickness = t.ToString(CultureInfo.InvariantCulture) }).ToArray() };
            V1 datas = new V1
            {
                WallTypeDatas = new[] { type("a", "Cloison 72", new[] { 72.0 }), type("b", "Autre", new[] { 12.5, 59.5 }), type("c", "Autre 98", new[] { 98.0 }) },
                WallAffectationDatas = new[] { "a", "b", "c", "b,c" }.Select(t => new V1.WallAffectationData { Walls = "1006", WallTypes = t }).ToArray(),
            };
            // The four saved affectations all name wall 1006. Type a keeps the wall's type name; b
            // has another name but the same 72 mm total; c is 98 mm wide; "b,c" offers two types,
            // which is classified like a width change. The new groups are appended after them.
            datas.Initialise(document, Concerned(document));
            Assert.Equal(new[] { V1.WallAffectationData.EAffectationType.kSingleAffected, V1.WallAffectationData.EAffectationType.kSingleNoWidthChange,
                V1.WallAffectationData.EAffectationType.kMultipleOrWidthChange, V1.WallAffectationData.EAffectationType.kMultipleOrWidthChange },
                datas.WallAffectationDatas.Take(4).Select(a => a.Type).ToArray());
            // Commas are trimmed from the ends, so the check depends only on the ids. 1004 and
            // 1005 share one group because they have the same Chambre–Séjour pair, whichever side
            // each room is on.
            Assert.Equal(new[] { "1004,1005", "1002" }, datas.WallAffectationDatas.Skip(4).Select(a => a.Walls.Trim(',')));
            // Only the wall types are kept, so the groups built next come from the walls alone.
            datas = new V1 { WallTypeDatas = datas.WallTypeDatas };
            datas.Initialise(document, Concerned(document));
            Assert.Equal(new[] { "1004,1005", "1002" }, datas.WallAffectationDatas.Select(a => a.Walls.Trim(',')));
        }

        [Fact]
        public void AffectationsV2_ClassifiedByNameAndWidthNewGroupsByRoomPair()
        {
            SoldaRixDocument document = Open();
            // Same as the V1 case, plus type d with no layers, whose affectation is classified
            // kNoAffectations. That pushes the new groups to index five.
            Func<string, string, double[], V2.WallTypeData> type = (id, name, layers) => new V2.WallTypeData
            { Id = id, Name = name, WallTypeLayerDatas = layers.Select(t => new V2.WallTypeData.WallTypeLayerData { Thickness = t.ToString(CultureInfo.InvariantCulture) }).ToArray() };
            V2 datas = new V2
            {
                WallTypeDatas = new[] { type("a", "Cloison 72", new[] { 72.0 }), type("b", "Autre", new[] { 12.5, 59.5 }), type("c", "Autre 98", new[] { 98.0 }),
                    type("d", "Vide", new double[0]) },
                WallAffectationDatas = new[] { "a", "b", "c", "b,c", "d" }.Select(t => new V2.WallAffectationData { Walls = "1006", WallTypes = t }).ToArray(),
            };
            datas.Initialise(document, Concerned(document));
            Assert.Equal(new[] { V2.WallAffectationData.EAffectationType.kSingleAffected, V2.WallAffectationData.EAffectationType.kSingleNoWidthChange,
                V2.WallAffectationData.EAffectationType.kMultipleOrWidthChange, V2.WallAffectationData.EAffectationType.kMultipleOrWidthChange,
                V2.WallAffectationData.EAffectationType.kNoAffectations }, datas.WallAffectationDatas.Take(5).Select(a => a.Type).ToArray());
            Assert.Equal(new[] { "1004,1005", "1002" }, datas.WallAffectationDatas.Skip(5).Select(a => a.Walls.Trim(',')));
            datas = new V2 { WallTypeDatas = datas.WallTypeDatas };
            datas.Initialise(document, Concerned(document));
            Assert.Equal(new[] { "1004,1005", "1002" }, datas.WallAffectationDatas.Select(a => a.Walls.Trim(',')));
        }

        [Fact]
        public void ApplyingWallTypes_LayersParametersOneSidedWallsAndTheUsersSharedParameterFile()
        {
            SoldaRixDocument document = Open();
            Autodesk.Revit.ApplicationServices.Application app = document.RevitDocument.Application;
            string userFile = Path.Combine(Host.NewFolder(), "user.txt");
            app.SharedParametersFilename = userFile;

            // V1: a layer without thickness is 1 mm thick; a parameter the wall type lacks is bound to walls and set.
            V1 v1 = new V1
            {
                MaterialDatas = new V1.MaterialData[0],
                WallTypeDatas = new[] { new V1.WallTypeData { Id = "a", Name = "Cloison 72+0",
                    WallTypeLayerDatas = new[] { new V1.WallTypeData.WallTypeLayerData { Thickness = "72" }, new V1.WallTypeData.WallTypeLayerData { Thickness = "0" } },
                    WallTypeParameterDatas = new[] { new V1.WallTypeData.WallTypeParameterData { Name = "Indice acoustique", Type = "string", Value = "B" } } } },
                WallAffectationDatas = new[] { new V1.WallAffectationData { Walls = "1006", WallTypes = "a", CurrentWallType = 0 } },
            };
            // Applies the first affectation to wall 1006. The 0-thick layer is expected back as 1
            // mm, and the missing "Indice acoustique" parameter is expected with the value B.
            Change(document, () => v1.ApplyAffectation(document, v1.WallAffectationDatas[0]));
            WallType type = Wall(document, 1006).mWall.WallType;
            // Layer widths are converted from Revit's internal units to millimetres and rounded to
            // three decimals, so a conversion remainder does not break the comparison with 72 and
            // 1.
            Assert.Equal(new[] { 72.0, 1.0 }, type.GetCompoundStructure().GetLayers().Select(l => Math.Round(UnitUtils.ConvertFromInternalUnits(l.Width, UnitTypeId.Millimeters), 3)));
            Assert.Equal("B", type.Parameters.Cast<Parameter>().Single(p => p.Definition.Name == "Indice acoustique").AsString());

            // V2 on wall 1002, with a room on one side only; then all of it again in one Apply, after which the
            // user's shared parameter file is set back.
            V2 v2 = new V2
            {
                MaterialDatas = new V2.MaterialData[0],
                WallTypeDatas = new[] { new V2.WallTypeData { Id = "d", Name = "Doublage 80",
                    WallTypeLayerDatas = new[] { new V2.WallTypeData.WallTypeLayerData { Thickness = "80", MaterialIds = new[] { "isolant" } } } } },
                WallAffectationDatas = new[] { new V2.WallAffectationData { Walls = "1002", WallTypes = "d", CurrentWallType = 0, LayerMaterialsIndex = { 0 } } },
            };
            Change(document, () => v2.ApplyAffectation(document, v2.WallAffectationDatas[0]));
            Assert.Equal("Doublage 80", Wall(document, 1002).mWall.WallType.Name);
            // Runs every affectation again in one call, inside a transaction. Afterwards the
            // shared parameter file must be the user's again.
            Change(document, () => v2.Apply(document, new ProgressBarDialog(), 0));
            Assert.Equal(userFile, app.SharedParametersFilename);
        }
    }
}
