/*
 * Ribbon commands that each hand one fixed web address to Process.Start, which passes it to the
 * operating system's default handler. The returned Process is disposed at once, since nothing
 * waits on it; Process.Start can return null when it starts no new process, which the
 * null-conditional call allows for. All three commands are available at all times, with or without
 * an open document.
 */
using System.Diagnostics;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Architecture;
using WpfMessageBox = System.Windows.MessageBox;
using WpfMessageBoxButton = System.Windows.MessageBoxButton;
using WpfMessageBoxResult = System.Windows.MessageBoxResult;

namespace SoldaRix.Commands
{
    [Transaction(TransactionMode.Manual)]
    public class SoldaRixLinkCommand : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Success is reported as soon as the address is handed off; an exception from
            // Process.Start is not caught here.
            Process.Start("www.product-site.example")?.Dispose();
            return Result.Succeeded;
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return true;
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class FentedorLinkCommand : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Process.Start("www.partner-one.example")?.Dispose();
            return Result.Succeeded;
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return true;
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class UrsaLinkCommand : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Process.Start("www.partner-two.example")?.Dispose();
            return Result.Succeeded;
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return true;
        }
    }
}
