/*
 * Registers the settings tab with the back office. CreateControl builds the settings control and
 * its controller, and LoadData hands off to the controller and always reports success.
 */
using Resto.BackApi.Core;
using System.Windows.Forms;
using Resto.UI.Common.Helpers;

namespace LormeDor.Back.Plugins.PaymentIntegration
{
    public class CoreSettingsTabPage : PluginTabPageBase
    {
        PaymentIntegrationContoller Controller;

        public CoreSettingsTabPage() : base("Основные настройки")
        {
        }

        public override UserControl CreateControl()
        {
            CoreSettingsUserControl control = new CoreSettingsUserControl();
            Controller = new PaymentIntegrationContoller(control);
            return control;
        }

        public override bool LoadData(UserControl control)
        {
            // Controller is assigned in CreateControl, so CreateControl must run before LoadData.
            Controller.OnLoadData();
            return true;
        }

        public override string GetTabPageId()
        {
            return "Payment_Integration_Core_Settings";
        }

        public override bool Closed(UserControl control)
        {
            return base.Closed(control);
        }
    }
}
