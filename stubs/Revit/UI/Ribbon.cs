// Stand-in for Revit's ribbon API (RevitAPIUI.dll): panels, push buttons and split buttons, written
// from the add-in's calls. They only record what is made of them. The image members are WPF types,
// as in Revit: under Mono (no WPF) the classes holding them fail to load, so the host never touches
// PushButton, PushButtonData or ButtonData.
using System.Collections.Generic;
using System.Windows.Media;

namespace Autodesk.Revit.UI
{
    public class RibbonPanel
    {
        private readonly List<RibbonItem> items = new List<RibbonItem>();

        internal RibbonPanel(string name)
        {
            Name = name;
            Visible = true;
        }

        public string Name { get; private set; }
        public bool Visible { get; set; }

        /// <summary>
        /// Revit throws an ArgumentException when the panel already holds an item with that name,
        /// but this stub adds the duplicate.
        /// </summary>
        public RibbonItem AddItem(RibbonItemData itemData)
        {
            RibbonItem item;
            PushButtonData push = itemData as PushButtonData;
            if (push != null)
                item = new PushButton(push);
            else
                item = new SplitButton();
            item.Name = itemData.Name;
            items.Add(item);
            return item;
        }

        public IList<RibbonItem> GetItems() { return items; }
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name, string text)
        {
            Name = name;
            Text = text;
        }

        public string Name { get; private set; }
        public string Text { get; set; }
    }

    public abstract class ButtonData : RibbonItemData
    {
        protected ButtonData(string name, string text) : base(name, text) { }

        public ImageSource Image { get; set; }
        public ImageSource LargeImage { get; set; }
        public ImageSource ToolTipImage { get; set; }
        public string ToolTip { get; set; }
    }

    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; private set; }
        public string ClassName { get; private set; }
        public string AvailabilityClassName { get; set; }
    }

    public class SplitButtonData : RibbonItemData
    {
        public SplitButtonData(string name, string text) : base(name, text) { }
    }

    public abstract class RibbonItem
    {
        public string Name { get; internal set; }
        public string ToolTip { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class PushButton : RibbonItem
    {
        internal PushButton(PushButtonData data)
        {
            Name = data.Name;
            ToolTip = data.ToolTip;
            Image = data.Image;
            LargeImage = data.LargeImage;
        }

        public ImageSource Image { get; set; }
        public ImageSource LargeImage { get; set; }
    }

    public class SplitButton : RibbonItem
    {
        private readonly List<PushButton> buttons = new List<PushButton>();

        internal SplitButton() { }

        public PushButton AddPushButton(PushButtonData buttonData)
        {
            PushButton button = new PushButton(buttonData);
            buttons.Add(button);
            return button;
        }
    }
}
