/*
 * Binds the add-in's two shared parameters to the Revit document: the room-kind parameter to the
 * Rooms category and the wall-state parameter to Walls, both as instance parameters in the Data
 * group. It reads their definitions from a shared-parameter file in a Resources folder beside the
 * executing assembly. To do so it points the application at that file for the duration of the call
 * and then restores the user's previous file. A missing file, group or definition turns the
 * matching step into a no-op.
 */
using Autodesk.Revit.DB;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SoldaRix.Datas
{
  public class SoldaRixSharedParameters
  {
    /// <summary>
    /// These names must equal the group and definition names in the resource file, because the
    /// lookups compare them exactly.
    /// </summary>
    public static string sRoomKindParameterName = "SoldaRix_Room";
		public static string sWallStateParameterName = "SoldaRix_WallState";
    public static string sSoldaRixSharedParameterFileName = "SoldaRix_SharedParameters.txt";
    public static string sSoldaRixSharedParameterGroupName = "SoldaRix";

    public static void InitialiseDocument(SoldaRixDocument doc)
    {
      string soldaRixSharedParameterFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Resources\\", sSoldaRixSharedParameterFileName);

      string previousSharedParameterFilePath = doc.RevitDocument.Application.SharedParametersFilename;
      // OpenSharedParameterFile reads whatever path the application currently holds, so the path
      // is switched first.
      doc.RevitDocument.Application.SharedParametersFilename = soldaRixSharedParameterFilePath;

      DefinitionFile definitionFile = doc.RevitDocument.Application.OpenSharedParameterFile();
      if (definitionFile != null)
      {
        DefinitionGroup definitionGroup = definitionFile.Groups
            .Where(x => x.Name == sSoldaRixSharedParameterGroupName)
            .FirstOrDefault();
        if (definitionGroup != null)
        {

          var definition = definitionGroup.Definitions
            .Where(x => x.Name == sRoomKindParameterName)
              .FirstOrDefault() as ExternalDefinition;
          if (definition != null)
          {
            CategorySet categorySet = doc.RevitDocument.Application.Create.NewCategorySet();
            Category category = Category.GetCategory(doc.RevitDocument, BuiltInCategory.OST_Rooms);
            categorySet.Insert(category);
            InstanceBinding binding = doc.RevitDocument.Application.Create.NewInstanceBinding(categorySet);

            BindingMap bindingMap = doc.RevitDocument.ParameterBindings;
            // Skips definitions that are already bound, so repeated calls leave an existing
            // binding as it is.
            if (!bindingMap.Contains(definition))
            {
              {
                bindingMap.Insert(definition,
                                  binding,
                                  BuiltInParameterGroup.PG_DATA);
              }
            }
          }

          definition = definitionGroup.Definitions
            .Where(x => x.Name == sWallStateParameterName)
              .FirstOrDefault() as ExternalDefinition;
          if (definition != null)
          {
            CategorySet categorySet = doc.RevitDocument.Application.Create.NewCategorySet();
            Category category = Category.GetCategory(doc.RevitDocument, BuiltInCategory.OST_Walls);
            categorySet.Insert(category);
            InstanceBinding binding = doc.RevitDocument.Application.Create.NewInstanceBinding(categorySet);

            BindingMap bindingMap = doc.RevitDocument.ParameterBindings;
            if (!bindingMap.Contains(definition))
            {
              {
                bindingMap.Insert(definition,
                                  binding,
                                  BuiltInParameterGroup.PG_DATA);
              }
            }
          }
        }
      }
      // Restores the user's setting so that their own shared-parameter file is in effect again.
      doc.RevitDocument.Application.SharedParametersFilename = previousSharedParameterFilePath;
    }



  }
}
