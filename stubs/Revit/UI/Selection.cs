// Stand-in for Revit's selection API (RevitAPIUI.dll, Autodesk.Revit.UI.Selection): the selected
// element ids of a UI document, and PickObject as a small modal WinForms form titled with the prompt,
// listing by name, in a ListBox named "elements", the elements the filter allows. OK returns a
// Reference to the chosen one; Cancel or Esc (closed without OK) throws OperationCanceledException.
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Nothing, Element }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    public class Selection
    {
        private readonly Document document;
        private List<ElementId> ids = new List<ElementId>();

        internal Selection(Document document) { this.document = document; }

        public ICollection<ElementId> GetElementIds() { return new List<ElementId>(ids); }

        public void SetElementIds(ICollection<ElementId> elementIds) { ids = new List<ElementId>(elementIds); }

        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            List<Element> allowed = new List<Element>();
            foreach (Element e in new FilteredElementCollector(document).OfClass(typeof(Element)))
                if (selectionFilter == null || selectionFilter.AllowElement(e))
                    allowed.Add(e);

            using (Form form = new Form())
            {
                form.Text = statusPrompt;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MinimizeBox = form.MaximizeBox = form.ShowInTaskbar = false;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.ClientSize = new System.Drawing.Size(320, 260);
                ListBox list = new ListBox { Name = "elements", Left = 10, Top = 10, Width = 300, Height = 200 };
                foreach (Element e in allowed)
                    list.Items.Add(e.Name);
                Button ok = new Button { Name = "OK", Text = "OK", Left = 150, Top = 222, DialogResult = DialogResult.OK };
                Button cancel = new Button { Name = "Cancel", Text = "Annuler", Left = 235, Top = 222, DialogResult = DialogResult.Cancel };
                form.Controls.AddRange(new Control[] { list, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                if (form.ShowDialog() != DialogResult.OK || list.SelectedIndex < 0)
                    throw new Autodesk.Revit.Exceptions.OperationCanceledException();
                return new Reference(allowed[list.SelectedIndex]);
            }
        }
    }
}
