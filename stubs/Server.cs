/*
 * Stand-in for the back office's server and its UI helpers. An update call writes each record it
 * carries into the entity store, which saves the store file; a call runs when the helper makes it.
 */
using Resto.Data;
using Resto.Framework.Data;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Resto.UI.Common
{
    public static class ServiceClientFactory
    {
        public static readonly FrontUpdateService FrontUpdateService = new FrontUpdateService();
    }

    public class FrontUpdateService
    {
        public Func<object> UpdatePluginSettings(List<ByValue<PluginSettings>> settings)
        {
            return () =>
            {
                foreach (var setting in settings)
                    EntityManager.INSTANCE.Save(setting.Value, setting.Value.Id);
                return null;
            };
        }
    }

    public class AsyncCallHelper<T>
    {
        public T Call(Func<T> call)
        {
            return call();
        }
    }
}

namespace Resto.UI.Common.Helpers
{
    public static class GuiUtil
    {
        public static void ShowErrorMessage(IWin32Window owner, string message, string caption)
        {
            MessageBox.Show(owner, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
