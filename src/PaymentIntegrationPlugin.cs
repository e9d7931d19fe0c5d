/*
 * Adds a payment integration menu group to the back office, shown only to administrators or to
 * users holding the CashADM role, with one item for core settings and one for the weekly time-slot
 * grid.
 */
using Resto.BackApi.Core;
using Resto.BackApi.Core.Plugin;
using Resto.Data;
using Resto.Framework.Data;
using System.Collections.Generic;
using System.Linq;

namespace LormeDor.Back.Plugins.PaymentIntegration
{
	public class PaymentIntegrationPlugin : INavBarPlugin
	{
		public MenuGroup MenuGroup
		{
			get
			{
				var currentUserLogin = User.GetCurrentLogin();
				User currentUser = EntityManager.INSTANCE.GetAll<User>().FirstOrDefault(u => u.LoginName == currentUserLogin);
				// Returning null hides the whole group, and a login with no matching User is
				// treated the same as an unauthorized user.
				if (currentUser == null || (!currentUser.IsAdministrator && !currentUser.Roles.Any(r => r.Code == "CashADM")))
				{
					return null;
				}
				var menuItems = new List<BaseMenuItem>();

				menuItems.Add(new MenuItem(new CoreSettingsTabPage(), "CoreSettings"));
				menuItems.Add(new MenuItem(new TimeIntervalsTabPage(), "TimeSettings"));

				return new MenuGroup("Payment Integration", menuItems.ToArray(), "Payment_Integration_PluginGroup");
			}
		}

		public void SetAdapter(IPluginAdapter adapter)
		{

		}
	}
}
