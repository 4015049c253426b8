// Stand-in for Revit's API (RevitAPI.dll): the application (session, shared parameter file, opening documents),
// the controlled application, the creation helpers and the document event, written from the add-in's calls.
// Host hooks, not Revit API: the public constructors of Application (a new session: the schema and updater
// registries are emptied) and ControlledApplication(Application).
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        public Application()
        {
            Schema.sAll.Clear();
            UpdaterRegistry.Clear();
            Create = new Creation.Application();
        }

        public Creation.Application Create { get; }
        public string SharedParametersFilename { get; set; }

        // Null when no file is set or it does not exist; read again at each call.
        public DefinitionFile OpenSharedParameterFile() => DefinitionFile.Open(SharedParametersFilename);

        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;

        // Reads the model file; DocumentOpened is raised with this application as sender. What a handler throws
        // is reported and the other handlers still run, as in Revit.
        public Document OpenDocumentFile(string modelPath)
        {
            Document doc = new Document(this, modelPath);
            Handlers.Raise(DocumentOpened, this, new DocumentOpenedEventArgs(doc)).ForEach(Handlers.Report);
            return doc;
        }
    }

    public class ControlledApplication
    {
        readonly Application mApplication;
        public ControlledApplication(Application application) { mApplication = application; }

        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened
        {
            add { mApplication.DocumentOpened += value; }
            remove { mApplication.DocumentOpened -= value; }
        }
    }
}

namespace Autodesk.Revit.Creation
{
    public class Application
    {
        internal Application() { }
        public CategorySet NewCategorySet() => new CategorySet();
        public InstanceBinding NewInstanceBinding(CategorySet categories) => new InstanceBinding(categories);
        public TypeBinding NewTypeBinding(CategorySet categories) => new TypeBinding(categories);
    }
}

namespace Autodesk.Revit.DB
{
    internal static class Handlers
    {
        // Revit calls each handler on its own and goes on when one throws: returns what they threw.
        internal static List<Exception> Raise<T>(EventHandler<T> handlers, object sender, T args) where T : EventArgs
        {
            List<Exception> errors = new List<Exception>();
            if (handlers == null)
                return errors;
            foreach (EventHandler<T> handler in handlers.GetInvocationList())
            {
                try { handler(sender, args); }
                catch (Exception e) { errors.Add(e); }
            }
            return errors;
        }

        // What an add-in threw, printed as the host prints it.
        internal static void Report(Exception e) => Console.WriteLine("exception: " + e.GetType().FullName + ": " + e.Message);
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class DocumentOpenedEventArgs : EventArgs
    {
        internal DocumentOpenedEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }
}
