/*
 * Does the back office's part for the plug-in: opens the store file for the given login, loads the
 * plug-in and shows its menu group. A button opens its item's page in a tab, and a tab closes
 * through the host: the page's Closed, then the control is disposed.
 *
 * Usage: PaymentIntegrationExample.exe <store.json> <login>
 */
using LormeDor.Back.Plugins.PaymentIntegration;
using Resto.BackApi.Core;
using Resto.BackApi.Core.Plugin;
using Resto.Framework.Data;
using System;
using System.Linq;
using System.Windows.Forms;
using MenuItem = Resto.BackApi.Core.Plugin.MenuItem;

static class Program
{
    /// <summary>
    /// Empty adapter: SetAdapter needs one, and the example hands the plug-in nothing through it.
    /// </summary>
    class HostAdapter : IPluginAdapter
    {
    }

    [STAThread]
    static void Main(string[] args)
    {
        // args[0] is the store file and args[1] the login. The store is opened before the plug-in
        // is built or asked for its group, because the login the group depends on is read from the
        // store (User.GetCurrentLogin goes through EntityManager.INSTANCE).
        EntityManager.INSTANCE = new EntityManager(args[0], args[1]);
        var plugin = new PaymentIntegrationPlugin();
        plugin.SetAdapter(new HostAdapter());
        var group = plugin.MenuGroup;
        // Null means the group is not shown for this login, so the program ends without opening a
        // window.
        if (group == null)
        {
            Console.WriteLine($"The menu group is hidden for login '{args[1]}'.");
            return;
        }
        Application.Run(new HostWindow(group));
    }

    class HostWindow : Form
    {
        readonly TabControl tabs = new TabControl { Dock = DockStyle.Fill };

        public HostWindow(MenuGroup group)
        {
            Text = group.Name;
            Width = 1000;
            Height = 600;
            var bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            // Only MenuItem entries get a button; any other BaseMenuItem kind in the group is
            // skipped.
            foreach (MenuItem item in group.Items.OfType<MenuItem>())
            {
                var button = new Button { Text = item.Id, AutoSize = true };
                // Each pass of foreach has its own item variable, so each button opens its own
                // item and not the last one.
                button.Click += (s, e) => Open(item);
                bar.Controls.Add(button);
            }
            var close = new Button { Text = "Close tab", AutoSize = true };
            close.Click += (s, e) => { if (tabs.SelectedTab != null) CloseTab(tabs.SelectedTab); };
            bar.Controls.Add(close);
            // The tabs are added before the bar so that docking places the bar first along the
            // top, and Fill then takes only the space left below it.
            Controls.Add(tabs);
            Controls.Add(bar);
            FormClosing += (s, e) =>
            {
                // The pages are copied to a list because CloseTab removes them while the loop
                // runs. One refusing tab keeps Cancel true through |=, but the tabs after it are
                // still asked and may close.
                foreach (TabPage tab in tabs.TabPages.Cast<TabPage>().ToList())
                    e.Cancel |= !CloseTab(tab);
            };
        }

        void Open(MenuItem item)
        {
            // The page's id becomes the TabPage name, so a second click on the same item selects
            // the open tab instead of adding another.
            string id = item.TabPage.GetTabPageId();
            if (!tabs.TabPages.ContainsKey(id))
            {
                var control = item.TabPage.CreateControl();
                var tab = new TabPage(item.TabPage.Title) { Name = id, Tag = item.TabPage };
                tab.Controls.Add(control);
                tabs.TabPages.Add(tab);
                // Data is loaded only after the control sits in a tab on the form; LoadData's
                // result is not checked here.
                item.TabPage.LoadData(control);
            }
            tabs.SelectedTab = tabs.TabPages[id];
        }

        bool CloseTab(TabPage tab)
        {
            // Open puts exactly one control in each tab, so the first child is the page's control.
            var control = (UserControl)tab.Controls[0];
            // When Closed returns false, the tab stays open and its control stays alive.
            if (!((PluginTabPageBase)tab.Tag).Closed(control))
                return false;
            // The tab is removed before its control is disposed. Disposing is the last step of a
            // close.
            tabs.TabPages.Remove(tab);
            control.Dispose();
            return true;
        }
    }
}
