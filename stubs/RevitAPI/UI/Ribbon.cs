// Stand-in for Revit's API (Autodesk.Revit.UI), written from the add-in's callers: the ribbon an
// add-in builds at start-up. UIControlledApplication records the tabs, panels and buttons made, so a
// host can list them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.UI
{
    public class UIControlledApplication
    {
        /// <summary>The tab that panels made without a tab name go to.</summary>
        public const string AddInsTab = "Add-Ins";

        private readonly Dictionary<string, List<RibbonPanel>> _panels = new() { [AddInsTab] = new List<RibbonPanel>() };

        public RibbonPanel CreateRibbonPanel(string panelName) => CreateRibbonPanel(AddInsTab, panelName);

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (string.IsNullOrEmpty(panelName)) throw new Autodesk.Revit.Exceptions.ArgumentException("The panel name is empty.");
            if (!_panels.TryGetValue(tabName ?? string.Empty, out var panels))
                throw new Autodesk.Revit.Exceptions.ArgumentException($"There is no tab named '{tabName}'.");
            if (panels.Any(p => p.Name == panelName))
                throw new Autodesk.Revit.Exceptions.ArgumentException($"The tab '{tabName}' already has a panel named '{panelName}'.");
            var panel = new RibbonPanel(panelName);
            panels.Add(panel);
            return panel;
        }

        public void CreateRibbonTab(string tabName)
        {
            if (string.IsNullOrEmpty(tabName)) throw new Autodesk.Revit.Exceptions.ArgumentException("The tab name is empty.");
            if (_panels.ContainsKey(tabName)) throw new Autodesk.Revit.Exceptions.ArgumentException($"A tab named '{tabName}' already exists.");
            _panels[tabName] = new List<RibbonPanel>();
            Autodesk.Windows.ComponentManager.Ribbon.Tabs.Add(new Autodesk.Windows.RibbonTab { Name = tabName, Title = tabName });
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName) =>
            _panels.TryGetValue(tabName, out var panels) ? panels.ToList() : throw new Autodesk.Revit.Exceptions.ArgumentException($"There is no tab named '{tabName}'.");

        /// <summary>Stand-in only: the tabs made so far, the Add-Ins tab first.</summary>
        public IList<string> GetRibbonTabNames() => _panels.Keys.ToList();
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> _items = new();

        internal RibbonPanel(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public RibbonItem AddItem(RibbonItemData itemData) => Add(itemData);

        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2) => new List<RibbonItem> { Add(item1), Add(item2) };

        public IList<RibbonItem> GetItems() => _items.ToList();

        private RibbonItem Add(RibbonItemData data)
        {
            if (data == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("itemData");
            if (_items.Any(i => i.Name == data.Name))
                throw new Autodesk.Revit.Exceptions.ArgumentException($"The panel already has an item named '{data.Name}'.");
            // This stub only builds push buttons and throws for any other item data; Revit also
            // adds pulldown buttons, split buttons, combo boxes and text boxes.
            RibbonItem item = data switch
            {
                PushButtonData push => new PushButton(push),
                _ => throw new Autodesk.Revit.Exceptions.ArgumentException("The stand-in only makes push buttons."),
            };
            _items.Add(item);
            return item;
        }
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name) { Name = name; }

        public string Name { get; }
        public string ToolTip { get; set; }

        /// <summary>
        /// Empty in this stub, so the help is not kept; Revit attaches it to the item for F1.
        /// </summary>
        public void SetContextualHelp(ContextualHelp contextualHelp) { }
    }

    public abstract class ButtonData : RibbonItemData
    {
        protected ButtonData(string name, string text, string assemblyName, string className) : base(name)
        {
            Text = text;
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string Text { get; }
        public string AssemblyName { get; }
        public string ClassName { get; }
    }

    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className)
            : base(name, text, assemblyName, className) { }
    }

    public class RibbonItem
    {
        internal RibbonItem(RibbonItemData data)
        {
            Name = data.Name;
        }

        public string Name { get; }
        public string ItemText { get; set; }
    }

    public class RibbonButton : RibbonItem
    {
        internal RibbonButton(ButtonData data) : base(data)
        {
            ItemText = data.Text;
        }

        /// <summary>A WPF ImageSource in Revit; the stand-in builds without WPF, so any object.</summary>
        public object LargeImage { get; set; }
    }

    public class PushButton : RibbonButton
    {
        internal PushButton(PushButtonData data) : base(data)
        {
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
        }

        public string AssemblyName { get; }
        public string ClassName { get; }
    }

    /// <summary>
    /// Revit's enum also has ChmFile and ContextId.
    /// </summary>
    public enum ContextualHelpType
    {
        None,
        Url,
    }

    public class ContextualHelp
    {
        /// <summary>
        /// Both arguments are ignored in this stub; Revit keeps the help type and path.
        /// </summary>
        public ContextualHelp(ContextualHelpType helpType, string helpPath)
        {
        }
    }
}
