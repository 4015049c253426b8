/*
 * Each test drives one job end to end through Host, as a user would. A test makes a Host, which
 * gives it a fresh folder, and usually starts the server. It then builds a journal by joining
 * Logement, DefaultRules and its own command lines, replays it with Run, and checks the printed
 * lines with OnlyWpfFailures, Has, Line and Lines. Every Run reopens the model file, so only files
 * written into the Host's Folder carry over from one run to the next, such as default rules, a
 * saved model or a kept typology copy. Dispose, through using, stops the server and deletes the
 * folder.
 */
using System.IO;
using System.Linq;
using Xunit;
using static SoldaRix.Tests.Host;

namespace SoldaRix.Tests
{
    /// <summary>
    /// The jobs of DESIGN.md, run as the program runs them (see Host). The test model (Models/dwelling.xml):
    /// walls 1004 (SdB, Chambre 2 | Séjour), 1005 (Chambre 1, Chambre 2 | SdB), 1006 (Chambre 1 | Chambre 2),
    /// 1002 a non-bearing outer wall of Séjour; the default rules of "Logement" type every room but SdB.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// The wall command on the walls of level 1 with two warnings (Chambre 1 without a type, SdB and Chambre 2
        /// of two types on the same side of 1004): No to the first one stops, though the second would be answered Yes.
        /// </summary>
        static void StopsAtTheFirstNo(Host host, string command)
        {
            // The journal types SdB as "Salle de bain" and sets Chambre 1 to "?", so both warnings
            // arise. The wall command is then validated, and its first question is answered No.
            string[] output = host.Run(Logement + DefaultRules + "command SoldaRix.Commands.RoomListCommand\n"
                + "cell dataGridView \"Chambre 1\" Configuration ?\ncell dataGridView SdB Configuration \"Salle de bain\"\nclick buttonClose\nselect\n"
                + "command " + command + "\nclick ValidateBtn\nclick No\n");
            OnlyWpfFailures(output);
            // The first warning appears exactly once.
            Has(output, "taskdialog: Configurer les Cloisons: Certaines pièces n’ont pas été configurées");
            // The second warning must never appear and the form must never open, which shows that
            // No ended the command before either step.
            Has(output, "courent sur plusieurs pièces", 0);
            Has(output, "form: Configuration des parois", 0);
        }

        [Fact]
        public void Start_TypologiesFromServerThenFromKeptCopyThenNone()
        {
            // The first Host's folder keeps the typology copy written while the server ran, so its
            // second run can still choose Logement after the server stops.
            using (Host host = new Host())
            {
                host.StartServer();
                string[] output = host.Run(Logement);
                OnlyWpfFailures(output);

                // Server stopped: the kept copy gives the typologies; a wall request gets no answer.
                host.StopServer();
                // This guard makes sure the missing answer below really comes from having no
                // server, not from some other listener on the same port.
                Assert.False(PortInUse(), "another server answers on " + Address);
                output = host.Run(Logement + "command SoldaRix.Commands.WallConfiguration\nclick ValidateBtn\nclick Yes\nclick OK\n");
                OnlyWpfFailures(output);
                // The typology comes from the kept copy, but the wall command still needs the
                // server, so it reports that no answer came.
                Has(output, "messagebox: Connection au serveur SoldaRix: Le serveur n'a pas donné de réponse");
            }
            using (Host host = new Host())
            {
                // A new Host has a new folder and so no kept copy; with no server either, the
                // typology list is empty.
                Assert.False(PortInUse(), "another server answers on " + Address);
                string[] output = host.Run(Logement);
                Has(output, "failed: line 2: no item Logement in comboBoxBuildings");
            }
        }

