// Stand-in for Revit's AdWindows.dll: the ribbon's tabs (ComponentManager.Ribbon) and the InfoCenter
// balloons, written from the add-in's calls. Balloons are recorded (ComponentManager
// .InfoCenterPaletteManager.Balloons) and ResultItem.Click() is the host's hook for a user's click.
using System;
using System.Collections.Generic;
using Autodesk.Internal.InfoCenter;

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        public static RibbonControl Ribbon { get; private set; }
        public static InfoCenterPaletteManager InfoCenterPaletteManager { get; private set; }

        static ComponentManager() { Reset(); }

        /// <summary>A fresh session: Revit's own tabs, the first one active, no balloon.</summary>
        internal static void Reset()
        {
            Ribbon = new RibbonControl();
            foreach (string id in new[] { "Architecture", "Structure", "Systems", "Insert", "Annotate", "Analyze",
                                          "Massing & Site", "Collaborate", "View", "Manage", "Add-Ins", "Modify" })
                Ribbon.Tabs.Add(new RibbonTab { Id = id, Title = id });
            Ribbon.ActiveTab = Ribbon.Tabs[0];
            InfoCenterPaletteManager = new InfoCenterPaletteManager();
        }
    }

    public class RibbonControl
    {
        public RibbonControl() { Tabs = new List<RibbonTab>(); }

        public List<RibbonTab> Tabs { get; private set; }
        public RibbonTab ActiveTab { get; set; }
    }

    public class RibbonTab
    {
        public string Id { get; set; }
        public string Title { get; set; }
    }

    public class InfoCenterPaletteManager
    {
        public InfoCenterPaletteManager() { Balloons = new List<ResultItem>(); }

        /// <summary>Host hook: the balloons shown, oldest first.</summary>
        public List<ResultItem> Balloons { get; private set; }

        public void ShowBalloon(ResultItem resultItem) { Balloons.Add(resultItem); }
    }
}

namespace Autodesk.Internal.InfoCenter
{
    public class ResultItem
    {
        public string Category { get; set; }
        public string Title { get; set; }
        public string TooltipText { get; set; }
        public bool IsFavorite { get; set; }
        public bool IsNew { get; set; }

        public event EventHandler<ResultClickEventArgs> ResultClicked;

        /// <summary>Host hook: the user clicks the balloon.</summary>
        public void Click()
        {
            if (ResultClicked != null)
                ResultClicked(this, new ResultClickEventArgs());
        }
    }

    public class ResultClickEventArgs : EventArgs
    {
    }
}
