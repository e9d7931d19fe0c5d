/*
 * Checks the menu group per login of the sample store. admin and cashier get "Payment Integration"
 * with CoreSettings then TimeSettings, opening the core and time-interval pages; waiter and an
 * unknown login get null.
 */
using LormeDor.Back.Plugins.PaymentIntegration;
using Resto.BackApi.Core.Plugin;
using System.Linq;
using Xunit;

public class PluginTests : Host
{
	[Theory]
	[InlineData("admin", true)]
	[InlineData("cashier", true)]
	[InlineData("waiter", false)]
	[InlineData("nobody", false)]
	public void Menu_group_is_given_to_administrators_and_CashADM_users_only(string login, bool given)
	{
		Store(login);
		var group = new PaymentIntegrationPlugin().MenuGroup;
		if (!given)
		{
			Assert.Null(group);
			return;
		}
		Assert.Equal("Payment Integration", group.Name);
		var items = group.Items.Cast<MenuItem>().ToList();
		Assert.Equal(new[] { "CoreSettings", "TimeSettings" }, items.Select(i => i.Id));
		Assert.IsType<CoreSettingsTabPage>(items[0].TabPage);
		Assert.IsType<TimeIntervalsTabPage>(items[1].TabPage);
	}
}