        [Fact]
        public void ChooseTypology_WarnsWhenItChangesAndClearsRoomTypes()
        {
            using (Host host = new Host())
            {
                host.StartServer();
                // The same typology again: no question; another one: the question, No keeps the dialog open and the
                // room types, Yes clears them.
                string choose = "command SoldaRix.Commands.SelectBuildingCommand\nset comboBoxBuildings Bureaux\nclick Valider\n";
                // The journal chooses Logement, applies the default rules, and chooses Logement
                // again, which raises no question. It then switches to Bureaux, answers No,
                // cancels and prints. Finally it switches to Bureaux again, answers Yes and
                // prints.
                string[] output = host.Run(Logement + DefaultRules + Logement + choose + "click No\nclick Annuler\nprint\n" + choose + "click Yes\nprint\n");
                OnlyWpfFailures(output);
                // Two questions are expected, one for each switch to Bureaux; choosing Logement a
                // second time adds none.
                Has(output, "taskdialog: SoldaRix: Attention, une mise en donnée a déjà été réalisée avec une autre typologie", 2);
                // After No, Chambre 1 keeps its type Chambre; after Yes, its type is empty.
                Assert.Equal(new[] { "room: 2000 \"Chambre 1\" level=\"Niveau 1\" type=Chambre color=none",
                    "room: 2000 \"Chambre 1\" level=\"Niveau 1\" type=\"\" color=none" }, Lines(output, "room: 2000 "));
            }
        }

