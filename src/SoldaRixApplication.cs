/*
 * Adds a Revit ribbon tab with tool, per-building and link panels, and watches the user's
 * selection to warn about walls the add-in cannot configure. OnStartup stores the instance in the
 * static App, hooks the Idling event and runs InitialiseSoldaRix. InitialiseSoldaRix loads the
 * configuration data, creates the document and view managers, then builds the ribbon from that
 * data. From then on, each Idling call runs queued tasks, handles open configuration dialogs when
 * the user leaves the tab, and shows a balloon for newly selected faulty walls. When the active
 * document changes, UpdateUIWithDocument is called to swap the building panel and refresh button
 * images.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows;
using SoldaRix.Datas;
using SoldaRix.Dialogs;
using IWin32Window = System.Windows.Interop.IWin32Window;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Diagnostics;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Drawing.Imaging;
using WinFormsApplication = System.Windows.Forms.Application;

namespace SoldaRix
{
    /// <summary>
    /// Revit loads this class as the add-in entry point, and a single instance is reached from
    /// elsewhere through the static App property.
    /// </summary>
    public class SoldaRixApplication : IExternalApplication
    {
        // Global variablesshared by subcommands
        //

        public static string sTabName = "SoldaRix";

        /// <summary>
        /// Name of the panel holding the fixed tool buttons; BuildRoomTaggerRibbonPanel never hides
        /// a panel with this name.
        /// </summary>
        public static string sToolPanelName = "Outils";
        
        /// <summary>
        /// Name of the links panel, which is also kept visible when building panels are switched.
        /// </summary>
        public static string sAboutPanelName = "Liens";

        /// <summary>
        /// Created when the type is initialised, so Application_Idling can drain it from the first
        /// idle call without going through the lazy property.
        /// </summary>
        private static TaskProcessor taskProcessor = new TaskProcessor();

        /// <summary>
        /// Set in OnStartup before any other setup, so code run later from commands or dialogs can
        /// reach this instance.
        /// </summary>
        public static SoldaRixApplication App { get; set; }

        /// <summary>
        /// Not set at startup; it is refreshed from the Idling sender, so it stays null until the
        /// first idle call.
        /// </summary>
        public UIApplication RevitApplication { get; set; }
        public UIControlledApplication RevitControlledApplication { get; set; }

        /// <summary>
        /// Created in InitialiseSoldaRix; Application_Idling and the Update methods read its
        /// ActiveDocument without a null check on the manager itself.
        /// </summary>
        public SoldaRixDocumentMgr DocumentMgr { get; set; }

        public SoldaRixViewMgr ViewMgr { get; set; }

        /// <summary>
        /// Filled from the server request at startup; InitialiseUI and BuildRoomTaggerRibbonPanel
        /// read its Building list.
        /// </summary>
        public SoldaRix.Datas.SoldaRixConfigurationData SoldaRixConfigurations { get; set; }

        /// <summary>
        /// Created lazily on the first idle call, not at startup.
        /// </summary>
        public SoldaRixUpdater Updater { get; set; }

        /// <summary>
        /// Selection seen on the previous idle call, used to tell newly selected elements from ones
        /// that were already selected.
        /// </summary>
        private List<ElementId> mCurrentSelected;

        /// <summary>
        /// Wall shown in the most recent error balloon; the balloon click handler reads it.
        /// </summary>
        private WallInfo mCurrentSelectedErrorWall;

        /// <summary>
        /// Full path of this assembly, passed to every PushButtonData so Revit can find the command
        /// classes.
        /// </summary>
        private string mAssemblyPath;

        /// <summary>
        /// Name given to the last building panel created by BuildRoomTaggerRibbonPanel.
        /// </summary>
        private string mRoomPanelName;

        /// <summary>
        /// Panel holding the fixed tool buttons; UpdatePanelButtons walks its items.
        /// </summary>
        private RibbonPanel mToolRibbonPanel;

        /// <summary>
        /// Building panel currently shown; ClearRoomTaggerRibbonPanel hides it.
        /// </summary>
        private RibbonPanel mRoomTaggerRibbonPanel;

        /// <summary>
        /// Folder named Resources beside the assembly, ending with a backslash so image file names
        /// can be appended directly.
        /// </summary>
        private string mResourcesFolder;

        /// <summary>
        /// Kept so its image can switch between the on and off icons when room display changes.
        /// </summary>
        private PushButton mActivateRoomsFiltersButton;

        private PushButton mActivateWallsFiltersButton;

        /// <summary>
        /// Set to true at startup; it is only stored here.
        /// </summary>
        public bool ShowHelp { get; set; }

        /// <summary>
        /// Each of these three dialog properties, while non-null, makes Application_Idling watch
        /// for the user leaving the add-in tab.
        /// </summary>
        public ConfigurationMgrDialog CurrentConfigurationMgrDialog { get; set; }

        public ConfigurationMgrDialogV2 CurrentConfigurationMgrDialogV2 { get; set; }
        public ConfigurationMgrDialogV3 CurrentConfigurationMgrDialogV3 { get; set; }

        /// <summary>
        /// Lazy accessor: it recreates the processor if the static field has been set to null.
        /// </summary>
        public static TaskProcessor TaskProcessor
        {
            get
            {
                if(taskProcessor == null)
                {
                    taskProcessor = new TaskProcessor();
                }
                return taskProcessor;
            }
        }

        /*
        *  Function:  Initialise SoldaRix
        *  --------------------
        *
        *  returns: void
        */
        private void InitialiseSoldaRix()
        {
          
            // Triggers the server data syncronisation
            this.SoldaRixConfigurations = Datas.SoldaRixServerConnection.RequestSoldaRixDatas();
            // The configuration data is loaded first because InitialiseUI, called last, builds one
            // ribbon panel per building in it.
            this.DocumentMgr = new SoldaRixDocumentMgr();
            this.ViewMgr = new SoldaRixViewMgr();
            this.ShowHelp = true;
            // The ribbon is built only after the managers exist, since the button update methods
            // read DocumentMgr.
            this.InitialiseUI(); 
        }

        /*
        *  Function:  Startup event
        *  --------------------
        *  Called when Revit AddIn is loaded
        *
        *  returns: Result
        */
        public Result OnStartup(UIControlledApplication application)
        {
            // App must be set before InitialiseSoldaRix, whose setup may run code that reads
            // SoldaRixApplication.App.
            App = this;
            // Created before the Idling hook is attached, because every idle call compares against
            // this list.
            mCurrentSelected = new List<ElementId>();
            this.RevitControlledApplication = application;

            // Idling runs on Revit's UI thread whenever Revit is idle; it drives task processing
            // and selection watching for the whole session.
            application.Idling += Application_Idling;

            this.InitialiseSoldaRix();
            
            // Startup reports success even if the server request returned no buildings; the ribbon
            // then has no building panels.
            return Result.Succeeded;
        }

        /*
        *  Function:  Application_Idling
        *  --------------------
        *  Called on Revit application idling 
        *
        *  returns: void
        */
        private void Application_Idling(object sender, Autodesk.Revit.UI.Events.IdlingEventArgs e)
        {
            // Only the Idling sender gives a UIApplication, so the reference is refreshed on every
            // idle call.
            RevitApplication = sender as UIApplication;

            if (Updater == null)
            {
                Updater = new SoldaRixUpdater();
            }

            // Queued tasks run here, on the UI thread and with a valid UIApplication, which Revit
            // API calls need.
            if (taskProcessor != null)
            {
                taskProcessor.Process(RevitApplication);
            }

            // While a configuration dialog is open, leaving the add-in tab asks the dialog to
            // close; if CloseDialog returns No, the add-in tab is made active again so the dialog
            // keeps its context.
            if (CurrentConfigurationMgrDialog != null)
            {
                // The ribbon or its active tab can be null, for example before the ribbon is
                // built, so both are checked before reading the tab Id.
                if( Autodesk.Windows.ComponentManager.Ribbon != null &&
                    Autodesk.Windows.ComponentManager.Ribbon.ActiveTab != null)
                {
                    if (Autodesk.Windows.ComponentManager.Ribbon.ActiveTab.Id != sTabName)
                    {
                        if(CurrentConfigurationMgrDialog.CloseDialog() == System.Windows.Forms.DialogResult.No)
                        {
                            // The tab is found by comparing each Id with sTabName, the same name
                            // used to create it in InitialiseUI.
                            foreach (Autodesk.Windows.RibbonTab tab in Autodesk.Windows.ComponentManager.Ribbon.Tabs)
                            {
                                if (tab.Id == sTabName)
                                {
                                    Autodesk.Windows.ComponentManager.Ribbon.ActiveTab = tab;
                                    break;
                                }
                            }
                        }

                    }
                }

            }

            // Same tab guard as above, for the second dialog type.
            if (CurrentConfigurationMgrDialogV2 != null)
            {
                if (Autodesk.Windows.ComponentManager.Ribbon != null &&
                    Autodesk.Windows.ComponentManager.Ribbon.ActiveTab != null)
                {
                    if (Autodesk.Windows.ComponentManager.Ribbon.ActiveTab.Id != sTabName)
                    {
                        if (CurrentConfigurationMgrDialogV2.CloseDialog() == System.Windows.Forms.DialogResult.No)
                        {
                            foreach (Autodesk.Windows.RibbonTab tab in Autodesk.Windows.ComponentManager.Ribbon.Tabs)
                            {
                                if (tab.Id == sTabName)
                                {
                                    Autodesk.Windows.ComponentManager.Ribbon.ActiveTab = tab;
                                    break;
                                }
                            }
                        }

                    }
                }

            }

            // Same tab guard as above, for the third dialog type.
            if (CurrentConfigurationMgrDialogV3 != null)
            {
                if (Autodesk.Windows.ComponentManager.Ribbon != null &&
                    Autodesk.Windows.ComponentManager.Ribbon.ActiveTab != null)
                {
                    if (Autodesk.Windows.ComponentManager.Ribbon.ActiveTab.Id != sTabName)
                    {
                        if (CurrentConfigurationMgrDialogV3.CloseDialog() == System.Windows.Forms.DialogResult.No)
                        {
                            foreach (Autodesk.Windows.RibbonTab tab in Autodesk.Windows.ComponentManager.Ribbon.Tabs)
                            {
                                if (tab.Id == sTabName)
                                {
                                    Autodesk.Windows.ComponentManager.Ribbon.ActiveTab = tab;
                                    break;
                                }
                            }
                        }

                    }
                }

            }

            // Selection watching runs only when a document is open and the add-in has an active
            // document record for it.
            if (RevitApplication.ActiveUIDocument != null )
            {
                if(DocumentMgr.ActiveDocument != null)
                {
                    if(DocumentMgr.ActiveDocument.DisplayWallsEnabled == false)
                    {
                        // Returning here skips the snapshot update below, so mCurrentSelected
                        // keeps the selection it held before wall display was turned off.
                        return;
                    }

                    ICollection<ElementId> currentSelected = RevitApplication.ActiveUIDocument.Selection.GetElementIds();

                    foreach (Autodesk.Revit.DB.ElementId elementId in currentSelected) 
                    {
                        // Only elements missing from the previous snapshot count as new, so a wall
                        // that stays selected triggers its balloon once, not on every idle call.
                        ElementId found = mCurrentSelected.Find(x => x == elementId);

                        if (found == null) 
                        {
                            Element el = RevitApplication.ActiveUIDocument.Document.GetElement(elementId);

                            if (el is Wall)
                            {
                                // WallInfo comes from the building analysis of the active
                                // document.
                                WallInfo wi = DocumentMgr.ActiveDocument.BatimentAnalyser.FindWallInfo(el as Wall);

                                // The balloon is shown only for non-bearing walls with rooms on
                                // both sides whose state is anything other than OK.
                                if (wi.mState != WallInfo.EParoiState.KStateOK 
                                    && wi.mInteriorRooms.Count > 0 
                                    && wi.mExteriorRooms.Count > 0
                                    && wi.IsBearing == false)
                                {
                                    DisplayErrorBalloon(wi);
                                }
                            }
                        }
                    }

                    // The snapshot is replaced with the full current selection, so deselected
                    // elements drop out and count as new if they are selected again.
                    mCurrentSelected = currentSelected.ToList();

                }
            }

            
        }


        /*
        *  Function:  Display an information balloon on element selection
        *  --------------------
        *  Display a notification in the bottom right corner of the activer Revit screen
        *  
        *
        *  returns: void
        */
        private void DisplayErrorBalloon(WallInfo wi)
        {
            // Stored so ErrorBalloon_ResultClicked can build its detailed text; a later balloon
            // replaces it.
            mCurrentSelectedErrorWall = wi;
            Autodesk.Internal.InfoCenter.ResultItem infos = new Autodesk.Internal.InfoCenter.ResultItem();

            // The French message starts with a heading, then gets one line per error flag set on
            // the wall.
            string text = "Cette parois possède les erreurs suivantes, empêchant soldarix de la configurer : \r\n";

            // mState is a bit set, so each flag is tested on its own and a wall with several flags
            // gets every matching line.
            if ((wi.mState & WallInfo.EParoiState.kStateMultipleLevels) == WallInfo.EParoiState.kStateMultipleLevels)
            {
                text += "   _ coure sur plusieurs étages différents.\r\n";
                text += "Veuillez modifier le dessin afin de le corriger.\r\n";
            }

            if ((wi.mState & WallInfo.EParoiState.kStateMultipleRoomConfigurations) == WallInfo.EParoiState.kStateMultipleRoomConfigurations)
            {
                text += "   _ coure sur plusieurs pièces de typologie différentes.\r\n";
                text += "Veuillez modifier le dessin afin de le corriger.\r\n";
            }

            // Unlike the two lines above, this one has no line break or correction advice after
            // it.
            if ((wi.mState & WallInfo.EParoiState.KStateRoomUnitialized) == WallInfo.EParoiState.KStateRoomUnitialized)
            {
                text += "   _ coure sur une ou plusieurs pièces non affectées";
            }

            infos.Category = "SoldaRix Informations";
            infos.Title = text;
            infos.TooltipText = "SoldaRix Informations";
            infos.IsFavorite = true;
            infos.IsNew = true;
            // Each balloon subscribes the same handler, which reads mCurrentSelectedErrorWall and
            // not the clicked item.
            infos.ResultClicked += ErrorBalloon_ResultClicked;

            // The balloon appears through the Revit InfoCenter palette.
            Autodesk.Windows.ComponentManager.InfoCenterPaletteManager.ShowBalloon(infos);
        }

        /*
        *  Function:  ErrorBalloon_ResultClicked
        *  --------------------
        *  Called when a user click on a information balloon.
        *  Automatically display more detailed explanation if needed.
        *
        *  returns: void
        */
        void ErrorBalloon_ResultClicked(object sender, Autodesk.Internal.InfoCenter.ResultClickEventArgs e)
        {
            // Null until a balloon has been shown; clicking before that does nothing.
            if(mCurrentSelectedErrorWall != null)
            {
                string text = string.Format("Cette parois possède les erreurs suivantes :\r\n");

                // The detailed dialog covers the multiple-levels and multiple-configurations
                // flags; the unassigned-room flag adds no line here.
                if ((mCurrentSelectedErrorWall.mState & WallInfo.EParoiState.kStateMultipleLevels) == WallInfo.EParoiState.kStateMultipleLevels)
                {
                    text += "  _ Les pièces contenant cette parois ne sont pas toutes au même niveau\r\n";
                }

                if ((mCurrentSelectedErrorWall.mState & WallInfo.EParoiState.kStateMultipleRoomConfigurations) == WallInfo.EParoiState.kStateMultipleRoomConfigurations)
                {
                    // These lists hold the room kinds already written, so each kind appears once
                    // per side.
                    List<string> previousExRoom = new List<string>();
                    List<string> previousInRoom = new List<string>();

                    string textEX = "";
                    string textIN = "";

                    // Builds a comma-separated list of distinct kinds, for example exterior kinds
                    // A, B, A give the text A, B.
                    foreach (RoomInfo ri in mCurrentSelectedErrorWall.mExteriorRooms)
                    {
                        if(previousExRoom.Contains(ri.mRoomKind) == false)
                        {
                            previousExRoom.Add(ri.mRoomKind);

                            if (textEX.Length > 0)
                            {
                                textEX += ", ";
                            }

                            textEX += ri.mRoomKind;

                        }  
                    }

                    foreach (RoomInfo ri in mCurrentSelectedErrorWall.mInteriorRooms)
                    {
                        if (previousInRoom.Contains(ri.mRoomKind) == false)
                        {
                            previousInRoom.Add(ri.mRoomKind);

                            if (textIN.Length > 0)
                            {
                                textIN += ", ";
                            }

                            textIN += ri.mRoomKind;

                        }
                    }

                    // A side with no rooms is described as exterior.
                    if(textEX.Length == 0)
                    {
                        textEX = "Exterieur";
                    }


                    if (textIN.Length == 0)
                    {
                        textIN = "Exterieur";
                    }


                    // The message names both sides' room kinds and asks the user to split the wall
                    // or add spaces.
                    text += "  _ La parois doit délimiter des espaces de même typologie de chaque côté. Or elle sépare d'un côté des pièces de type "+ textEX + "\r\n";
                    text += "    et de l'autre côté des pièces de type " + textIN + "\r\n";
                    text += "    Veuillez subdiviser la paroi / créer les espaces nécessaires pour la rendre configurable.\r\n";
                }

                // A modal Revit task dialog with only an OK button.
                TaskDialog.Show("SoldaRix", text, Autodesk.Revit.UI.TaskDialogCommonButtons.Ok);

                
            }
        }

        /*
       *  Function:  Shutdown event
       *  --------------------
       *  Called when Revit is closed.
       *
       *  returns: Result
       */
        public Result OnShutdown(UIControlledApplication application)
        {

            // Nothing is released on shutdown; the Idling handler is not detached.
            return Result.Succeeded;
        }

        /*
        *  Function:  InitialiseUI
        *  --------------------
        *  Create Revit user interface widgets
        *
        *  returns: void
        */
        private void InitialiseUI()
        {
            // Button commands are resolved from this assembly's path, and images from its
            // Resources folder.
            Assembly a = Assembly.GetExecutingAssembly();
            mAssemblyPath = a.Location;
            mResourcesFolder = System.IO.Path.GetDirectoryName(mAssemblyPath) + @"\Resources\";

            // The tab must exist before any panel is created on it.
            this.RevitControlledApplication.CreateRibbonTab(sTabName);

            mToolRibbonPanel = RevitControlledApplication.CreateRibbonPanel(sTabName, sToolPanelName);


            // The first argument is the internal item name; UpdatePanelButtons finds buttons by
            // this name, and the \n in the label splits it over two lines.
            PushButtonData btnSelectData = new PushButtonData("cmdSelectBuilding", "Type de\nbâtiment", mAssemblyPath, typeof(Commands.SelectBuildingCommand).FullName);
            // Revit requires the availability class to implement IExternalCommandAvailability;
            // here each command class also decides when its own button is enabled.
            btnSelectData.AvailabilityClassName = typeof(Commands.SelectBuildingCommand).FullName;

            // AddItem returns a RibbonItem, cast to PushButton to set its tooltip and image.
            PushButton btnSelect = mToolRibbonPanel.AddItem(btnSelectData) as PushButton;
            btnSelect.ToolTip = "Commande pour sélectionner une typologie.";
            btnSelect.LargeImage = NewBitmapImage(mResourcesFolder + "building_type.png");


            PushButtonData btnRoomList = new PushButtonData("cmdRoomListButton", "Liste des\npièces", mAssemblyPath, typeof(Commands.RoomListCommand).FullName);
            btnRoomList.AvailabilityClassName = typeof(Commands.RoomListCommand).FullName;
            PushButton roomList = mToolRibbonPanel.AddItem(btnRoomList) as PushButton;
            roomList.ToolTip = "Affiche la liste des pièces.";
   
            roomList.LargeImage = NewBitmapImage(mResourcesFolder + "room_list.png");

            PushButtonData btnAutoConfig = new PushButtonData("cmdAutomaticConfig", "Mise en données\nautomatique", mAssemblyPath, typeof(Commands.AutomaticRoomConfiguration).FullName);
            btnAutoConfig.AvailabilityClassName = typeof(Commands.AutomaticRoomConfiguration).FullName;
            PushButton autoData = mToolRibbonPanel.AddItem(btnAutoConfig) as PushButton;
            autoData.ToolTip = "Affiche un dialogue de mise en données automatique.";

            autoData.LargeImage = NewBitmapImage(mResourcesFolder + "auto_data.png");

            PushButtonData btnManualConfig = new PushButtonData("cmdManualConfig", "Mise en données\nmanuelle", mAssemblyPath, typeof(Commands.ManualRoomConfiguration).FullName);
            btnManualConfig.AvailabilityClassName = typeof(Commands.ManualRoomConfiguration).FullName;
            PushButton manData = mToolRibbonPanel.AddItem(btnManualConfig) as PushButton;
            manData.ToolTip = "Permet de démarrer un cycle de configuration manuelle des pièces.";

            manData.LargeImage = NewBitmapImage(mResourcesFolder + "manual_data.png");

              

            PushButtonData btnWallConfigV2Data = new PushButtonData("cmdWallConfigv2", "Configurer les \ncloisons", mAssemblyPath, typeof(Commands.WallConfigurationV2).FullName);
            btnWallConfigV2Data.AvailabilityClassName = typeof(Commands.WallConfigurationV2).FullName;
            PushButton wallConfigV2 = mToolRibbonPanel.AddItem(btnWallConfigV2Data) as PushButton;
            wallConfigV2.ToolTip = "Configuration des cloisons avec le nouveau systeme";

            wallConfigV2.LargeImage = NewBitmapImage(mResourcesFolder + "wall_config_V2.png");

            // This button and the next toggle view filters; both start with the off image, and
            // UpdateUIWithDocument later sets them from the document's state.
            PushButtonData btnDisplayRoomsFilter = new PushButtonData("cmdDisplayRoomsFilters", "Afficher les pièces", mAssemblyPath, typeof(Commands.EnableRoomsDisplayCommand).FullName);
            btnDisplayRoomsFilter.AvailabilityClassName = typeof(Commands.EnableRoomsDisplayCommand).FullName;
            mActivateRoomsFiltersButton = mToolRibbonPanel.AddItem(btnDisplayRoomsFilter) as PushButton;
            mActivateRoomsFiltersButton.ToolTip = "Activer ou desactiver les filtres SoldaRix des pièces pour les vues";
            mActivateRoomsFiltersButton.LargeImage = NewBitmapImage(mResourcesFolder + "GraphicsOff.png");

            PushButtonData btnDisplayWallsFilter = new PushButtonData("cmdDisplayWallsFilters", "Afficher les cloisons", mAssemblyPath, typeof(Commands.EnableWallsDisplayCommand).FullName);
            btnDisplayWallsFilter.AvailabilityClassName = typeof(Commands.EnableWallsDisplayCommand).FullName;
            mActivateWallsFiltersButton = mToolRibbonPanel.AddItem(btnDisplayWallsFilter) as PushButton;
            mActivateWallsFiltersButton.ToolTip = "Activer ou desactiver les filtres SoldaRix des cloisons pour les vues";
            mActivateWallsFiltersButton.LargeImage = NewBitmapImage(mResourcesFolder + "GraphicsOff.png");


            // One panel is built per building in the configuration; each call hides the other
            // building panels, so after this loop only the last building's panel is visible.
            foreach(SoldaRix.Datas.SoldaRixConfigurationData.BuildingConfig buildingConfig in SoldaRixConfigurations.Building)
            {
                BuildRoomTaggerRibbonPanel(buildingConfig.Name);
            }


            // Links panel
            RibbonPanel aboutPanel = RevitControlledApplication.CreateRibbonPanel(sTabName, sAboutPanelName);

            // The links panel is created after the building panels, so it sits after them on the
            // tab.
            PushButtonData btnAboutData = new PushButtonData("cmdAboutSoldaRix", "A Propos", mAssemblyPath, typeof(Commands.SoldaRixLinkCommand).FullName);
            btnAboutData.AvailabilityClassName = typeof(Commands.SoldaRixLinkCommand).FullName;
            PushButton aboutBtn = aboutPanel.AddItem(btnAboutData) as PushButton;

            aboutBtn.LargeImage = NewBitmapImage(mResourcesFolder + "soldarix.png");

            aboutBtn.ToolTip = "Ouvrir le site www.editeur.example dans un navigateur";


            PushButtonData btnFentedorData = new PushButtonData("cmdSignat", "Fentedor", mAssemblyPath, typeof(Commands.FentedorLinkCommand).FullName);
            btnFentedorData.AvailabilityClassName = typeof(Commands.FentedorLinkCommand).FullName;

            // For these two link buttons the small and large images are the same file, and a
            // separate image is shown in the extended tooltip.
            btnFentedorData.Image = NewBitmapImage(mResourcesFolder + "Logo_Fentedor.png");

            btnFentedorData.LargeImage = btnFentedorData.Image;

            btnFentedorData.ToolTipImage = NewBitmapImage(mResourcesFolder + "Logo_Fentedor_tt.png");

            btnFentedorData.ToolTip = "Ouvrir le site www.partenaire-un.example dans un navigateur";


            PushButtonData btnUrsaData = new PushButtonData("cmdUrsa", "URSA", mAssemblyPath, typeof(Commands.UrsaLinkCommand).FullName);
            btnUrsaData.AvailabilityClassName = typeof(Commands.UrsaLinkCommand).FullName;

            btnUrsaData.Image = NewBitmapImage(mResourcesFolder + "Logo_URSA.png");

            btnUrsaData.LargeImage = btnUrsaData.Image;

            btnUrsaData.ToolTipImage = NewBitmapImage(mResourcesFolder + "Logo_URSA_tt.png");

            btnUrsaData.ToolTip = "Ouvrir le site www.partenaire-deux.example dans un navigateur";


            // These two buttons are added only after all their properties are set on the data
            // objects, unlike the About button above.
            aboutPanel.AddItem(btnFentedorData);
            aboutPanel.AddItem(btnUrsaData);

        }


        /*
        *  Function:  UpdateGraphicsWallsOptButton
        *  --------------------
        *  Called when an user change document.
        *  Update the walls filters visibility button.
        *
        *  returns: void
        */
        public void UpdateGraphicsWallsOptButton()
        {
            // The button field is null until InitialiseUI has run, so calls made before that do
            // nothing.
            if(mActivateWallsFiltersButton != null)
            {
                // With no active document the off image is shown, the same as when wall display is
                // disabled.
                if (DocumentMgr.ActiveDocument == null)
                {
                    mActivateWallsFiltersButton.LargeImage = NewBitmapImage(mResourcesFolder + "GraphicsOff.png");
                }
                else
                {
                    if (DocumentMgr.ActiveDocument.DisplayWallsEnabled == false)
                    {
                        mActivateWallsFiltersButton.LargeImage = NewBitmapImage(mResourcesFolder + "GraphicsOff.png");
                    }
                    else
                    {
                        mActivateWallsFiltersButton.LargeImage = NewBitmapImage(mResourcesFolder + "GraphicsOn.png");

                    }
                }
            }
        }

        /*
        *  Function:  UpdateGraphicsRoomsOptButton
        *  --------------------
        *  Called when an user change document.
        *  Update the room filters visibility button.
        *
        *  returns: void
        */
        public void UpdateGraphicsRoomsOptButton()
        {
            // Same null guard and image rule as the walls button, driven by DisplayRoomsEnabled.
            if (mActivateRoomsFiltersButton != null)
            {
                if (DocumentMgr.ActiveDocument == null)
                {
                    mActivateRoomsFiltersButton.LargeImage = NewBitmapImage(mResourcesFolder + "GraphicsOff.png");
                }
                else
                {
                    if (DocumentMgr.ActiveDocument.DisplayRoomsEnabled == false)
                    {
                        mActivateRoomsFiltersButton.LargeImage = NewBitmapImage(mResourcesFolder + "GraphicsOff.png");
                    }
                    else
                    {
                        mActivateRoomsFiltersButton.LargeImage = NewBitmapImage(mResourcesFolder + "GraphicsOn.png");

                    }
                }
            }
        }

        /*
        *  Function:  UpdatePanelButtons
        *  --------------------
        *  Called when an user change document.
        *  Update the room list, walls configuration and external walls configuration buttons to visually show the bilan of current configuration.
        *
        *  returns: void
        */
        public void UpdatePanelButtons()
        {
            // With no active document all counts stay 0, so nbUntyped is 0 and the room list shows
            // its checked image.
            int nbTotal = 0;
            int nbTyped = 0;
            int nbOpen = 0;

            if (DocumentMgr.ActiveDocument != null)
            {
                // CountRoomInfo fills the three counters by reference.
                DocumentMgr.ActiveDocument.BatimentAnalyser.CountRoomInfo(ref nbTotal, ref nbTyped, ref nbOpen);

            }

            // For example, 12 rooms with 9 typed give 3 untyped, and the room list keeps its plain
            // image.
            int nbUntyped = nbTotal - nbTyped;

            // Items are matched by the internal names given in InitialiseUI.
            foreach (RibbonItem item in mToolRibbonPanel.GetItems())
            {
                PushButton btn = item as PushButton;

                if (item.Name == "cmdRoomListButton")
                {

                    // The checked image means every room has a type.
                    if (nbUntyped > 0)
                    {
                        btn.LargeImage = NewBitmapImage(mResourcesFolder + "room_list.png");
                    }
                    else
                    {
                        btn.LargeImage = NewBitmapImage(mResourcesFolder + "room_list_checked.png");
                    }

                }

                bool wallConfigIsInitialized = false;
                if (item.Name == "cmdWallConfig")
                {

                    if (wallConfigIsInitialized == false)
                    {
                        btn.LargeImage = NewBitmapImage(mResourcesFolder + "wall_config.png");
                    }
                    else
                    {
                        btn.LargeImage = NewBitmapImage(mResourcesFolder + "wall_config_checked.png");
                    }

                }

                bool exWallConfigIsInitialized = false;
                if (item.Name == "cmdExWallConfig")
                {

                    if (exWallConfigIsInitialized == false)
                    {
                        btn.LargeImage = NewBitmapImage(mResourcesFolder + "exwall_config.png");
                    }
                    else
                    {
                        btn.LargeImage = NewBitmapImage(mResourcesFolder + "exwall_config_checked.png");
                    }

                }

            }

        }

        /*
        *  Function:  UpdateUIWithDocument
        *  --------------------
        *  Called when an user change document.
        *  Update the ribbon and ui.
        *
        *  returns: void
        */
        public void UpdateUIWithDocument()
        {
            // The previous building panel is hidden first, so a document without a building leaves
            // no building panel shown.
            this.ClearRoomTaggerRibbonPanel();
            
            if(DocumentMgr.ActiveDocument != null)
            { 
                // A null or blank building name means the document has no building selected yet,
                // and no panel is built.
                if(String.IsNullOrWhiteSpace( DocumentMgr.ActiveDocument.CurrentDocumentBuilding) == false)
                {
                    this.BuildRoomTaggerRibbonPanel();
                }
            }

            // The toggle and count images are refreshed even when there is no active document,
            // which resets them to their off or checked states.
            UpdateGraphicsRoomsOptButton();
            UpdateGraphicsWallsOptButton();

            this.UpdatePanelButtons();
        }


        /*
        *  Function:  ClearRoomTaggerRibbonPanel
        *  --------------------
        *  Called when an user change document.
        *  Hide room configuration tool panel.
        *
        *  returns: void
        */
        public void ClearRoomTaggerRibbonPanel()
        {
            // Only the panel stored by the last BuildRoomTaggerRibbonPanel call is hidden.
            if(mRoomTaggerRibbonPanel != null)
            {
                mRoomTaggerRibbonPanel.Visible = false;
            }
        }

        /*
        *  Function:  CreateColorFromHsv
        *  --------------------
        *  Simple RGB color creation
        *
        *  returns: System.Drawing.Color
        */
        private System.Drawing.Color CreateColorFromHsv(double h, double s, double v)
        {
            // Converts hue, saturation and value, each from 0 to 1, into an opaque RGB color.
            double r = 0.0, g = 0.0, b = 0.0;
            // Hue as a whole degree, used only to pick the sector below.
            int hi = (int)(h * 360.0);
            // f is the chroma: the distance from the largest channel to the smallest.
            double f = v * s;
            // h is in 0..1 and hi its angle in degrees: each 60 degree sector has one channel at
            // 0 (i), one at f and one at p.
            double p = f * (1 - Math.Abs((h * 360.0 / 60) % 2 - 1));
            // q is added to every channel at the end to lift the smallest channel from 0 to v
            // minus chroma.
            double q = v - f;
            double i = 0.0;

            // Example with h 0.5, s 0.8, v 0.7: hi is 180, f and p are both 0.56, q is 0.14, and
            // the 180 to 240 branch gives channels 0.14, 0.70 and 0.70, which become 35, 178 and
            // 178.
            if (hi < 60)
            {
                r = f;
                g = p;
                b = i;
            }
            else if (hi < 120)
            {
                r = p;
                g = f;
                b = i;
            }
            else if (hi < 180)
            {
                r = i;
                g = f;
                b = p;
            }
            else if (hi < 240)
            {
                r = i;
                g = p;
                b = f;
            }
            else if (hi < 300)
            {
                r = p;
                g = i;
                b = f;
            }
            else
            {
                r = f;
                g = i;
                b = p;
            }

            // The byte casts truncate, so 178.5 becomes 178; a hue of 1.0 gives 360 and falls to
            // the last sector.
            return System.Drawing.Color.FromArgb(255, (byte)((r + q) * 255), (byte)((g + q) * 255), (byte)((b + q) * 255));
        }

        /*
        *  Function:  GetColor
        *  --------------------
        *  Color by parity list
        *
        *  returns: System.Drawing.Color
        */
        internal System.Drawing.Color GetColor(int index, Random random)
        {
            // Indexes 0 to 15 map to a fixed set of distinct colors, so the first sixteen
            // configurations of a building always get the same colors.
            if (index == 0)
            {
                return System.Drawing.Color.FromArgb(255, 255, 0, 0);
            }
            else if (index == 1)
            {
                return System.Drawing.Color.FromArgb(255, 0, 255, 0);
            }
            else if (index == 2)
            {
                return System.Drawing.Color.FromArgb(255, 0, 0, 255);
            }
            else if (index == 3)
            {
                return System.Drawing.Color.FromArgb(255, 255, 255, 0);
            }
            else if (index == 4)
            {
                return System.Drawing.Color.FromArgb(255, 255, 0, 255);
            }
            else if (index == 5)
            {
                return System.Drawing.Color.FromArgb(255, 0, 255, 255);
            }
            else if (index == 6)
            {
                return System.Drawing.Color.FromArgb(255, 192, 192, 192);
            }
            else if (index == 7)
            {
                return System.Drawing.Color.FromArgb(255, 128, 0, 0);
            }
            else if (index == 8)
            {
                return System.Drawing.Color.FromArgb(255, 128, 128, 0);
            }
            else if (index == 9)
            {
                return System.Drawing.Color.FromArgb(255, 0, 128, 0);
            }
            else if (index == 10)
            {
                return System.Drawing.Color.FromArgb(255, 128, 0, 128);
            }
            else if (index == 11)
            {
                return System.Drawing.Color.FromArgb(255, 0, 128, 128);
            }
            else if (index == 12)
            {
                return System.Drawing.Color.FromArgb(255, 75, 0, 0);
            }
            else if (index == 13)
            {
                return System.Drawing.Color.FromArgb(255, 75, 0, 75);
            }
            else if (index == 14)
            {
                return System.Drawing.Color.FromArgb(255, 0, 75, 75);
            }
            else if (index == 15)
            {
                return System.Drawing.Color.FromArgb(255, 75, 75, 0);
            }
            else
            {
                // From index 16 on, colors come from the caller's Random;
                // BuildRoomTaggerRibbonPanel seeds it with a fixed value, so these colors also
                // repeat for the same configuration order.
                return CreateColorFromHsv(random.NextDouble(), 0.8, 0.7);
            }
        }

        /*
        *  Function:  BuildRoomTaggerRibbonPanel
        *  --------------------
        *  Build the soldarix tool panel with a list of buildings typologie
        *
        *  returns: void
        */
        public void BuildRoomTaggerRibbonPanel(string typologie = "")
        {
            // An empty typology means the active document's building is used;
            // DocumentMgr.ActiveDocument must then be non-null.
            if (typologie == "")
            {
                typologie = DocumentMgr.ActiveDocument.CurrentDocumentBuilding;
            }

            // Set when a panel for this typology already exists, so it is shown again instead of
            // being created twice.
            bool panelAlreadyExists = false;

            if (RevitControlledApplication.GetRibbonPanels() != null)
            {
                // Every panel on the tab other than the tool panel, the links panel and this
                // typology's panel is hidden.
                foreach (RibbonPanel rp in RevitControlledApplication.GetRibbonPanels(sTabName))
                {
                    if (rp.Name != sToolPanelName && rp.Name != typologie && rp.Name != sAboutPanelName)
                    {
                        rp.Visible = false;
                    }
                }

                // A matching panel is shown again and becomes the panel ClearRoomTaggerRibbonPanel
                // will hide.
                foreach (RibbonPanel rp in RevitControlledApplication.GetRibbonPanels(sTabName))
                {
                    if (rp.Name == typologie)
                    {
                        rp.Visible = true;
                        // The shown panel is the one ClearRoomTaggerRibbonPanel hides.
                        mRoomTaggerRibbonPanel = rp;
                        panelAlreadyExists = true;
                    }
                }
            }

            // Panels are created once per typology name; later calls with the same name only
            // change visibility.
            if (panelAlreadyExists == false)
            {
                mRoomPanelName = typologie;
                mRoomTaggerRibbonPanel = RevitControlledApplication.CreateRibbonPanel(sTabName, mRoomPanelName);

                
                // If the typology is not in the configuration data, the empty panel created above
                // is kept and the method returns.
                SoldaRixConfigurationData.BuildingConfig buildingConfig = SoldaRixConfigurations.Building.Where(x => x.Name == typologie).FirstOrDefault();
                if (buildingConfig == null)
                {
                    return;
                }

                // The order of this list sets each button's color and the command number it is
                // bound to.
                List<String> configurations = buildingConfig.mRoomConfigurations.ToList();




                int index = 0;
 
                // All room-type buttons go into one split button on the building panel.
                SplitButtonData btnConfigurationsData = new SplitButtonData("Configurations", "Configurations");

                SplitButton configurationsBtn = mRoomTaggerRibbonPanel.AddItem(btnConfigurationsData) as SplitButton;

                // A fixed seed makes the random colors past index 15 the same on every build of
                // the panel.
                Random rnd = new Random(42);

                foreach (string configuration in configurations)
                {
                    // A 16 by 16 icon with a filled circle in the configuration's color.
                    System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(16, 16);
                    System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap);


                    // Create brush with color
                    System.Drawing.Brush brush = new System.Drawing.SolidBrush(GetColor(index, rnd));

                    // Draw ellipse
                    graphics.FillEllipse(brush, 2, 2, 12, 12);

           

                    // Convert bitmap image to bitmap source
                    MemoryStream ms = new MemoryStream();
                    // The bitmap is written as PNG into memory before the drawing objects are
                    // disposed, because WPF cannot use a System.Drawing bitmap directly.
                    bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    brush.Dispose();
                    graphics.Dispose();
                    bitmap.Dispose();

                    BitmapImage bm = new BitmapImage();

                    bm.BeginInit();
                    // Saving leaves the stream position at its end, so it is rewound before
                    // BitmapImage reads from it.
                    ms.Seek(0, SeekOrigin.Begin);
                    bm.StreamSource = ms;
                    bm.EndInit();



                    // The command is chosen by position: the first configuration is bound to the
                    // class ending in _1, the second to _2, and so on.
                    string commandName = "SoldaRix.Commands.RibbonPanelRoomTypeChangedCommand_" + (index + 1).ToString();

                    //Build split button
                    PushButtonData btnRoomTypeData = new PushButtonData(configuration, configuration, mAssemblyPath, commandName);
                    
                    // The configuration name is both the item name and the label.
                    PushButton roomTypeBtn = configurationsBtn.AddPushButton(btnRoomTypeData);

                    roomTypeBtn.ToolTip = "Commande pour tagguer une pièce avec ce type.";

                    roomTypeBtn.LargeImage = bm;

                    // index counts configurations, keeping color and command number in step.
                    index++;
                }

            }
        }

        /*
        *  Function:  NewBitmapImage
        *  --------------------
        *  Create a bitmap image from a file using the filename as the path
        *
        *  returns: BitmapImage
        */
        public BitmapImage NewBitmapImage(string imageName)
        {
            // imageName must be a full file path; the callers build it from mResourcesFolder.
            return new BitmapImage(new Uri(imageName));
        }
    }
}
