/*
 * Eleven Revit external command classes, numbered 6 to 16, each forward both Execute and
 * IsCommandAvailable to static members of RibbonPanelRoomTypeChangedCommand. Apart from their
 * names, the classes differ only in the integer literal each one passes to the shared Execute. A
 * Revit push button names a single command class, so a separate class is what lets each button
 * carry its own fixed number. These classes hold no state, and the shared code receives the same
 * commandData Revit supplied.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;

namespace SoldaRix.Commands
{
  /// <summary>
  /// Lorsque les commandes de pièces changent de nom, chaque menu pull down appelle le nouveau "RibbonPanelRoomTypeChangedCommand_"
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  public class RibbonPanelRoomTypeChangedCommand_6 : IExternalCommand, IExternalCommandAvailability
  {
    /// <summary>
    /// Revit calls this when the bound button is pressed. The message and elements arguments are
    /// left untouched, so Revit has no error text or elements to report.
    /// </summary>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      // The literal 6 is the only thing that sets this command apart. The shared Execute receives
      // the unchanged commandData, so it works on whatever document is active at the moment of the
      // click.
      RibbonPanelRoomTypeChangedCommand.Execute(commandData, 6);
      // Succeeded is returned whatever the shared call did, so Revit never sees a click as
      // cancelled or failed. An exception thrown by the shared call still propagates and never
      // reaches this line.
      return Result.Succeeded;
    }
    /// <summary>
    /// Revit polls this to decide whether the button is enabled. Every numbered class delegates to
    /// the same check, so all eleven buttons are enabled or disabled together.
    /// </summary>
    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
      return RibbonPanelRoomTypeChangedCommand.IsCommandAvailable(applicationData, selectedCategories);
    }
  }

  /// <summary>
  /// Manual mode means Revit opens no transaction around Execute. Any model change made on behalf
  /// of this command must therefore start and commit its own transaction.
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  public class RibbonPanelRoomTypeChangedCommand_7 : IExternalCommand, IExternalCommandAvailability
  {
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      // The number is fixed in code rather than read from commandData. Supporting another number
      // means adding one more class that follows this pattern.
      RibbonPanelRoomTypeChangedCommand.Execute(commandData, 7);
      return Result.Succeeded;
    }
    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
      return RibbonPanelRoomTypeChangedCommand.IsCommandAvailable(applicationData, selectedCategories);
    }
  }

  [Transaction(TransactionMode.Manual)]
  public class RibbonPanelRoomTypeChangedCommand_8 : IExternalCommand, IExternalCommandAvailability
  {
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      RibbonPanelRoomTypeChangedCommand.Execute(commandData, 8);
      return Result.Succeeded;
    }
    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
      return RibbonPanelRoomTypeChangedCommand.IsCommandAvailable(applicationData, selectedCategories);
    }
  }

  [Transaction(TransactionMode.Manual)]
  public class RibbonPanelRoomTypeChangedCommand_9 : IExternalCommand, IExternalCommandAvailability
  {
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      RibbonPanelRoomTypeChangedCommand.Execute(commandData, 9);
      return Result.Succeeded;
    }
    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
      return RibbonPanelRoomTypeChangedCommand.IsCommandAvailable(applicationData, selectedCategories);
    }
  }

  [Transaction(TransactionMode.Manual)]
  public class RibbonPanelRoomTypeChangedCommand_10 : IExternalCommand, IExternalCommandAvailability
  {
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      RibbonPanelRoomTypeChangedCommand.Execute(commandData, 10);
      return Result.Succeeded;
    }
    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
      return RibbonPanelRoomTypeChangedCommand.IsCommandAvailable(applicationData, selectedCategories);
    }
  }

  [Transaction(TransactionMode.Manual)]
  public class RibbonPanelRoomTypeChangedCommand_11 : IExternalCommand, IExternalCommandAvailability
  {
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      RibbonPanelRoomTypeChangedCommand.Execute(commandData, 11);
      return Result.Succeeded;
    }
    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
      return RibbonPanelRoomTypeChangedCommand.IsCommandAvailable(applicationData, selectedCategories);
    }
  }

  [Transaction(TransactionMode.Manual)]
  public class RibbonPanelRoomTypeChangedCommand_12 : IExternalCommand, IExternalCommandAvailability
  {
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      // The literals run consecutively from 6 to 16 across the classes, and each one matches its
      // class name's suffix. If a literal differed from its suffix, the click would be handled
      // under another number.
      RibbonPanelRoomTypeChangedCommand.Execute(commandData, 12);
      return Result.Succeeded;
    }
    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
      return RibbonPanelRoomTypeChangedCommand.IsCommandAvailable(applicationData, selectedCategories);
    }
  }

  [Transaction(TransactionMode.Manual)]
  public class RibbonPanelRoomTypeChangedCommand_13 : IExternalCommand, IExternalCommandAvailability
  {
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      RibbonPanelRoomTypeChangedCommand.Execute(commandData, 13);
      return Result.Succeeded;
    }
    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
      return RibbonPanelRoomTypeChangedCommand.IsCommandAvailable(applicationData, selectedCategories);
    }
  }

  [Transaction(TransactionMode.Manual)]
  public class RibbonPanelRoomTypeChangedCommand_14 : IExternalCommand, IExternalCommandAvailability
  {
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      RibbonPanelRoomTypeChangedCommand.Execute(commandData, 14);
      return Result.Succeeded;
    }
    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
      return RibbonPanelRoomTypeChangedCommand.IsCommandAvailable(applicationData, selectedCategories);
    }
  }

  [Transaction(TransactionMode.Manual)]
  public class RibbonPanelRoomTypeChangedCommand_15 : IExternalCommand, IExternalCommandAvailability
  {
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      RibbonPanelRoomTypeChangedCommand.Execute(commandData, 15);
      return Result.Succeeded;
    }
    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
      return RibbonPanelRoomTypeChangedCommand.IsCommandAvailable(applicationData, selectedCategories);
    }
  }

  [Transaction(TransactionMode.Manual)]
  public class RibbonPanelRoomTypeChangedCommand_16 : IExternalCommand, IExternalCommandAvailability
  {
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      RibbonPanelRoomTypeChangedCommand.Execute(commandData, 16);
      return Result.Succeeded;
    }
    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
      // This is the same shared availability rule the other ten classes use, and it does not take
      // the number 16 into account.
      return RibbonPanelRoomTypeChangedCommand.IsCommandAvailable(applicationData, selectedCategories);
    }
  }

}
