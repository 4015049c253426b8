/*
 * Revit ribbon commands that give room types, called configurations, to the rooms of a document
 * that the document manager of SoldaRixApplication tracks. The file also holds two toggles for
 * room and wall display and a wrapper that runs WallConfiguration in external-wall mode. Room
 * types are set in three ways: AutomaticRoomConfiguration edits pattern rules in a grid and
 * applies them to the rooms, ManualRoomConfiguration loops picking one room at a time, and the
 * numbered RibbonPanelRoomTypeChangedCommand classes give the current selection the type at a
 * fixed position in ConfigurationRoomTypes. Each command's availability test requires an active
 * document with a matching SoldaRixDocument.
 */
using System;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB.Architecture;
using SoldaRix.Datas;
using SoldaRix.Dialogs;
using System.Collections.Generic;

namespace SoldaRix.Commands
{
    /// <summary>
    /// Shows a modal grid of naming rules, each a user pattern paired with a configuration and the
    /// number of rooms it matches. The fields below hold the document and dialog for one Execute,
    /// and the grid and button event handlers read them.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class AutomaticRoomConfiguration : IExternalCommand, IExternalCommandAvailability
    {
        private Document mDocument;
        private UIDocument mUIDocument;
        private SoldaRixDocument mSoldaRixDocument;

        private AutomaticRoomConfigurationDialog mAutomaticRoomTaggerDialog = null;
        /// <summary>
        /// Row being edited, captured when an editing control opens so that EndEdit can write that
        /// row's count after the current cell has moved on.
        /// </summary>
        private int mSelectedRow;
        /// <summary>
        /// Editing control of the current cell when it is a text box, which is the case for the
        /// rule column; it is null when a combo box is edited, and EndEdit then does nothing.
        /// </summary>
        private TextBox mTextBox = null;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            mUIDocument = commandData.Application.ActiveUIDocument;
            mDocument = mUIDocument.Document;

            // A document the manager doesn't track is left untouched, and the command still
            // reports success.
            mSoldaRixDocument = SoldaRixApplication.App.DocumentMgr.FindDocument(mDocument);
            if (mSoldaRixDocument == null)
            {
                return Result.Succeeded;
            }

            // The transaction spans the whole modal dialog, so any model change made while it is
            // open, such as by Apply, is committed together when the dialog closes; the ribbon
            // buttons are refreshed afterwards.
            using (Transaction t = new Transaction(mDocument, "SoldaRix_RoomList"))
            {
                t.Start();
                ShowAutomaticRoomTaggerDialog();
                t.Commit();
            }

            SoldaRixApplication.App.UpdatePanelButtons();
            return Result.Succeeded;
        }

