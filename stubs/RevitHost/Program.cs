// Stand-in for the Revit program (Revit.exe): loads an add-in through its .addin manifest, opens a
// model file, raises Revit's events and replays a journal of user actions, printing what happens.
//
//   MONO_IOMAP=all xvfb-run -a mono RevitHost.exe MANIFEST MODEL [JOURNAL]
//
// Session: a fresh stand-in session (new Application, new UIControlledApplication); the manifest's
// first <AddIn Type="Application"> is loaded (Assembly relative to the manifest's folder) and its
// OnStartup called; MODEL is opened (DocumentOpened) and its first view activated (ViewActivated).
// The journal is replayed by WinForms timers on the host's message loop: one line per tick. Timers
// also tick inside modal loops, so a line that blocks in a modal dialog (a command's ShowDialog, a
// TaskDialog, a message box) lets the following lines run while it waits (Mono does not fire a
// timer again while its Tick runs: each Tick starts another timer). After a line, what
// the add-in posted (BeginInvoke) runs before the next line starts. Idling is raised between lines
// (after one, before the next), unless a command or an event handler is still running. At the end,
// the remaining forms are closed, OnShutdown is called and the loop exits.
//
// Journal: one action a line; blank lines and lines starting with # are skipped. Arguments are
// separated by spaces; quote an argument holding spaces: "Chambre 1". UI actions act on the most
// recently opened form still open and wait for it (retried on each tick for up to 15 s, then
// reported as failed and skipped).
//   command CLASS             run a command by its full class name (availability checked first)
//   set CONTROL VALUE         combo box / list box: select the item of that text; text box: its text;
//                             check box / radio button: true or false
//   click BUTTON              click the button of that Name or text
//   cell GRID ROW COL VALUE   edit a grid cell as a user does (current cell, BeginEdit, pick the item
//                             or type the text, EndEdit); ROW: index or a cell text of the row,
//                             COL: index or header text
//   row GRID ROW              select a grid row
//   close                     close the form (Esc, or its close box)
//   select ELEMENT...         select elements: a room by name, any element by id (none: clear)
//   rename ROOM NAME          rename a room (own transaction)
//   delete ELEMENT            delete a room (by name) or a wall (by id) (own transaction)
//   tab ID                    make the ribbon tab of that Id active (added when missing)
//   balloon                   click the last balloon shown
//   save PATH                 save the model (Document.SaveAs)
//   print                     print the model's state (see below)
//
// Output, one item a line (texts on one line, line breaks written \n; names quoted when they hold
// spaces or are empty):
//   startup: RESULT | document: FILE | view: NAME | shutdown: RESULT
//   > LINE                     each journal line, as it starts ("> end" when the journal is done)
//   unavailable: CLASS | result: RESULT | message: TEXT      (commands)
//   form: TITLE | taskdialog: TITLE: TEXT | messagebox: TITLE: TEXT      (each form as it opens)
//   balloon: TITLE             each balloon the add-in shows
//   selected: ID...            after select
//   exception: TYPE: MESSAGE   then inner: TYPE: MESSAGE per inner exception (anything the add-in
//                              throws from OnStartup, a command, an availability check, an event
//                              handler or a form's handler)
//   failed: line N: REASON     a journal line that could not be done
//   print:
//     room: ID NAME level=LEVEL type=SOLDARIX_ROOM color=R,G,B|none
//     wall: ID type=TYPE state=SOLDARIX_WALLSTATE front=ROOM back=ROOM color=R,G,B|none
//       (front: the room at 1 m above the wall's level beside its middle, on the side its
//       Orientation points to; back: the other side; - for none; color: projection line colour of
//       the active view's overrides)
//     walltype: ID NAME layers=N   then   layer: TYPE INDEX THICKNESS_MM FUNCTION MATERIAL
//     material: ID NAME color=R,G,B thermal=ASSET conductivity=W/(m.K) density=kg/m3 specificHeat=J/(kg.K)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitApplication = Autodesk.Revit.ApplicationServices.Application;
using View = Autodesk.Revit.DB.View;

