// Stand-in for the Revit program (Revit.exe): the journal's actions (what a user does in Revit and in
// the add-in's forms) and the printing of the model's state. Syntax and output: see Program.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using View = Autodesk.Revit.DB.View;

namespace RevitHost
{
    public partial class Host
    {
        /// <summary>Does one journal line; returns null when done, or what it still waits for.</summary>
        private string Do(List<string> w)
        {
            switch (w[0])
            {
                case "command": return RunCommand(w[1]);
                case "set": return SetControl(w[1], w[2]);
                case "click": return Click(w[1]);
                case "cell": return EditCell(w[1], w[2], w[3], w[4]);
                case "row": return SelectRow(w[1], w[2]);
                case "close": return CloseForm();
                case "select": return SelectElements(w.Skip(1));
                case "rename": return ChangeModel("Renommer la pièce", FindElement(w[1]), e => e.Name = w[2]);
                case "delete": return ChangeModel("Supprimer", FindElement(w[1]), e => doc.Delete(e.Id));
                case "tab": return ActivateTab(w[1]);
                case "balloon": return ClickBalloon();
                case "save":
                    Begin();
                    Guard(() => doc.SaveAs(Path.GetFullPath(w[1])));
                    return null;
                case "print":
                    Begin();
                    Guard(PrintModel);
                    return null;
            }
            throw new ArgumentException("unknown action " + w[0]);
        }

        // ---- commands ----------------------------------------------------------------------------

        private string RunCommand(string className)
        {
            Type type = addInAssembly == null ? null : addInAssembly.GetType(className);
            if (type == null)
                throw new ArgumentException("unknown command " + className);
            Begin();
            bool available = true;
            // In Revit the availability check comes from the class named by the button's
            // AvailabilityClassName, not from the command class. Here the command class is checked
            // only when it implements IExternalCommandAvailability itself, and any other command
            // runs as available.
            if (typeof(IExternalCommandAvailability).IsAssignableFrom(type))
            {
                available = false;
                // Revit passes the categories of the current selection as the second argument,
                // where this host passes null.
                Guard(() => available = ((IExternalCommandAvailability)Activator.CreateInstance(type)).IsCommandAvailable(uiApp, null));
            }
            if (!available)
            {
                Out("unavailable: " + className);
                return null;
            }
            Guard(() =>
            {
                IExternalCommand command = (IExternalCommand)Activator.CreateInstance(type);
                string message = "";
                Result result = command.Execute(new ExternalCommandData { Application = uiApp }, ref message, new ElementSet());
                Out("result: " + result);
                if (!string.IsNullOrEmpty(message))
                    Out("message: " + OneLine(message));
            });
            return null;
        }

        // ---- forms -------------------------------------------------------------------------------

        private T FindControl<T>(string name, out string waiting) where T : Control
        {
            Form form = Current();
            waiting = form == null ? "no form open" : "no " + typeof(T).Name + " " + name + " in form " + Q(form.Text);
            if (form == null)
                return null;
            return AllControls(form).OfType<T>().FirstOrDefault(c => c.Name == name && c.Visible);
        }