        [Fact]
        public void Reopen_ConfiguredModelComesBackWithTypologyRoomTypesAndRules()
        {
            using (Host host = new Host())
            {
                host.StartServer();
                // Default rules of "Logement" (one: SdB), taken by the document when its typology is chosen.
                string rules = Path.Combine(host.Folder, ".config", "SoldaRix", "Logement.xml");
                // Run points XDG_CONFIG_HOME at Folder/.config, so the add-in reads this file as
                // the default rules for Logement.
                Directory.CreateDirectory(Path.GetDirectoryName(rules));
                // This single rule types any room whose name starts with SdB, in any case, as
                // "Salle de bain".
                File.WriteAllText(rules, "<RoomInitializers><Initializer><RegExp>(?i)^SdB.*</RegExp><RoomType>Salle de bain</RoomType></Initializer></RoomInitializers>");
                string saved = Path.Combine(host.Folder, "saved.xml");
                // Chambre 1 is typed by hand, and the document, holding the rules it took, is
                // saved into Folder for the second run to open.
                string[] output = host.Run(Logement + "command SoldaRix.Commands.RoomListCommand\ncell dataGridView \"Chambre 1\" Configuration Chambre\n"
                    + "click buttonClose\nsave " + saved + "\n");
                OnlyWpfFailures(output);
                // With the file gone, the second run can only get the SdB rule from the saved
                // document.
                File.Delete(rules);

                // The second run opens the saved model instead of the test model. It prints,
                // applies the default rules, answers No, prints again, then switches to Bureaux
                // and answers No.
                output = host.Run("print\n" + DefaultRules + "click No\nprint\n"
                    + "command SoldaRix.Commands.SelectBuildingCommand\nset comboBoxBuildings Bureaux\nclick Valider\nclick No\n", saved);
                OnlyWpfFailures(output);
                // The hand-set type of Chambre 1 survives saving and reopening.
                Assert.Equal(new[] { "room: 2000 \"Chambre 1\" level=\"Niveau 1\" type=Chambre color=none",
                    "room: 2000 \"Chambre 1\" level=\"Niveau 1\" type=Chambre color=none" }, Lines(output, "room: 2000 "));
                // SdB is untyped before the rules are applied and "Salle de bain" after, so the
                // rule came back with the document.
                Assert.Equal(new[] { "room: 2002 SdB level=\"Niveau 1\" type=\"\" color=none",
                    "room: 2002 SdB level=\"Niveau 1\" type=\"Salle de bain\" color=none" }, Lines(output, "room: 2002 "));
                // The stored rules cover only SdB, so Chambre 2 stays untyped in both prints.
                Assert.Equal(2, Lines(output, "room: 2001 \"Chambre 2\" level=\"Niveau 1\" type=\"\"").Count);
                // Switching to Bureaux asks the question, which shows the reopened document still
                // knows its typology is Logement.
                Has(output, "taskdialog: SoldaRix: Attention, une mise en donnée a déjà été réalisée");

                // Stored without naming rules: the typology and its room types still come back.
                string noRules = Path.Combine(host.Folder, "norules.xml");
                // The lazy .*? with Singleline removes only the rules field, even when it spans
                // several lines, and leaves the fields after it in place.
                File.WriteAllText(noRules, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(saved),
                    "<field name=\"SoldaRix_DocumentInitializers\">.*?</field>", "", System.Text.RegularExpressions.RegexOptions.Singleline));
                output = host.Run("command SoldaRix.Commands.RoomListCommand\ncell dataGridView SdB Configuration \"Salle de bain\"\nclick buttonClose\nprint\n", noRules);
                OnlyWpfFailures(output);
                // "Salle de bain" is still offered in the room list, so the typology and its room
                // types come back without any rules.
                Line(output, "room: 2002 SdB level=\"Niveau 1\" type=\"Salle de bain\"");
            }
        }

        [Fact]
        public void RoomList_ChangesTheTypeOfARoom()
        {
            using (Host host = new Host())
            {
                host.StartServer();
                // Only the typology is chosen, with no default rules, so only the two rooms set by
                // hand get a type.
                string[] output = host.Run(Logement + "command SoldaRix.Commands.RoomListCommand\n"
                    + "cell dataGridView SdB Configuration \"Salle de bain\"\ncell dataGridView Séjour Configuration Séjour\nclick buttonClose\nprint\n");
                OnlyWpfFailures(output);
                Line(output, "room: 2002 SdB level=\"Niveau 1\" type=\"Salle de bain\"");
                Line(output, "room: 2003 Séjour level=\"Niveau 1\" type=Séjour");
                // Chambre 1 was not edited and stays untyped.
                Line(output, "room: 2000 \"Chambre 1\" level=\"Niveau 1\" type=\"\"");
            }
        }

        [Fact]
        public void AutomaticConfiguration_AppliesRulesAndTheEditedRulesBecomeTheDefault()
        {
            using (Host host = new Host())
            {
                host.StartServer();
                // The journal applies the rules and prints, then changes the pattern of the "Salle
                // de bain*" rule to SdB*, applies again and prints. Closing then raises a
                // question, and Yes saves the rules as the new default.
                string[] output = host.Run(Logement + "command SoldaRix.Commands.AutomaticRoomConfiguration\nclick button_apply\nprint\n"
                    + "cell dataGridView \"Salle de bain*\" \"Règles de nommage\" SdB*\nclick button_apply\nprint\nclick button_Close\nclick Yes\n");
                OnlyWpfFailures(output);
                // The first print shows SdB untyped; only after the pattern is edited does the
                // rule match it.
                Assert.Equal(new[] { "room: 2002 SdB level=\"Niveau 1\" type=\"\" color=none",
                    "room: 2002 SdB level=\"Niveau 1\" type=\"Salle de bain\" color=none" }, Lines(output, "room: 2002 "));
                // Chambre 2 is typed Chambre by both applies.
                Assert.Equal(2, Lines(output, "room: 2001 \"Chambre 2\" level=\"Niveau 1\" type=Chambre").Count);
                Has(output, "taskdialog: SoldaRix: Voulez-vous sauvegarder ces règles comme règles par défaut pour la configuration Logement ?");

                // A new document of that typology starts with those rules.
                output = host.Run(Logement + DefaultRules + "print\n");
                OnlyWpfFailures(output);
                Line(output, "room: 2002 SdB level=\"Niveau 1\" type=\"Salle de bain\"");
                // With the saved default in place, no task dialog of any kind is raised.
                Has(output, "taskdialog:", 0);

                // A new row with a type and no pattern makes no rule; rules edited and closed without
                // Apply are the ones saved as the default.
                output = host.Run(Logement + "command SoldaRix.Commands.AutomaticRoomConfiguration\ncell dataGridView 7 Configuration Cuisine\n"
                    + "click button_apply\ncell dataGridView SdB* \"Règles de nommage\" Cel*\nclick button_Close\nclick Yes\n" + Logement + DefaultRules + "print\n");
                OnlyWpfFailures(output);
                // Cellier getting "Salle de bain" shows that the saved default held the unapplied
                // Cel* edit.
                Line(output, "room: 2004 Cellier level=\"Niveau 1\" type=\"Salle de bain\"");
            }
        }

        [Fact]
        public void ManualConfiguration_PicksRoomsUntilEsc()
        {
            using (Host host = new Host())
            {
                host.StartServer();
                // The first OK comes with nothing selected. SdB and Chambre 2 are then typed.
                // Cellier is refused, and its message is dismissed by the second OK. The close
                // ends the picking loop.
                string[] output = host.Run(Logement + "command SoldaRix.Commands.ManualRoomConfiguration\nclick OK\n"
                    + "set elements SdB\nclick OK\nset TypeListBox \"Salle de bain\"\nclick buttonContinue\n"
                    + "set elements Cellier\nclick OK\nclick OK\n"
                    + "set elements \"Chambre 2\"\nclick OK\nset TypeListBox Chambre\nclick buttonContinue\nclose\nprint\n");
                OnlyWpfFailures(output);
                // The message comes from pressing OK with no room selected.
                Has(output, "messagebox: Configuration manuelle: Veuillez sélectionner une pièce");
                Has(output, "Cette pièce n'est pas limitée par des parois");
                // Leaving with close ends the command as Cancelled, yet the types already chosen
                // are kept.
                Line(output, "result: Cancelled");
                Line(output, "room: 2002 SdB level=\"Niveau 1\" type=\"Salle de bain\"");
                Line(output, "room: 2001 \"Chambre 2\" level=\"Niveau 1\" type=Chambre");
                // Cellier was refused, so it keeps no type.
                Line(output, "room: 2004 Cellier level=\"Niveau 1\" type=\"\"");
            }
        }

        [Fact]
        public void ShowRooms_ColoursRoomsByTypeThenTakesTheColoursAway()
        {
            using (Host host = new Host())
            {
                host.StartServer();
                // Running the same command twice switches the colours on and then off; a print
                // follows each run.
                string[] output = host.Run(Logement + DefaultRules
                    + "command SoldaRix.Commands.EnableRoomsDisplayCommand\nprint\ncommand SoldaRix.Commands.EnableRoomsDisplayCommand\nprint\n");
                OnlyWpfFailures(output);
                Assert.Equal(new[] { "room: 2000 \"Chambre 1\" level=\"Niveau 1\" type=Chambre color=255,0,0",
                    "room: 2000 \"Chambre 1\" level=\"Niveau 1\" type=Chambre color=none" }, Lines(output, "room: 2000 "));
                Assert.Equal(new[] { "room: 2003 Séjour level=\"Niveau 1\" type=Séjour color=0,255,0",
                    "room: 2003 Séjour level=\"Niveau 1\" type=Séjour color=none" }, Lines(output, "room: 2003 "));
                // SdB has no type and so gets no colour either time.
                Assert.Equal(2, Lines(output, "room: 2002 SdB level=\"Niveau 1\" type=\"\" color=none").Count);
            }
        }

        [Fact]
        public void ShowWalls_ColoursWallsByState()
        {
            using (Host host = new Host())
            {
                host.StartServer();
                // As with rooms, the command is run twice to colour the walls and then clear them,
                // with a print after each.
                string[] output = host.Run(Logement + DefaultRules
                    + "command SoldaRix.Commands.EnableWallsDisplayCommand\nprint\ncommand SoldaRix.Commands.EnableWallsDisplayCommand\nprint\n");
                OnlyWpfFailures(output);
                // State 1 prints as 0,160,0, and the second run of the command sets it back to
                // none.
                Assert.Equal(new[] { "wall: 1000 type=\"Mur béton 200\" state=1 front=- back=\"Chambre 1\" color=0,160,0",
                    "wall: 1000 type=\"Mur béton 200\" state=1 front=- back=\"Chambre 1\" color=none" }, Lines(output, "wall: 1000 "));
                // Index 0 is the first print, taken while the colours are on: state 0 shows
                // 255,0,0.
                Assert.EndsWith("state=0 front=\"Chambre 2\" back=Séjour color=255,0,0", Lines(output, "wall: 1004 ")[0]);
                // State 2 shows 255,140,0.
                Assert.EndsWith("state=2 front=\"Chambre 1\" back=\"Chambre 2\" color=255,140,0", Lines(output, "wall: 1006 ")[0]);
            }
        }

        [Fact]
        public void WallsV2_ManagerV3AppliesTheWallTypeWithTheChosenMaterials()
        {
            using (Host host = new Host())
            {
                host.StartServer();
                // The journal opens the SoldaRix tab first, selects wall 1006 and validates. It
                // then sets the material of layer 0 to Hydrofuge, applies and prints.
                string[] output = host.Run("tab SoldaRix\n" + Logement + DefaultRules + "select 1006\ncommand SoldaRix.Commands.WallConfigurationV2\n"
                    + "click ValidateBtn\ncell dataGridView_layers 0 Matériau Hydrofuge\nclick ApplyBtn\nprint\n");
                OnlyWpfFailures(output);
                // The expected type name joins the partition name with the material of each layer.
                const string type = "\"Cloison 72/48 - Plaque de plâtre hydrofuge BA13 H - Laine de verre - Plaque de plâtre BA13\"";
                Line(output, "wall: 1006 type=" + type + " state=1 ");
                // Wall 1005 was not selected and keeps its type in state 0.
                Line(output, "wall: 1005 type=\"Cloison 72\" state=0 ");
                // Each layer line gives the type, the layer index, its thickness, its function and
                // its material.
                Assert.Equal(new[] { "layer: " + type + " 0 13 None \"Plaque de plâtre hydrofuge BA13 H\"",
                    "layer: " + type + " 1 46 Structure \"Laine de verre\"", "layer: " + type + " 2 13 None \"Plaque de plâtre BA13\"" },
                    Lines(output, "layer: " + type));
                // The chosen material prints with its colour and thermal values.
                Has(output, " \"Plaque de plâtre hydrofuge BA13 H\" color=160,200,160 thermal=\"Plaque de plâtre hydrofuge BA13 H\" conductivity=0.25 density=900 specificHeat=1000");

                // This check runs in a new Run on the unchanged model, inside the same Host and
                // with the same server.
                StopsAtTheFirstNo(host, "SoldaRix.Commands.WallConfigurationV2");
            }
        }

        [Fact]
        public void WallsV1_PartitionsThenLinings()
        {
            using (Host host = new Host())
            {
                host.StartServer();
                // Partitions are configured first: validate, apply, close, and Yes. Linings are
                // then configured with ExWallConfiguration and printed.
                string[] output = host.Run("tab SoldaRix\n" + Logement + DefaultRules + "select 1006\n"
                    + "command SoldaRix.Commands.WallConfiguration\nclick ValidateBtn\nclick ApplyBtn\nclick CloseBtn\nclick Yes\n"
                    + "select\ncommand SoldaRix.Commands.ExWallConfiguration\nclick ValidateBtn\nclick ApplyBtn\nprint\n");
                OnlyWpfFailures(output);
                Line(output, "wall: 1006 type=\"Cloison 72/48\" state=1 ");
                Assert.Equal(new[] { "layer: \"Cloison 72/48\" 0 13 None \"Plaque de plâtre BA13\"", "layer: \"Cloison 72/48\" 1 46 Structure \"Laine de verre\"",
                    "layer: \"Cloison 72/48\" 2 13 None \"Plaque de plâtre BA13\"" }, Lines(output, "layer: \"Cloison 72/48\""));
                // The plasterboard material is checked with its colour and thermal values.
                Has(output, " \"Plaque de plâtre BA13\" color=235,235,230 thermal=\"Plaque de plâtre BA13\" conductivity=0.25 density=850 specificHeat=1000");
                // The lining keeps its exterior side, the side without a room, outwards.
                Line(output, "wall: 1002 type=\"Doublage 13+80\" state=1 front=- back=Séjour ");
                // Wall 1005 keeps its type "Cloison 72".
                Line(output, "wall: 1005 type=\"Cloison 72\" ");

                StopsAtTheFirstNo(host, "SoldaRix.Commands.WallConfiguration");
            }
        }

        [Fact]
        public void Links_OpenTheirAddresses()
        {
            using (Host host = new Host())
            {
                // Mono has no handler for an address without a scheme, but runs a file of that name.
                foreach (string address in new[] { "www.product-site.example", "www.partner-one.example", "www.partner-two.example" })
                {
                    // Run uses Folder as the working directory, so the file is found there under
                    // the address's name.
                    File.WriteAllText(Path.Combine(host.Folder, address), "#!/bin/sh\necho opened " + address + "\n");
                    // The script must be executable to be run, and it prints "opened" followed by
                    // its own name.
                    System.Diagnostics.Process.Start("chmod", "+x \"" + Path.Combine(host.Folder, address) + "\"").WaitForExit();
                }
                string[] output = host.Run("command SoldaRix.Commands.SoldaRixLinkCommand\ncommand SoldaRix.Commands.FentedorLinkCommand\n"
                    + "command SoldaRix.Commands.UrsaLinkCommand\n");
                OnlyWpfFailures(output);
                // All three link commands succeed.
                Has(output, "result: Succeeded", 3);
                Line(output, "opened www.product-site.example");
                Line(output, "opened www.partner-one.example");
                Line(output, "opened www.partner-two.example");
            }
        }

        [Fact]
        public void Balloon_OnSelectingAWallInErrorAndItsDetails()
        {
            using (Host host = new Host())
            {
                host.StartServer();
                // The rule's pattern becomes SdB, and the new rules are not saved as default (No).
                // With the walls display on, 1006 and then 1004 are selected, and the balloon's
                // details are opened and closed with Ok.
                string[] output = host.Run(Logement + "command SoldaRix.Commands.AutomaticRoomConfiguration\n"
                    + "cell dataGridView \"Salle de bain*\" \"Règles de nommage\" SdB\nclick button_apply\nclick button_Close\nclick No\n"
                    + "command SoldaRix.Commands.EnableWallsDisplayCommand\nselect 1006\nselect 1004\nballoon\nclick Ok\n");
                OnlyWpfFailures(output);
                // In the printed text, \\n is a literal backslash and n, not a line break.
                Line(output, "balloon: Cette parois possède les erreurs suivantes, empêchant soldarix de la configurer : \\n   _ coure sur plusieurs pièces de typologie différentes.");
                // The details name the room types found on each side of 1004.
                Has(output, "taskdialog: SoldaRix: Cette parois possède les erreurs suivantes :\\n  _ La parois doit délimiter des espaces de même typologie de chaque côté. "
                    + "Or elle sépare d'un côté des pièces de type Chambre, Salle de bain\\n    et de l'autre côté des pièces de type Séjour\\n");
            }
        }

        [Fact]
        public void Updater_FollowsARenamedRoomAndADeletedWall()
        {
            using (Host host = new Host())
            {
                host.StartServer();
                // SdB is renamed Buanderie and typed under its new name. Wall 1006 is deleted
                // before the walls display, and prints come before and after the room is deleted.
                string[] output = host.Run(Logement + DefaultRules + "rename SdB Buanderie\ncommand SoldaRix.Commands.RoomListCommand\n"
                    + "cell dataGridView Buanderie Configuration Rangement\nclick buttonClose\n"
                    + "delete 1006\ncommand SoldaRix.Commands.EnableWallsDisplayCommand\nprint\ndelete Buanderie\nprint\n");
                OnlyWpfFailures(output);
                // The renamed room keeps its id 2002 and takes the type set under its new name.
                Line(output, "room: 2002 Buanderie level=\"Niveau 1\" type=Rangement");
                // The deleted wall is never printed.
                Has(output, "wall: 1006 ", 0);
                // The walls display reads every analysed wall: the deleted one is no longer there. Once the
                // room is deleted, its walls' states follow: 1004 to configure, 1005 without a room on a side.
                Assert.Equal(new[] { "state=2", "state=1" }, Lines(output, "wall: 1005 type=\"Cloison 72\" ").Select(l => l.Split(' ')[4]));
                // Wall 1004 goes from state 0 to state 2 once Buanderie is deleted.
                Assert.Equal(new[] { "state=0", "state=2" }, Lines(output, "wall: 1004 type=\"Cloison 72\" ").Select(l => l.Split(' ')[4]));
            }
        }

        [Fact]
        public void Manager_ClosesWhenTheUserLeavesTheSoldaRixTab()
        {
            using (Host host = new Host())
            {
                host.StartServer();
                // Leaving the tab raises the question. No keeps the manager, and its grid then
                // takes the row line. A second switch answered Yes closes it, and a third switch
                // asks nothing.
                string[] output = host.Run("tab SoldaRix\n" + Logement + DefaultRules + "select 1006\n"
                    + "command SoldaRix.Commands.WallConfigurationV2\nclick ValidateBtn\n"
                    + "tab Architecture\nclick No\nrow dataGridView 0\ntab Architecture\nclick Yes\ntab Architecture\n");
                OnlyWpfFailures(output);
                // No: back on the SoldaRix tab, the manager open (its grid takes the next line); Yes: closed.
                Has(output, "messagebox: Configuration des parois: Voulez-vous fermer la configuration des parois ?", 2);
            }
        }
    }
}