        /// <summary>
        /// Enables the command only when a document is active and the document manager has a
        /// SoldaRixDocument for it; the other commands below use the same test.
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            if (applicationData.ActiveUIDocument != null)
            {
                if (SoldaRixApplication.App.DocumentMgr.FindDocument(applicationData.ActiveUIDocument.Document) != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the three grid columns, loads one row per current rule, wires the buttons and
        /// then blocks in ShowDialog until the window closes; it returns true in every case.
        /// </summary>
        public bool ShowAutomaticRoomTaggerDialog()
        {
            mAutomaticRoomTaggerDialog = new AutomaticRoomConfigurationDialog();

            // Initialise liste des affectations
            DataGridViewTextBoxColumn rule = new DataGridViewTextBoxColumn();
            rule.HeaderText = "Règles de nommage";
            mAutomaticRoomTaggerDialog.dataGridView.Columns.Add(rule);

            DataGridViewComboBoxColumn typesColumn = new DataGridViewComboBoxColumn();
            List<string> allTypes = new List<string>();
            // The leading empty entry lets a rule have no configuration, which
            // GenerateInitializers then stores as an empty type.
            allTypes.Add("");
            allTypes.AddRange(mSoldaRixDocument.ConfigurationRoomTypes);
            typesColumn.DataSource = allTypes.ToArray();
            typesColumn.HeaderText = "Configuration";
            typesColumn.SortMode = DataGridViewColumnSortMode.Automatic;
            typesColumn.FlatStyle = FlatStyle.Flat;
            mAutomaticRoomTaggerDialog.dataGridView.Columns.Add(typesColumn);

            // Counts are read-only in the grid; EndEdit refreshes a row's count whenever that
            // row's rule text is edited.
            DataGridViewTextBoxColumn nbrRoomsColumn = new DataGridViewTextBoxColumn();
            nbrRoomsColumn.HeaderText = "Nombre de pièces concernées";
            nbrRoomsColumn.ReadOnly = true;
            mAutomaticRoomTaggerDialog.dataGridView.Columns.Add(nbrRoomsColumn);
            // EditingControlShowing fires each time a cell enters edit mode, which is how rule
            // edits reach TextBox_Validated and then EndEdit.
            mAutomaticRoomTaggerDialog.dataGridView.EditingControlShowing += new DataGridViewEditingControlShowingEventHandler(dataGridView_EditingControlShowing);

            // Match counts per existing rule, keyed by the rule object; a rule absent from the map
            // is shown with 0 rooms.
            var roomInitializersInfos = SoldaRixRoomInitializers.GetRoomInitializerInfos(mSoldaRixDocument);
            for (int i = 0; i < mSoldaRixDocument.Initializers.Initializers.Length; ++i)
            {
                SoldaRixRoomInitializers.RoomInitializer roomInitializer = mSoldaRixDocument.Initializers.Initializers[i];
                string regexp = roomInitializer.RegExp;
                string roomType = roomInitializer.RoomType;

                int nbrRooms = 0;
                if (roomInitializersInfos.ContainsKey(roomInitializer))
                {
                    nbrRooms = roomInitializersInfos[roomInitializer];
                }

                // Patterns are stored in regex form and shown in user form; GenerateInitializers
                // converts them back with UserToRegExp, so the two conversions must stay inverse
                // for rules to round-trip unchanged. Cell order 0, 1, 2 matches the column indexes
                // read elsewhere.
                mAutomaticRoomTaggerDialog.dataGridView.Rows.Add(new object[] { SoldaRixRoomInitializers.RegExpToUser(regexp), roomType , nbrRooms });
            }

            // Columns are first sized to their content and then switched to Fill so that they
            // share the dialog's width.
            mAutomaticRoomTaggerDialog.dataGridView.AutoResizeColumns();
            mAutomaticRoomTaggerDialog.dataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            mAutomaticRoomTaggerDialog.dataGridView.Columns[0].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            mAutomaticRoomTaggerDialog.dataGridView.Columns[1].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            mAutomaticRoomTaggerDialog.dataGridView.Columns[2].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;

            // Listener des boutons
            mAutomaticRoomTaggerDialog.button_apply.Click += new EventHandler(ButtonApply_Click);
            mAutomaticRoomTaggerDialog.button_Close.Click += new EventHandler(ButtonClose_Click);

            // Fills the status labels from the current room state before the dialog appears.
            UpdateRoomStatusLabel();

            mAutomaticRoomTaggerDialog.ShowDialog();
            mAutomaticRoomTaggerDialog.Dispose();  // cf crash evoqué sur un forum, avec cette methodeon libère la mémoire utilisée par la fenetre mais sans détruire la fenetre, cela corrige peut etre le crash

            return true;
        }

        /// <summary>
        /// Offers to save the edited rules as defaults only when they differ from the stored
        /// defaults. The check uses SoldaRixRoomInitializers.Equals.
        /// </summary>
        private void ButtonClose_Click(object sender, EventArgs e)
        {
            
            SoldaRixRoomInitializers current = GenerateInitializers();
            SoldaRixRoomInitializers defaultInitializer = SoldaRixRoomInitializers.LoadDefaultInitializers(mSoldaRixDocument);

            if (!current.Equals(defaultInitializer))
            {
                TaskDialogResult saveAsDefaultResult = TaskDialog.Show("SoldaRix", "Voulez-vous sauvegarder ces règles comme règles par défaut pour la configuration " + mSoldaRixDocument.CurrentDocumentBuilding + " ?", TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No);
                if (saveAsDefaultResult == TaskDialogResult.Yes)
                {
                    // The edited rules are saved, while the document keeps its rules: they are
                    // only replaced in the document by Apply.
                    SoldaRixRoomInitializers.SaveDefaultInitializers(mSoldaRixDocument, current);
                }
            }
        }

        /// <summary>
        /// Replaces the document's rules with the grid contents, runs them over the rooms and
        /// refreshes the status labels; the changes stay inside the transaction Execute opened
        /// until the dialog closes.
        /// </summary>
        private void ButtonApply_Click(object sender, EventArgs e)
        {
            SoldaRixRoomInitializers initializers = GenerateInitializers();
            mSoldaRixDocument.Initializers = initializers;
            SoldaRixRoomInitializers.InitializeRooms(mSoldaRixDocument);
            UpdateRoomStatusLabel();
        }

        /// <summary>
        /// Sets the two status labels from the analyser's counts. The first label turns red and
        /// shows how many rooms lack a type, or reads in black that all are configured. The second
        /// label shows a warning with a tooltip when any room is open, and is otherwise emptied.
        /// </summary>
        private void UpdateRoomStatusLabel()
        {
            int nbrRooms = 0;
            int nbrTypedRooms = 0;
            int nbrOpenRooms = 0;
            mSoldaRixDocument.BatimentAnalyser.CountRoomInfo(ref nbrRooms,ref nbrTypedRooms,ref nbrOpenRooms);
            // CountRoomInfo's second count is the rooms that have a type: with 10 rooms and 3
            // typed, 10 - 3 = 7 rooms have none.
            int nbrUnaffectedRooms = nbrRooms - nbrTypedRooms;
            if (nbrUnaffectedRooms > 0)
            {
                mAutomaticRoomTaggerDialog.unaffectedRoomsLabel.ForeColor = System.Drawing.Color.FromArgb(255, 0, 0);
                mAutomaticRoomTaggerDialog.unaffectedRoomsLabel.Text = "Nombre de pièces non configurées : " + nbrUnaffectedRooms.ToString();
            }
            else
            {
                mAutomaticRoomTaggerDialog.unaffectedRoomsLabel.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
                mAutomaticRoomTaggerDialog.unaffectedRoomsLabel.Text = "Toutes les pièces sont configurées";
            }
           
            if (nbrOpenRooms > 0)
            {
                mAutomaticRoomTaggerDialog.label_opensrooms.ForeColor = System.Drawing.Color.Red;
                // ShowAlways lets the tooltip appear even when the dialog is not the active
                // window.
                mAutomaticRoomTaggerDialog.toolTip_openrooms.ShowAlways = true;
                mAutomaticRoomTaggerDialog.toolTip_openrooms.SetToolTip(mAutomaticRoomTaggerDialog.label_opensrooms, "Certaines pièces ne sont pas limitées par des parois, SoldaRix ne peut les exploiter. Veuillez ouvrir la liste des pièces pour les identifier.");
                mAutomaticRoomTaggerDialog.label_opensrooms.Text = "Erreurs sur certaines pièces";
            }
            else
            {
                mAutomaticRoomTaggerDialog.toolTip_openrooms.SetToolTip(mAutomaticRoomTaggerDialog.label_opensrooms, "");
                mAutomaticRoomTaggerDialog.label_opensrooms.Text = "";
            }
        }

        /// <summary>
        /// Rebuilds a rule set from the grid in row order, converting each user pattern back to
        /// regex form; the row's configuration is taken as text, and a missing value becomes an
        /// empty type.
        /// </summary>
        private SoldaRixRoomInitializers GenerateInitializers()
        {
            SoldaRixRoomInitializers initializers = new SoldaRixRoomInitializers();
            // The loop stops one row short of Rows.Count, so the final row is never read; by
            // default a DataGridView keeps that row as the blank row for new entries.
            for (int i = 0; i < mAutomaticRoomTaggerDialog.dataGridView.Rows.Count - 1; ++i)
            {
                // A row without a pattern matches no room (its count is 0), so it makes no rule.
                string regexp = Convert.ToString(mAutomaticRoomTaggerDialog.dataGridView.Rows[i].Cells[0].Value);
                if (regexp == "")
                    continue;
                regexp = SoldaRixRoomInitializers.UserToRegExp(regexp);

                string roomType = "";
                if (mAutomaticRoomTaggerDialog.dataGridView.Rows[i].Cells[1].Value != null)
                {
                    roomType = mAutomaticRoomTaggerDialog.dataGridView.Rows[i].Cells[1].Value.ToString();
                }

                initializers.AddInitializer(new SoldaRixRoomInitializers.RoomInitializer(roomType, regexp));
            }            

            return initializers;
        }

        /// <summary>
        /// The grid reuses its editing controls, so removing the handler before adding it keeps
        /// exactly one TextBox_Validated subscription on a reused text box.
        /// </summary>
        private void dataGridView_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            // Captured now because CurrentCell may be on another row by the time the deferred
            // EndEdit runs.
            mSelectedRow = mAutomaticRoomTaggerDialog.dataGridView.CurrentCell.RowIndex;
            mTextBox = e.Control as TextBox;
            if (mTextBox != null)
            {
                mTextBox.Validated -= new EventHandler(TextBox_Validated);
                mTextBox.Validated += new EventHandler(TextBox_Validated);
            }
        }

        private void TextBox_Validated(object sender, EventArgs e)
        {
            // BeginInvoke queues EndEdit on the UI thread to run after the validation event
            // returns, so the count cell is written outside the grid's handling of the edited
            // cell.
            mTextBox.BeginInvoke(new MethodInvoker(EndEdit));
        }

        /// <summary>
        /// Counts the rooms matched by the just-edited pattern through a rule with no type, and
        /// writes the number as text into the count column of the captured row. For example,
        /// editing row 2 to a pattern that matches 4 rooms sets that row's third cell to "4". An
        /// empty pattern gives 0 without a lookup.
        /// </summary>
        private void EndEdit()
        {
            if (mTextBox != null )
            {
                int nbr = 0;
                if (mTextBox.Text.Length > 0)
                {
                    SoldaRixRoomInitializers.RoomInitializer initializer = new SoldaRixRoomInitializers.RoomInitializer("", SoldaRixRoomInitializers.UserToRegExp(mTextBox.Text));
                    nbr = initializer.GetNbrRooms(mSoldaRixDocument);
                }
                mAutomaticRoomTaggerDialog.dataGridView.Rows[mSelectedRow].Cells[2].Value = nbr.ToString();
            }
        }
    }

