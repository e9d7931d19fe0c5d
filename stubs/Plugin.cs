/*
 * Stand-in for the back office's plug-in API: a tab page the host opens and closes, and the menu
 * group of items that a navigation-bar plug-in hands to the host.
 */
using System.Windows.Forms;

namespace Resto.BackApi.Core
{
    public abstract class PluginTabPageBase
    {
        protected PluginTabPageBase(string title)
        {
            Title = title;
        }

        public string Title { get; }

        public abstract UserControl CreateControl();

        public abstract bool LoadData(UserControl control);

        public abstract string GetTabPageId();

        /// <summary>Called by the host before it closes the tab; true lets the tab close.</summary>
        public virtual bool Closed(UserControl control)
        {
            return true;
        }
    }
}

namespace Resto.BackApi.Core.Plugin
{
    /// <summary>Handed in by the host; the plug-in keeps it if it needs the host later.</summary>
    public interface IPluginAdapter
    {
    }

    public interface INavBarPlugin
    {
        /// <summary>The group to show, or null to show none.</summary>
        MenuGroup MenuGroup { get; }

        void SetAdapter(IPluginAdapter adapter);
    }

    public class MenuGroup
    {
        public MenuGroup(string name, BaseMenuItem[] items, string id)
        {
            Name = name;
            Items = items;
        }

        public string Name { get; }

        public BaseMenuItem[] Items { get; }
    }

    public abstract class BaseMenuItem
    {
        protected BaseMenuItem(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    public class MenuItem : BaseMenuItem
    {
        public MenuItem(PluginTabPageBase tabPage, string id) : base(id)
        {
            TabPage = tabPage;
        }

        public PluginTabPageBase TabPage { get; }
    }
}