namespace RevitHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: RevitHost.exe MANIFEST MODEL [JOURNAL]");
                return 2;
            }
            Console.OutputEncoding = new UTF8Encoding(false);
            new Host().Run(args[0], args[1], args.Length > 2 ? args[2] : null);
            return 0;
        }
    }

    public partial class Host
    {
        private const int TimeoutSeconds = 15;

        private RevitApplication app;
        private UIControlledApplication uiControlledApp;
        private UIApplication uiApp;
        private IExternalApplication addIn;
        private Action startup;
        private Assembly addInAssembly;
        private Document doc;

        private string[] lines = new string[0];
        private int next;                 // index of the next journal line to do
        private int attempted = -1;       // line already announced (retried while waiting)
        private int idled = -1;           // line Idling was raised before
        private DateTime attemptStart;
        private int busy;                 // add-in code running (no Idling then)
        private int ticks;                // nested timer ticks
        private bool finishing, done;
        private readonly Stack<Timer> idleTimers = new Stack<Timer>();
        private readonly List<Form> forms = new List<Form>();        // in the order they opened
        private readonly HashSet<Form> closed = new HashSet<Form>();
        private int balloonsSeen;
        private readonly Control invoker = new Control();       // posts after the add-in's posts
        private int posted;
        private Form postedForm;
        private DateTime postedTime;

        public void Run(string manifest, string model, string journal)
        {
            // What a form's handler throws, called from the message loop.
            System.Threading.ThreadExceptionEventHandler printException = (s, e) => PrintException(e.Exception);
            Application.ThreadException += printException;
            if (journal != null)
                lines = File.ReadAllLines(journal);
            // Revit starts inside its message loop: dialogs shown by OnStartup or the events of the
            // opening are answered by the journal's first lines.
            startup = () => Start(manifest, model);
            invoker.CreateControl();
            StartTimer();
            Application.Run();
            Application.ThreadException -= printException;
        }

        private void Start(string manifest, string model)
        {
            app = new RevitApplication();
            uiControlledApp = new UIControlledApplication(app);
            uiApp = new UIApplication(app);
            Guard(() => LoadAddIn(manifest));
            if (addIn != null)
                Guard(() => Out("startup: " + addIn.OnStartup(uiControlledApp)));

            Guard(() =>
            {
                doc = app.OpenDocumentFile(Path.GetFullPath(model));
                Out("document: " + Path.GetFileName(model));
            });
            if (doc != null)
            {
                View view = new FilteredElementCollector(doc).OfClass(typeof(View)).Cast<View>().FirstOrDefault();
                if (view != null)
                {
                    Out("view: " + Q(view.Name));
                    Guard(() => PrintExceptions(uiControlledApp.ActivateView(uiApp, view)));
                }
            }
            Watch();
            Idle();
        }

        private void LoadAddIn(string manifest)
        {
            XElement addInElement = XDocument.Load(manifest).Descendants("AddIn")
                .First(e => (string)e.Attribute("Type") == "Application");
            string assembly = ((string)addInElement.Element("Assembly")).Trim().Replace('\\', Path.DirectorySeparatorChar);
            string folder = Path.GetDirectoryName(Path.GetFullPath(manifest));
            string addInId = (string)addInElement.Element("AddInId");
            if (addInId != null)
                uiApp.ActiveAddInId = new AddInId(new Guid(addInId.Trim()));
            addInAssembly = Assembly.LoadFrom(Path.Combine(folder, assembly));
            addIn = (IExternalApplication)Activator.CreateInstance(addInAssembly.GetType(((string)addInElement.Element("FullClassName")).Trim(), true));
        }

        // ---- message loop -------------------------------------------------------------------

        /// <summary>Starts a timer (an idle one, or a new one) to tick while the others' Ticks run.</summary>
        private void StartTimer()
        {
            Timer timer;
            if (idleTimers.Count > 0)
                timer = idleTimers.Pop();
            else
            {
                timer = new Timer { Interval = 50 };
                timer.Tick += Tick;
            }
            timer.Start();
        }

        private void Tick(object sender, EventArgs e)
        {
            if (done)
                return;
            // One timer runs at a time; the one whose Tick runs is stopped (Mono spins on a due timer
            // whose Tick is still running).
            Timer timer = (Timer)sender;
            timer.Stop();
            StartTimer();
            ticks++;
            try
            {
                Step();
            }
            catch (Exception ex)
            {
                PrintException(ex);
            }
            finally
            {
                ticks--;
                idleTimers.Push(timer);
            }
        }

        private void Step()
        {
            if (startup != null)
            {
                Action start = startup;
                startup = null;
                start();
                return;
            }
            // Nested in a modal loop that is ending (its dialog closed): let it end first.
            if (ticks > 1 && !Application.OpenForms.Cast<Form>().Any(f => f.Visible && f.Modal))
                return;
            Watch();
            // What the last line posted (the add-in's BeginInvoke) runs before the next line, unless
            // it opened a dialog.
            if (posted > 0 && Current() == postedForm && (DateTime.Now - postedTime).TotalSeconds < TimeoutSeconds)
                return;
            if (next >= lines.Length)
            {
                Finish();
                return;
            }
            int index = next;
            string line = lines[index].Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                next++;
                return;
            }
            if (idled != index)
            {
                idled = index;
                Idle();
                if (next != index)
                    return;     // lines were done while Idling's handlers showed a modal dialog
            }
            if (attempted != index)
            {
                attempted = index;
                attemptStart = DateTime.Now;
                Out("> " + line);
            }
            string waiting;
            try
            {
                waiting = Do(Split(line));
            }
            catch (Exception ex)
            {
                // The host's own failure to do the line (bad arguments ...).
                waiting = null;
                if (next == index)
                    next++;
                Out("failed: line " + (index + 1) + ": " + OneLine(ex.Message));
            }
            if (waiting != null)
            {
                if ((DateTime.Now - attemptStart).TotalSeconds < TimeoutSeconds)
                    return;
                Out("failed: line " + (index + 1) + ": " + waiting);
                next = index + 1;
            }
            Watch();
            posted++;
            postedForm = Current();
            postedTime = DateTime.Now;
            invoker.BeginInvoke(new MethodInvoker(() => posted--));
        }

        /// <summary>The line is about to be done: the next ticks go on with the next line.</summary>
        private void Begin()
        {
            next = attempted + 1;
        }

        private void Finish()
        {
            if (ticks > 1)
            {
                // Something is still blocked in a modal loop: close its dialog, as Esc would.
                Form top = forms.LastOrDefault(f => !f.IsDisposed && f.Visible && f.Modal);
                if (top != null && closed.Add(top))
                    Guard(top.Close);
                return;
            }
            if (finishing)
                return;
            finishing = true;
            Idle();
            Out("> end");
            for (int i = forms.Count - 1; i >= 0; i--)
            {
                Form f = forms[i];
                if (!f.IsDisposed && closed.Add(f))
                    Guard(f.Close);
            }
            if (addIn != null)
                Guard(() => Out("shutdown: " + addIn.OnShutdown(uiControlledApp)));
            done = true;
            Application.ExitThread();
        }

        private void Idle()
        {
            if (busy > 0 || uiControlledApp == null)
                return;
            Guard(() => PrintExceptions(uiControlledApp.RaiseIdling(uiApp)));
            Watch();
        }

        /// <summary>Calls into the add-in as Revit does: what it throws is printed and Revit goes on.</summary>
        private void Guard(Action action)
        {
            busy++;
            try
            {
                action();
            }
            catch (Exception e)
            {
                PrintException(e);
            }
            finally
            {
                busy--;
            }
        }

        // ---- forms and balloons ---------------------------------------------------------------

        /// <summary>Prints the forms opened and the balloons shown since the last call.</summary>
        private void Watch()
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (!f.Visible || forms.Contains(f))
                    continue;
                forms.Add(f);
                if (f.Name == "TaskDialog")
                    Out("taskdialog: " + f.Text + ": " + OneLine(f.Controls.Find("text", true)[0].Text));
                else if (f.GetType().Name == "MessageBoxForm")
                    Out("messagebox: " + f.Text + ": " + OneLine(MessageBoxText(f)));
                else
                    Out("form: " + OneLine(f.Text));
            }
            List<Autodesk.Internal.InfoCenter.ResultItem> balloons = Autodesk.Windows.ComponentManager.InfoCenterPaletteManager.Balloons;
            for (; balloonsSeen < balloons.Count; balloonsSeen++)
                Out("balloon: " + OneLine(balloons[balloonsSeen].Title));
        }

        /// <summary>Mono's message box draws its text itself: it is in one of its private fields.</summary>
        private static string MessageBoxText(Form box)
        {
            foreach (FieldInfo field in box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                if (field.FieldType == typeof(string) && field.Name.Contains("text"))
                    return (string)field.GetValue(box);
            return "";
        }

        /// <summary>The most recently opened form still open.</summary>
        private Form Current()
        {
            for (int i = forms.Count - 1; i >= 0; i--)
                if (!forms[i].IsDisposed && forms[i].Visible)
                    return forms[i];
            return null;
        }

        // ---- output ----------------------------------------------------------------------------

        private static void Out(string text)
        {
            Console.WriteLine(text);
        }

        private static void PrintExceptions(List<Exception> errors)
        {
            foreach (Exception e in errors)
                PrintException(e);
        }

        private static void PrintException(Exception e)
        {
            Out("exception: " + e.GetType().FullName + ": " + OneLine(e.Message));
            for (Exception inner = e.InnerException; inner != null; inner = inner.InnerException)
                Out("inner: " + inner.GetType().FullName + ": " + OneLine(inner.Message));
        }

        private static string OneLine(string text)
        {
            return (text ?? "").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
        }

        /// <summary>A name as printed: quoted when it holds spaces or is empty.</summary>
        private static string Q(string name)
        {
            name = OneLine(name);
            return name.Length == 0 || name.Any(c => char.IsWhiteSpace(c) || c == '"' || c == '=') ? "\"" + name + "\"" : name;
        }

        /// <summary>Splits a journal line into words; "quoted words" may hold spaces.</summary>
        private static List<string> Split(string line)
        {
            List<string> words = new List<string>();
            StringBuilder word = null;
            bool quoted = false;
            foreach (char c in line)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    if (word == null)
                        word = new StringBuilder();
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (word != null)
                        words.Add(word.ToString());
                    word = null;
                }
                else
                {
                    if (word == null)
                        word = new StringBuilder();
                    word.Append(c);
                }
            }
            if (word != null)
                words.Add(word.ToString());
            return words;
        }
    }
}