    /// <summary>
    /// Flips the document's room display flag, then redraws through the view manager and updates
    /// the ribbon toggle so that its state matches the flag; no transaction is opened.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class EnableRoomsDisplayCommand : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            SoldaRixDocument document = SoldaRixApplication.App.DocumentMgr.FindDocument(commandData.Application.ActiveUIDocument.Document);
            if (document != null)
            {
                document.DisplayRoomsEnabled = !document.DisplayRoomsEnabled;
                SoldaRixApplication.App.ViewMgr.Update();
                SoldaRixApplication.App.UpdateGraphicsRoomsOptButton();
            }
            return Result.Succeeded;
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            if (applicationData.ActiveUIDocument != null)
            {
                if (SoldaRixApplication.App.DocumentMgr.FindDocument(applicationData.ActiveUIDocument.Document) != null)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Same toggle for walls, except that a building analyser marked as needing an update is
    /// reinitialised before the redraw.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class EnableWallsDisplayCommand : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            SoldaRixDocument document = SoldaRixApplication.App.DocumentMgr.FindDocument(commandData.Application.ActiveUIDocument.Document);
            
            if (document != null)
            {
                document.DisplayWallsEnabled = !document.DisplayWallsEnabled;

                if (document.BatimentAnalyser != null)
                {
                    if (document.BatimentAnalyser.NeedUpdate)
                    {
                        document.BatimentAnalyser.ReInit();
                    }
                }
               
                SoldaRixApplication.App.ViewMgr.Update();
                SoldaRixApplication.App.UpdateGraphicsWallsOptButton();
            }

            return Result.Succeeded;
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            if (applicationData.ActiveUIDocument != null)
            {
                if (SoldaRixApplication.App.DocumentMgr.FindDocument(applicationData.ActiveUIDocument.Document) != null)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Runs WallConfiguration with ExternalWallModes set, and passes its result and message back
    /// unchanged.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ExWallConfiguration : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            return new WallConfiguration() { ExternalWallModes = true }.Execute(commandData, ref message, elements);
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            if (applicationData.ActiveUIDocument != null)
            {
                if (SoldaRixApplication.App.DocumentMgr.FindDocument(applicationData.ActiveUIDocument.Document) != null)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Filter pour selection de pièces
    /// </summary>
    public class RoomPickFilter : ISelectionFilter
    {
        /// <summary>
        /// Accepts only elements whose category is Rooms; an element with no category is rejected
        /// before its category id is read.
        /// </summary>
        public bool AllowElement(Element e)
        {
            if (e.Category == null)
                return false;

            return (e.Category.Id.IntegerValue.Equals((int)BuiltInCategory.OST_Rooms));
        }

        /// <summary>
        /// Rejects every reference, so the filter passes whole elements only, through AllowElement.
        /// </summary>
        public bool AllowReference(Reference r, XYZ p)
        {
            return false;
        }
    }

    /// <summary>
    /// Repeats pick-then-choose cycles with one transaction per room, until the type dialog ends
    /// without OK or the user presses Esc while picking.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ManualRoomConfiguration : IExternalCommand, IExternalCommandAvailability
    {
        private Document mDocument;
        private UIDocument mUIDocument;
        private SoldaRixDocument mSoldaRixDocument;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            mUIDocument = commandData.Application.ActiveUIDocument;
            mDocument = mUIDocument.Document;

            mSoldaRixDocument = SoldaRixApplication.App.DocumentMgr.FindDocument(mDocument);
            if (mSoldaRixDocument == null)
            {
                return Result.Succeeded;
            }

            // The instructions are shown only when the application's help option is on.
            if (SoldaRixApplication.App.ShowHelp)
            {
                System.Windows.Forms.MessageBox.Show("Veuillez sélectionner une pièce puis choisir sa configuration dans la liste.\n" +
                                                     "Vous pouvez faire plusieurs sélections/affectation successives en utilisant le bouton 'Continuer'\n" +
                                                     "La touche 'Esc' permet de quitter le cycle d'affectations.",
                                                    "Configuration manuelle",
                                                    MessageBoxButtons.OK);
            }

            try
            {
                bool again = true;
                // again starts true and only SelectRoomTypeDialog changes it, so a room that is
                // skipped or reported as open repeats the loop with the previous value.
                do
                {
                    using (Transaction t = new Transaction(mDocument, "SoldaRix_RoomList"))
                    {
                        t.Start();
                        // selection
                        Selection sel = mUIDocument.Selection;
                        RoomPickFilter pickFilter = new RoomPickFilter();

                        // Pressing Esc here makes Revit throw OperationCanceledException, which
                        // ends the whole cycle through the catch below; rooms from earlier
                        // iterations stay committed, and the open transaction is disposed without
                        // a commit.
                        Reference r = sel.PickObject(ObjectType.Element, pickFilter, "Sélectionnez une pièce puis choisissez son affectation.");
                        Element e = mDocument.GetElement(r);

                        Room room = e as Room;
                        if (room != null)
                        {
                            RoomInfo roomInfo = mSoldaRixDocument.BatimentAnalyser.FindRoomInfo(room);
                            if (roomInfo == null)
                            {
                                // continue skips Commit: the transaction is disposed, which rolls
                                // it back, and the loop condition is then tested with again
                                // unchanged.
                                continue;
                            }

                            // An open room is reported and keeps its current type.
                            if (roomInfo.mIsOpen)
                            {
                                MessageBox.Show("Cette pièce n'est pas limitée par des parois, SoldaRix ne peut les exploiter. Veuillez ouvrir la liste des pièces pour les identifier.");

                            }
                            else
                            {
                                string roomType = SelectRoomTypeDialog(roomInfo, ref again);
                                // An empty result, from a dialog closed without OK or Abort, keeps
                                // the room's current type.
                                if (roomType != "")
                                {
                                    roomInfo.SetRoomKind(roomType);
                                }
                            }
                        }
                        t.Commit();
                    }
                } while (again);
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                // This return comes before UpdatePanelButtons, so the ribbon buttons are not
                // refreshed after an Esc exit.
                return Result.Cancelled;
            }
            catch (Exception ex)
            {
                // Any other error is passed back to Revit through message, with a Failed result.
                message = ex.Message;
                return Result.Failed;
            }

            SoldaRixApplication.App.UpdatePanelButtons();

            return Result.Succeeded;
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            if (applicationData.ActiveUIDocument != null)
            {
                if (SoldaRixApplication.App.DocumentMgr.FindDocument(applicationData.ActiveUIDocument.Document) != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Shows the configuration list with the room's current type preselected, returns the
        /// chosen type text and sets again for the caller. OK returns the choice and continues,
        /// Abort returns the choice and stops, and any other result returns an empty string and
        /// stops.
        /// </summary>
        private string SelectRoomTypeDialog(RoomInfo room, ref bool again)
        {
            string selectedType = "";
            again = false;

            DialogResult result = DialogResult.None;
            SelectRoomTypeDialog selectRoomTypeWindow = new SelectRoomTypeDialog();

            // Initialise la liste sur les types de pieces de la configuration
            selectRoomTypeWindow.TypeListBox.Items.AddRange(mSoldaRixDocument.ConfigurationRoomTypes.ToArray());

            // Sélectionne le type de la pièce si déjà initialisé
            string roomKind = room.mRoomKind;
            if (roomKind != "")
            {
                // The whole name is matched, so a type that starts with the current one is not
                // selected in its place.
                int index = selectRoomTypeWindow.TypeListBox.FindStringExact(roomKind);
                if (index != -1)
                {
                    selectRoomTypeWindow.TypeListBox.SetSelected(index, true);
                }
            }

            selectRoomTypeWindow.RoomName.Text = room.mName;

            bool resultOk = false;

            // Affiche la fenêtre
            result = selectRoomTypeWindow.ShowDialog();

            if (result == DialogResult.OK)
            {
                resultOk = true;
                again = true;
            }
            else if (result == DialogResult.Abort)
            {
                again = false;
                resultOk = true;
            }
            else
            {
                resultOk = false;
                again = false;
            }


            if (resultOk)
            {
                // The list holds the ConfigurationRoomTypes strings, so the item text is the type
                // name itself.
                selectedType = selectRoomTypeWindow.TypeListBox.GetItemText(selectRoomTypeWindow.TypeListBox.SelectedItem);
            }

            return selectedType;
        }

    }

    /// <summary>
    /// Shared body of the numbered commands: each passes its own number, which picks the
    /// configuration at that position in ConfigurationRoomTypes and assigns it to the selected
    /// rooms. The class implements neither Revit interface; the numbered classes below call its
    /// static members.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class RibbonPanelRoomTypeChangedCommand
    {
        public static void Execute(ExternalCommandData commandData, int commandNumber)
        {
            UIDocument currentUIDocument = commandData.Application.ActiveUIDocument;

            // si il existe un document Revit
            if (currentUIDocument!=null)
            {
                SoldaRixDocument soldaRixDocument = SoldaRixApplication.App.DocumentMgr.FindDocument(currentUIDocument.Document);
                if (soldaRixDocument == null)
                {
                    return ;
                }

                // Numbers are 1-based: RibbonPanelRoomTypeChangedCommand_1 passes 1 and gets
                // ConfigurationRoomTypes[0], so the number must not exceed the list's count.
                commandNumber--;
                String selectedRoomType = soldaRixDocument.ConfigurationRoomTypes[commandNumber];

                bool roomSelected=false;
                bool oneRoomIsOpen = false;

                Selection sel = currentUIDocument.Selection;
                ICollection<ElementId> selectedRoomIds = sel.GetElementIds();
                // With nothing selected, no transaction is opened, and roomSelected stays false,
                // which leads to the message below.
                if (selectedRoomIds.Count > 0)
                {
                    using (Transaction t = new Transaction(currentUIDocument.Document, "SoldaRix_SetRoomInfo"))
                    {
                        t.Start();

                        foreach (ElementId roomId in sel.GetElementIds())
                        {
                            Element element = currentUIDocument.Document.GetElement(roomId);

                            Room room = element as Room;
                            // Selected elements that are not rooms are ignored.
                            if (room != null)
                            {
                                RoomInfo roomInfo = soldaRixDocument.BatimentAnalyser.FindRoomInfo(room);
                                if (roomInfo != null)
                                {
                                    // Open rooms still receive the type here, unlike in
                                    // ManualRoomConfiguration; the flag only triggers the warning
                                    // after the commit.
                                    oneRoomIsOpen = oneRoomIsOpen || (roomInfo.mIsOpen);
                                    roomInfo.SetRoomKind(selectedRoomType);
                                }
                                // Set for every selected room, even one the analyser has no info
                                // for, so such a room gets no type and also no message.
                                roomSelected = true;
                            }
                        }

                        t.Commit();
                    }
                }

                if (oneRoomIsOpen)
                {
                    System.Windows.MessageBox.Show("Une ou plusieurs pièces ne sont pas limitées par des parois, SoldaRix ne peut les exploiter. Veuillez ouvrir la liste des pièces pour les identifier.");
                    
                }

                if (!roomSelected)
                {
                    System.Windows.MessageBox.Show("Impossible d'affecter un type de pièce car aucune pièce n'est sélectionnée.\nVeuillez sélectionner une ou plusieurs pièces puis choisir le type de pièce.", "Affectation du type de pièce");
                }
            }
        }

        static public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            if (applicationData.ActiveUIDocument != null)
            {
                if (SoldaRixApplication.App.DocumentMgr.FindDocument(applicationData.ActiveUIDocument.Document) != null)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Each numbered class binds one ribbon button to one position in the configuration list, and
    /// reports success whether or not a type was assigned.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class RibbonPanelRoomTypeChangedCommand_1 : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            RibbonPanelRoomTypeChangedCommand.Execute(commandData, 1);
            return Result.Succeeded;
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return RibbonPanelRoomTypeChangedCommand.IsCommandAvailable(applicationData, selectedCategories);
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class RibbonPanelRoomTypeChangedCommand_2 : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            RibbonPanelRoomTypeChangedCommand.Execute(commandData, 2);
            return Result.Succeeded;
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return RibbonPanelRoomTypeChangedCommand.IsCommandAvailable(applicationData, selectedCategories);
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class RibbonPanelRoomTypeChangedCommand_3 : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            RibbonPanelRoomTypeChangedCommand.Execute(commandData, 3);
            return Result.Succeeded;
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return RibbonPanelRoomTypeChangedCommand.IsCommandAvailable(applicationData, selectedCategories);
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class RibbonPanelRoomTypeChangedCommand_4 : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            RibbonPanelRoomTypeChangedCommand.Execute(commandData, 4);
            return Result.Succeeded;
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return RibbonPanelRoomTypeChangedCommand.IsCommandAvailable(applicationData, selectedCategories);
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class RibbonPanelRoomTypeChangedCommand_5 : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            RibbonPanelRoomTypeChangedCommand.Execute(commandData, 5);
            return Result.Succeeded;
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return RibbonPanelRoomTypeChangedCommand.IsCommandAvailable(applicationData, selectedCategories);
        }
    }
}
