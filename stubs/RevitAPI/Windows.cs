// Stand-in for AdWindows (Autodesk.Windows), written from the add-in's callers: only the ribbon's
// tab list. No other AdWindows type, so that names such as RibbonPanel stay unambiguous.
using System.Collections.ObjectModel;

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        public static RibbonControl Ribbon { get; } = new RibbonControl();
    }

    public class RibbonControl
    {
        public ObservableCollection<RibbonTab> Tabs { get; } = new();
    }

    public class RibbonTab
    {
        public string Name { get; set; }
        public string Title { get; set; }
    }
}
