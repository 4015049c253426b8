// Stand-in for Revit's UI API (RevitAPIUI.dll): the add-in interfaces, the UI application, the UI
// document and the Idling / ViewActivated events, written from the add-in's calls, plus the hooks
// the host (stubs/RevitHost) uses to raise the events.
using System;
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// Add-in interfaces and the UI session; UIControlledApplication records panels under their tab
    /// names, adds tabs to the shared ribbon after a duplicate check, and raises Idling and
    /// ViewActivated on the host's call, where ActivateView first makes the view's UIDocument the
    /// active one and reports the view it replaces.
    /// </summary>
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    public class ExternalCommandData
    {
        public UIApplication Application { get; set; }
    }

    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document;
            Selection = new Selection.Selection(document);
        }

        public Document Document { get; private set; }
        public Selection.Selection Selection { get; private set; }
        public View ActiveView { get; internal set; }
    }

    public class UIApplication
    {
        internal readonly List<UIDocument> uiDocuments = new List<UIDocument>();

        public UIApplication(Application application) { Application = application; }

        public Application Application { get; private set; }
        public UIDocument ActiveUIDocument { get; internal set; }
        public AddInId ActiveAddInId { get; set; }
    }

    public class UIControlledApplication
    {
        private readonly List<KeyValuePair<string, RibbonPanel>> panels = new List<KeyValuePair<string, RibbonPanel>>();

        // Revit's own tab for add-in panels made without a tab name.
        private const string AddInsTab = "Add-Ins";

        /// <summary>Starts a fresh UI session: Revit's own ribbon tabs, no balloon.</summary>
        public UIControlledApplication(Application application)
        {
            ControlledApplication = new ControlledApplication(application);
            Autodesk.Windows.ComponentManager.Reset();
        }

        public ControlledApplication ControlledApplication { get; private set; }

        public event EventHandler<IdlingEventArgs> Idling;
        public event EventHandler<ViewActivatedEventArgs> ViewActivated;

        public void CreateRibbonTab(string tabName)
        {
            foreach (Autodesk.Windows.RibbonTab tab in Autodesk.Windows.ComponentManager.Ribbon.Tabs)
                if (tab.Id == tabName)
                    throw new ArgumentException("L'onglet " + tabName + " existe déjà.");
            Autodesk.Windows.ComponentManager.Ribbon.Tabs.Add(new Autodesk.Windows.RibbonTab { Id = tabName, Title = tabName });
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            // Any tab name and panel name are accepted here, even a tab that was never created or
            // a panel name already used on that tab; Revit throws ArgumentException in both cases.
            RibbonPanel panel = new RibbonPanel(panelName);
            panels.Add(new KeyValuePair<string, RibbonPanel>(tabName, panel));
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels() { return GetRibbonPanels(AddInsTab); }

        public List<RibbonPanel> GetRibbonPanels(string tabName)
        {
            List<RibbonPanel> result = new List<RibbonPanel>();
            foreach (KeyValuePair<string, RibbonPanel> p in panels)
                if (p.Key == tabName)
                    result.Add(p.Value);
            return result;
        }

        /// <summary>Host hook: raises Idling with uiApp as sender; returns what the handlers threw.</summary>
        public List<Exception> RaiseIdling(UIApplication uiApp)
        {
            return Handlers.Raise(Idling, uiApp, new IdlingEventArgs());
        }

        /// <summary>
        /// Host hook: makes view the active view of uiApp (its document's UIDocument becomes the
        /// active one) and raises ViewActivated; returns what the handlers threw.
        /// </summary>
        public List<Exception> ActivateView(UIApplication uiApp, View view)
        {
            UIDocument uiDoc = uiApp.uiDocuments.Find(d => d.Document == view.Document);
            if (uiDoc == null)
            {
                uiDoc = new UIDocument(view.Document);
                uiApp.uiDocuments.Add(uiDoc);
            }
            View previous = uiApp.ActiveUIDocument == null ? null : uiApp.ActiveUIDocument.ActiveView;
            uiDoc.ActiveView = view;
            uiApp.ActiveUIDocument = uiDoc;
            return Handlers.Raise(ViewActivated, uiApp, new ViewActivatedEventArgs(view.Document, view, previous));
        }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : EventArgs
    {
    }

    public class ViewActivatedEventArgs : EventArgs
    {
        internal ViewActivatedEventArgs(Document document, View current, View previous)
        {
            Document = document;
            CurrentActiveView = current;
            PreviousActiveView = previous;
        }

        public Document Document { get; private set; }
        public View CurrentActiveView { get; private set; }
        public View PreviousActiveView { get; private set; }
    }
}