        private static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control child in AllControls(c))
                    yield return child;
            }
        }

        private static int IndexOfItem(ListControl list, System.Collections.IList items, string text)
        {
            for (int i = 0; i < items.Count; i++)
                if (list.GetItemText(items[i]) == text)
                    return i;
            return -1;
        }

        private string SetControl(string name, string value)
        {
            string waiting;
            Control control = FindControl<Control>(name, out waiting);
            if (control == null || !control.Enabled)
                return control == null ? waiting : name + " is disabled";
            ComboBox combo = control as ComboBox;
            ListBox list = control as ListBox;
            int index = combo != null ? IndexOfItem(combo, combo.Items, value) : list != null ? IndexOfItem(list, list.Items, value) : -1;
            if ((combo != null || list != null) && index < 0)
                return "no item " + Q(value) + " in " + name;
            Begin();
            Guard(() =>
            {
                if (combo != null)
                    combo.SelectedIndex = index;
                else if (list != null)
                    list.SelectedIndex = index;
                else if (control is CheckBox)
                    ((CheckBox)control).Checked = bool.Parse(value);
                else if (control is RadioButton)
                    ((RadioButton)control).Checked = bool.Parse(value);
                else
                    control.Text = value;
            });
            return null;
        }

        private string Click(string nameOrText)
        {
            Form form = Current();
            if (form == null)
                return "no form open";
            Button button = AllControls(form).OfType<Button>().FirstOrDefault(b =>
                b.Visible && b.Enabled && (b.Name == nameOrText || b.Text.Replace("&", "") == nameOrText));
            if (button == null)
                return "no button " + Q(nameOrText) + " in form " + Q(form.Text);
            Begin();
            Guard(button.PerformClick);
            return null;
        }

        private string CloseForm()
        {
            Form form = Current();
            if (form == null)
                return "no form open";
            Begin();
            Guard(form.Close);
            return null;
        }

        private DataGridViewCell FindCell(string gridName, string row, string column, out string waiting)
        {
            DataGridView grid = FindControl<DataGridView>(gridName, out waiting);
            if (grid == null)
                return null;
            int r, c;
            if (!int.TryParse(row, out r))
                r = grid.Rows.Cast<DataGridViewRow>().Where(x => x.Cells.Cast<DataGridViewCell>()
                    .Any(cell => Convert.ToString(cell.FormattedValue) == row)).Select(x => x.Index).DefaultIfEmpty(-1).First();
            if (!int.TryParse(column, out c))
                c = grid.Columns.Cast<DataGridViewColumn>().Where(x => x.HeaderText == column || x.Name == column)
                    .Select(x => x.Index).DefaultIfEmpty(-1).First();
            waiting = "no cell " + Q(row) + " " + Q(column) + " in " + gridName;
            return r < 0 || r >= grid.RowCount || c < 0 || c >= grid.ColumnCount ? null : grid[c, r];
        }

        private string EditCell(string gridName, string row, string column, string value)
        {
            string waiting;
            DataGridViewCell cell = FindCell(gridName, row, column, out waiting);
            if (cell == null)
                return waiting;
            Begin();
            Guard(() =>
            {
                DataGridView grid = cell.DataGridView;
                // Mono creates the form's BindingContext when first asked for it, which ends the
                // grid's edit: ask for it before the edit begins.
                grid.BindingContext.ToString();
                grid.Focus();
                grid.CurrentCell = cell;
                if (!grid.BeginEdit(true))
                {
                    Out("failed: line " + (attempted + 1) + ": the cell is read-only");
                    return;
                }
                ComboBox combo = grid.EditingControl as ComboBox;
                TextBox text = grid.EditingControl as TextBox;
                if (combo != null)
                {
                    // Mono reuses the grid's combo box without showing the cell's value in it: show it,
                    // as the user sees it, before the pick.
                    int shown = IndexOfItem(combo, combo.Items, Convert.ToString(cell.FormattedValue));
                    if (combo.SelectedIndex != shown)
                        combo.SelectedIndex = shown;
                    int index = IndexOfItem(combo, combo.Items, value);
                    if (index < 0)
                    {
                        grid.CancelEdit();
                        grid.EndEdit();
                        Out("failed: line " + (attempted + 1) + ": no item " + Q(value));
                        return;
                    }
                    combo.SelectedIndex = index;
                }
                else if (text != null)
                {
                    text.Focus();
                    text.Text = value;
                }
                else if (cell is IDataGridViewEditingCell)
                {
                    // A check box cell edits in place: Mono's EndEdit takes the editing value.
                    ((IDataGridViewEditingCell)cell).EditingCellFormattedValue = bool.Parse(value);
                    grid.NotifyCurrentCellDirty(true);
                }
                else
                {
                    cell.Value = value;
                }
                grid.EndEdit();
                // Leaving the cell: the editing control loses the focus (its Validated handlers run).
                grid.Focus();
            });
            return null;
        }

        private string SelectRow(string gridName, string row)
        {
            string waiting;
            DataGridViewCell cell = FindCell(gridName, row, "0", out waiting);
            if (cell == null)
                return waiting;
            Begin();
            Guard(() =>
            {
                cell.DataGridView.CurrentCell = cell;
                cell.OwningRow.Selected = true;
            });
            return null;
        }

        // ---- Revit ---------------------------------------------------------------------------------

        /// <summary>A room by name, or any element by id.</summary>
        private Element FindElement(string nameOrId)
        {
            int id;
            Element element = int.TryParse(nameOrId, out id)
                ? doc.GetElement(new ElementId(id))
                : new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Rooms).ToElements().FirstOrDefault(e => e.Name == nameOrId);
            if (element == null)
                throw new ArgumentException("no element " + Q(nameOrId));
            return element;
        }

        private string SelectElements(IEnumerable<string> names)
        {
            List<ElementId> ids = names.Select(n => FindElement(n).Id).ToList();
            Begin();
            Guard(() => uiApp.ActiveUIDocument.Selection.SetElementIds(ids));
            Out("selected: " + string.Join(" ", ids.Select(id => id.IntegerValue)));
            return null;
        }

        /// <summary>A user's change of the model, in a transaction of its own.</summary>
        private string ChangeModel(string name, Element element, Action<Element> change)
        {
            Begin();
            Guard(() =>
            {
                using (Transaction t = new Transaction(doc, name))
                {
                    t.Start();
                    change(element);
                    t.Commit();
                }
            });
            return null;
        }

        private string ActivateTab(string id)
        {
            Begin();
            Autodesk.Windows.RibbonControl ribbon = Autodesk.Windows.ComponentManager.Ribbon;
            Autodesk.Windows.RibbonTab tab = ribbon.Tabs.FirstOrDefault(t => t.Id == id);
            if (tab == null)
            {
                tab = new Autodesk.Windows.RibbonTab { Id = id, Title = id };
                ribbon.Tabs.Add(tab);
            }
            ribbon.ActiveTab = tab;
            return null;
        }

        private string ClickBalloon()
        {
            List<Autodesk.Internal.InfoCenter.ResultItem> balloons = Autodesk.Windows.ComponentManager.InfoCenterPaletteManager.Balloons;
            if (balloons.Count == 0)
                throw new ArgumentException("no balloon shown");
            Begin();
            Guard(balloons[balloons.Count - 1].Click);
            return null;
        }

        // ---- print ---------------------------------------------------------------------------------

        private static string Num(double value)
        {
            return Math.Round(value, 3).ToString("0.###", CultureInfo.InvariantCulture);
        }

        private static string Parameter(Element e, string name)
        {
            foreach (Parameter p in e.Parameters)
                if (p.Definition.Name == name)
                    return p.AsString() ?? "";
            return "";
        }

        private static string Rgb(Color color)
        {
            return color == null || !color.IsValid ? "none" : color.Red + "," + color.Green + "," + color.Blue;
        }

        /// <summary>The projection line colour of the element's overrides in the active view.</summary>
        private string Overrides(ElementId id)
        {
            View view = uiApp.ActiveUIDocument == null ? null : uiApp.ActiveUIDocument.ActiveView;
            return Rgb(view == null ? null : view.GetElementOverrides(id).ProjectionLineColor);
        }

        private string RoomAt(XYZ point)
        {
            Room room = doc.GetRoomAtPoint(point);
            return room == null ? "-" : Q(room.Name);
        }

        private void PrintModel()
        {
            foreach (Room room in new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Rooms).ToElements().OfType<Room>())
            {
                Level level = doc.GetElement(room.get_Parameter(BuiltInParameter.ROOM_LEVEL_ID).AsElementId()) as Level;
                Out("room: " + room.Id.IntegerValue + " " + Q(room.Name) + " level=" + (level == null ? "-" : Q(level.Name))
                    + " type=" + Q(Parameter(room, "SoldaRix_Room")) + " color=" + Overrides(room.Id));
            }
            foreach (Wall wall in new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Walls).ToElements().OfType<Wall>())
            {
                // 1 m above the middle of the location line (which is at the level's elevation).
                Curve line = ((LocationCurve)wall.Location).Curve;
                XYZ middle = (line.GetEndPoint(0) + line.GetEndPoint(1)) / 2 + new XYZ(0, 0, UnitUtils.ConvertToInternalUnits(1000, UnitTypeId.Millimeters));
                XYZ side = wall.Orientation * wall.Width;
                Out("wall: " + wall.Id.IntegerValue + " type=" + Q(wall.WallType.Name) + " state=" + Q(Parameter(wall, "SoldaRix_WallState"))
                    + " front=" + RoomAt(middle + side) + " back=" + RoomAt(middle - side) + " color=" + Overrides(wall.Id));
            }
            foreach (WallType type in new FilteredElementCollector(doc).OfClass(typeof(WallType)).Cast<WallType>())
            {
                CompoundStructure structure = type.GetCompoundStructure();
                IList<CompoundStructureLayer> layers = structure == null ? new List<CompoundStructureLayer>() : structure.GetLayers();
                Out("walltype: " + type.Id.IntegerValue + " " + Q(type.Name) + " layers=" + layers.Count);
                for (int i = 0; i < layers.Count; i++)
                {
                    Material material = doc.GetElement(layers[i].MaterialId) as Material;
                    Out("layer: " + Q(type.Name) + " " + i + " " + Num(UnitUtils.ConvertFromInternalUnits(layers[i].Width, UnitTypeId.Millimeters))
                        + " " + layers[i].Function + " " + (material == null ? "-" : Q(material.Name)));
                }
            }
            foreach (Material material in new FilteredElementCollector(doc).OfClass(typeof(Material)).Cast<Material>())
            {
                string text = "material: " + material.Id.IntegerValue + " " + Q(material.Name) + " color=" + Rgb(material.Color);
                PropertySetElement set = doc.GetElement(material.ThermalAssetId) as PropertySetElement;
                if (set != null)
                {
                    ThermalAsset asset = set.GetThermalAsset();
                    text += " thermal=" + Q(set.Name)
                        + " conductivity=" + Num(UnitUtils.ConvertFromInternalUnits(asset.ThermalConductivity, UnitTypeId.WattsPerMeterKelvin))
                        + " density=" + Num(UnitUtils.ConvertFromInternalUnits(asset.Density, UnitTypeId.KilogramsPerCubicMeter))
                        + " specificHeat=" + Num(UnitUtils.ConvertFromInternalUnits(asset.SpecificHeat, UnitTypeId.JoulesPerKilogramDegreeCelsius));
                }
                Out(text);
            }
        }
    }
}
