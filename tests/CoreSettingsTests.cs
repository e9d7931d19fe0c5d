/*
 * Drives the core settings tab page through the host's open and close steps on a fresh copy of the
 * sample store, reaching its private controls by field name. The tests check the entries the
 * pickers offer, that a save writes to the store and comes back after a reopen, and when the save
 * button is enabled. They also check the error shown on a save that fails and the save question
 * asked on closing with edits. An empty list from CloseTab means no dialog appeared while the
 * control was disposed.
 */
using LormeDor.Back.Plugins.PaymentIntegration;
using Resto.Data;
using Resto.Framework.Data;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class CoreSettingsTests : Host
{
	/// <summary>
	/// ToString gives the text the pickers show: Name for a payment type and NameLocal for a
	/// category.
	/// </summary>
	static string[] Names(IEnumerable items)
	{
		return items.Cast<object>().Select(i => i.ToString()).ToArray();
	}

	[Fact]
	public void Pickers_hold_only_non_deleted_entries_and_an_empty_store_starts_saved()
	{
		Store();
		var page = new CoreSettingsTabPage();
		var control = OpenTab(page);
		// The expected names come from sample-store.json. The default picker offers fewer payment
		// types than the second picker.
		Assert.Equal(new[] { "Наличные", "Банковская карта" }, Names(Field<ComboBox>(control, "_defaultPaymentBox").Items));
		Assert.Equal(new[] { "Наличные", "Банковская карта", "Без оплаты", "Бонусы" }, Names(Field<ComboBox>(control, "_cheatPaymentBox").Items));
		Assert.Equal(new[] { "Кухня", "Бар", "Десерты" }, Names(Field<ComboBox>(control, "_categoriesBox").Items));
		Assert.False(Field<Button>(control, "_saveButton").Enabled);
		// Nothing was asked on close, so a page that has just been loaded counts as saved.
		Assert.Empty(CloseTab(page, control));
	}

	[Fact]
	public void Edits_are_saved_and_fill_the_editor_after_a_restart()
	{
		var path = Store();
		var page = new CoreSettingsTabPage();
		var control = OpenTab(page);
		Field<ComboBox>(control, "_defaultPaymentBox").SelectedIndex = 1;
		Field<ComboBox>(control, "_cheatPaymentBox").SelectedIndex = 3;
		Field<NumericUpDown>(control, "_fiscalEveryNCheckBox").Value = 5;
		Field<CheckBox>(control, "_fiscalClientBox").Checked = true;
		var categories = Field<ComboBox>(control, "_categoriesBox");
		var add = Field<Button>(control, "_addCategoryButton");
		// Both clicks come with the first category selected, yet only one row results. With Кухня,
		// Бар and Десерты added and row 1 deleted, Кухня and Десерты remain, as checked after the
		// restart. A second Кухня row would have left Бар in the grid.
		add.PerformClick();
		add.PerformClick();
		categories.SelectedIndex = 1;
		add.PerformClick();
		categories.SelectedIndex = 2;
		add.PerformClick();
		var save = Field<Button>(control, "_saveButton");
		// The first save is followed by a deletion, which enables the button again, so the second
		// save has to store the deletion.
		save.PerformClick();
		var grid = Field<DataGridView>(control, "_grid");
		DeleteRow(grid, 1);
		Assert.True(save.Enabled);
		save.PerformClick();
		Assert.Empty(CloseTab(page, control));

		// Reading the same file into a new store stands for a restart, so the asserts below see
		// only what was written to disk.
		Open(path);
		control = OpenTab(page = new CoreSettingsTabPage());
		Assert.Equal("Банковская карта", Field<ComboBox>(control, "_defaultPaymentBox").Text);
		Assert.Equal("Бонусы", Field<ComboBox>(control, "_cheatPaymentBox").Text);
		Assert.Equal(5, Field<NumericUpDown>(control, "_fiscalEveryNCheckBox").Value);
		Assert.True(Field<CheckBox>(control, "_fiscalClientBox").Checked);
		grid = Field<DataGridView>(control, "_grid");
		Assert.Equal(new[] { "Кухня", "Десерты" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value));
		// Values loaded from the store do not count as an unsaved edit.
		Assert.False(Field<Button>(control, "_saveButton").Enabled);
		Assert.Empty(CloseTab(page, control));
	}

	[Fact]
	public void Ticking_the_first_order_box_alone_is_an_unsaved_edit()
	{
		Store();
		var page = new CoreSettingsTabPage();
		var control = OpenTab(page);
		// The checkbox is the only change, and it is enough to enable saving.
		Field<CheckBox>(control, "_fiscalClientBox").Checked = true;
		Assert.True(Field<Button>(control, "_saveButton").Enabled);
		CloseTab(page, control);
	}

	[Fact]
	public void Saving_with_no_payment_type_shows_the_error_and_sends_nothing()
	{
		Store();
		var page = new CoreSettingsTabPage();
		var control = OpenTab(page);
		Field<Button>(control, "_addCategoryButton").PerformClick();
		var shown = Answering(Field<Button>(control, "_saveButton").PerformClick, Reply(DialogResult.OK));
		// A category was added but no payment type was picked. The save fails with this exception
		// text in an error box, which the test answers with OK.
		Assert.Equal("Object reference not set to an instance of an object", Assert.Single(shown));
		// The failed save wrote no settings record.
		Assert.Empty(EntityManager.INSTANCE.GetAll<PluginSettings>());
		CloseTab(page, control);
	}

	[Theory]
	[InlineData(DialogResult.OK, 1)]
	[InlineData(DialogResult.Cancel, 0)]
	public void Closing_with_unsaved_edits_asks_to_save(DialogResult answer, int records)
	{
		Store();
		var page = new CoreSettingsTabPage();
		var control = OpenTab(page);
		Field<ComboBox>(control, "_defaultPaymentBox").SelectedIndex = 0;
		Field<ComboBox>(control, "_cheatPaymentBox").SelectedIndex = 2;
		// The two payment picks count as an edit, so closing asks this question while the control
		// is disposed.
		Assert.Equal(new[] { "Сохранить изменения?" }, CloseTab(page, control, answer));
		// OK saves and leaves one record; Cancel drops the edits and leaves none.
		Assert.Equal(records, EntityManager.INSTANCE.GetAll<PluginSettings>().Count);
	}
}
