// Stand-in for Revit's API (RevitAPI.dll): the application (session, shared parameter file, opening documents),
// the controlled application, the creation helpers and the document event, written from the add-in's calls.
// Host hooks, not Revit API: the public constructors of Application (a new session: the schema and updater
// registries are emptied) and ControlledApplication(Application).
using System;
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
            if (DocumentOpened != null)
            {
                foreach (EventHandler<DocumentOpenedEventArgs> handler in DocumentOpened.GetInvocationList())
                {
                    try
                    {
                        handler(this, new DocumentOpenedEventArgs(doc));
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("exception: " + e.GetType().FullName + ": " + e.Message);
                    }
                }
            }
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

namespace Autodesk.Revit.DB.Events
{
    public class DocumentOpenedEventArgs : EventArgs
    {
        internal DocumentOpenedEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }
}
