/*
 * Keeps the control it was given. When the tab loads data, it starts a background task on that
 * control whose only step turns off cancellation from the UI. Any exception thrown while starting
 * the task is caught and ignored, so loading never fails here.
 */
using LormeDor.Back.Plugins.PaymentIntegration;
using Resto.BackApi.Core.BackgroundTask;
using Resto.BackApi.Core.BackgroundTask.Extensions;
using Resto.UI.Common;
using Resto.UI.Common.Helpers;
using System.Windows.Forms;
using Resto.Data;
using Resto.Framework.Data;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using Resto.Common.Plugins;

namespace LormeDor.Back.Plugins.PaymentIntegration
{
    class PaymentIntegrationContoller
    {
        private readonly UserControl UserControl;

        public PaymentIntegrationContoller(UserControl userControl)
        {
            UserControl = userControl;
        }

        public void OnLoadData()
        {
            try
            {
                UserControl.StartBackgroundTask(
                    context =>
                    {
                        context.DisableUiCancellation();
                    });

            }
            catch
            {
            }
        }
    }
}
