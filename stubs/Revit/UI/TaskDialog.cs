// Stand-in for Revit's TaskDialog (RevitAPIUI.dll): a small modal WinForms form (Name "TaskDialog")
// titled with the title, the text in a Label named "text", and one button per requested common
// button, named and labelled after it ("Ok", "Yes", "No", "Cancel", "Retry", "Close").
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Autodesk.Revit.UI
{
    [Flags]
    public enum TaskDialogCommonButtons { None = 0, Ok = 1, Yes = 2, No = 4, Cancel = 8, Retry = 16, Close = 32 }

    public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2, Retry = 4, Yes = 6, No = 7, Close = 8 }

    public class TaskDialog
    {
        private static readonly TaskDialogCommonButtons[] Buttons =
        {
            TaskDialogCommonButtons.Ok, TaskDialogCommonButtons.Yes, TaskDialogCommonButtons.No,
            TaskDialogCommonButtons.Cancel, TaskDialogCommonButtons.Retry, TaskDialogCommonButtons.Close
        };

        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            return Show(title, mainInstruction, TaskDialogCommonButtons.Close);
        }

        /// <summary>Returns the button clicked; Cancel when the dialog is closed otherwise (Esc).</summary>
        public static TaskDialogResult Show(string title, string mainInstruction, TaskDialogCommonButtons buttons)
        {
            TaskDialogResult result = TaskDialogResult.Cancel;
            using (Form form = new Form())
            {
                form.Name = "TaskDialog";
                form.Text = title;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MinimizeBox = form.MaximizeBox = form.ShowInTaskbar = false;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.AutoSize = true;
                form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                form.KeyPreview = true;
                form.KeyDown += (s, e) => { if (e.KeyCode == Keys.Escape) form.Close(); };

                FlowLayoutPanel content = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true };
                // The main instruction is shown as plain label text, whereas Revit shows it as the
                // dialog's larger heading.
                content.Controls.Add(new Label { Name = "text", Text = mainInstruction, AutoSize = true, MaximumSize = new Size(450, 0), Margin = new Padding(12) });
                FlowLayoutPanel bar = new FlowLayoutPanel { AutoSize = true };
                foreach (TaskDialogCommonButtons b in Buttons)
                {
                    if ((buttons & b) == 0)
                        continue;
                    Button button = new Button { Name = b.ToString(), Text = b.ToString() };
                    TaskDialogResult answer = (TaskDialogResult)Enum.Parse(typeof(TaskDialogResult), b.ToString());
                    button.Click += (s, e) => { result = answer; form.DialogResult = DialogResult.OK; };
                    bar.Controls.Add(button);
                }
                content.Controls.Add(bar);
                form.Controls.Add(content);
                form.ShowDialog();
            }
            return result;
        }
    }
}
