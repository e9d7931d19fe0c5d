/*
 * Stand-in for the back office's background tasks: the action runs on a worker thread with a
 * context in which the plug-in can turn off the cancel button the host would show.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Resto.BackApi.Core.BackgroundTask
{
    public class BackgroundTaskContext
    {
        public bool UiCancellationEnabled { get; private set; } = true;

        public void DisableUiCancellation()
        {
            UiCancellationEnabled = false;
        }
    }
}

namespace Resto.BackApi.Core.BackgroundTask.Extensions
{
    public static class BackgroundTaskExtensions
    {
        public static Task StartBackgroundTask(this Control control, Action<BackgroundTaskContext> action)
        {
            return Task.Run(() => action(new BackgroundTaskContext()));
        }
    }
}
