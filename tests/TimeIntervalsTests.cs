/*
 * Drives the time intervals tab page. Rows are added through its modal dialog as an hour span with
 * an optional whole amount per weekday, edited in the grid, refused when they overlap, and saved
 * into the plug-in settings record to be read back after a reopen. TimeInterval's label and
 * Intersects are also tested directly. The last tests open both tabs on one record and check that
 * each keeps its own entries in it and that closing with a deleted row asks to save.
 */
using LormeDor.Back.Plugins.PaymentIntegration;
using Resto.Common.Plugins;
using Resto.Data;
using Resto.Framework.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using TextBox = Resto.Common.Plugins.TextBox;

public class TimeIntervalsTests : Host
{
	/// <summary>
	/// The message box text expected when an amount would make two rows overlap on a day.
	/// </summary>
	const string Overlap = "Пересечение временных отрезков недопустимо";

	/// <summary>Adds a row through "+" and the dialog, picking the hours in its boxes.</summary>
	void AddRow(UserControl control, int from, int to)
	{
		// The end is set before the start: the start box's maximum follows the end box, as the
		// next test shows, so the start gets its value only after the end allows it.
		Answering(Field<Button>(control, "_addButton").PerformClick, form =>
		{
			Field<NumericUpDown>(form, "toBox").Value = to;
			Field<NumericUpDown>(form, "fromBox").Value = from;
			Field<Button>(form, "okButton").PerformClick();
		});
	}

	static string[] Labels(DataGridView grid)
	{
		// Column 0 holds each row's interval label.
		return grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value).ToArray();
	}

	[Fact]
	public void Grid_shows_the_interval_then_the_weekdays()
	{
		Store();
		var page = new TimeIntervalsTabPage();
		var control = OpenTab(page);
		var grid = Field<DataGridView>(control, "_grid");
		// Only visible columns count, so any hidden bound column is left out of the comparison.
		Assert.Equal(new[] { "Временной интервал", "Понедельник", "Вторник", "Среда", "Четверг", "Пятница", "Суббота", "Воскресенье" },
			grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).Select(c => c.HeaderText));
		Assert.Empty(CloseTab(page, control));
	}

	[Fact]
	public void Dialog_boxes_narrow_each_other_and_only_Ok_adds_a_row()
	{
		Store();
		var page = new TimeIntervalsTabPage();
		var control = OpenTab(page);
		var add = Field<Button>(control, "_addButton");
		decimal lowestEnd = 0, highestStart = 0;
		Answering(add.PerformClick, form =>
		{
			Field<NumericUpDown>(form, "fromBox").Value = 9;
			// After the start is set to 9, the end's minimum is 10, one hour above. After the end
			// is set to 10, the start's maximum is 9.
			lowestEnd = Field<NumericUpDown>(form, "toBox").Minimum;
			Field<NumericUpDown>(form, "toBox").Value = 10;
			highestStart = Field<NumericUpDown>(form, "fromBox").Maximum;
			Field<Button>(form, "okButton").PerformClick();
		});
		Assert.Equal(10, lowestEnd);
		Assert.Equal(9, highestStart);
		// Escape closes the second dialog without a message box and without adding a row, so the
		// grid keeps one row.
		Assert.Empty(Answering(add.PerformClick, form => Press(form, "ProcessDialogKey", Keys.Escape)));
		var grid = Field<DataGridView>(control, "_grid");
		Assert.Equal(new[] { "9:00 - 10:00" }, Labels(grid));
		// An added row is an unsaved edit.
		Assert.True(Field<Button>(control, "_saveButton").Enabled);
		CloseTab(page, control);
	}

	[Theory]
	[InlineData(8, 12, "8:00 - 12:00")]
	[InlineData(20, 24, "20:00 - 00:00")]
	[InlineData(0, 24, "Весь день")]
	public void Interval_label(int from, int to, string label)
	{
		// An end of 24 is shown as 00:00, and the span 0 to 24 is labelled as the whole day.
		Assert.Equal(label, new TimeInterval(from, to).Interval);
	}

	[Theory]
	[InlineData(10, 14, 1, true)]
	[InlineData(12, 16, 1, false)]
	[InlineData(4, 8, 1, false)]
	[InlineData(10, 14, 2, false)]
	public void Rows_intersect_when_hours_overlap_and_both_hold_an_amount_that_day(int from, int to, int day, bool intersects)
	{
		// Traced: against 8-12 with a Monday amount, 10-14 on Monday shares 10-12 and intersects.
		// 12-16 only touches at 12 and 4-8 only touches at 8, so neither intersects. 10-14 with a
		// Tuesday amount shares no day with this row, so it does not intersect.
		var monday = new TimeInterval(8, 12) { Monday = 100 };
		var other = new TimeInterval(from, to);
		if (day == 1)
			other.Monday = 200;
		else
			other.Tuesday = 200;
		Assert.Equal(intersects, monday.Intersects(other));
	}

	[Fact]
	public void Amount_must_be_a_whole_number_or_empty()
	{
		Store();
		var page = new TimeIntervalsTabPage();
		var control = OpenTab(page);
		AddRow(control, 8, 12);
		var grid = Field<DataGridView>(control, "_grid");
		// The bound item is the row's TimeInterval itself, so an edit ended in the grid shows at
		// once in its properties. Column 1 is Monday.
		var row = (TimeInterval)grid.Rows[0].DataBoundItem;
		Assert.True(Edit(grid, 0, 1, "500"));
		Assert.Equal(500, row.Monday);
		// An empty cell clears the amount to null.
		Assert.True(Edit(grid, 0, 1, ""));
		Assert.Null(row.Monday);
		Assert.Equal(new[] { "Не удалось распознать введёную сумму, сумма может быть только целым числом" },
			Answering(() => Assert.False(Edit(grid, 0, 1, "abc")), Reply(DialogResult.OK)));
		Assert.True(grid.IsCurrentCellInEditMode);
		grid.CancelEdit();
		CloseTab(page, control);
	}

	[Fact]
	public void An_amount_that_makes_rows_overlap_is_refused_for_that_day()
	{
		Store();
		var page = new TimeIntervalsTabPage();
		var control = OpenTab(page);
		AddRow(control, 8, 12);
		AddRow(control, 10, 14);
		AddRow(control, 12, 16);
		var grid = Field<DataGridView>(control, "_grid");
		// Column 6 is Saturday and column 7 is Sunday. Row 0 (8-12) gets 100 on Sunday. Row 1
		// (10-14) gets 50 on Saturday, which row 0 has no amount for.
		Edit(grid, 0, 7, "100");
		Edit(grid, 1, 6, "50");
		// Row 1 on Sunday would share 10-12 with row 0's Sunday amount, so the value is refused
		// and stays null.
		Assert.Equal(new[] { Overlap }, Answering(() => Edit(grid, 1, 7, "200"), Reply(DialogResult.OK)));
		// Row 2 (12-16) only touches row 0 at 12, and row 1 has no Sunday amount, so 300 is
		// accepted without a message.
		Assert.Empty(Answering(() => Edit(grid, 2, 7, "300"), Reply(DialogResult.OK)));
		var rows = grid.Rows.Cast<DataGridViewRow>().Select(r => (TimeInterval)r.DataBoundItem).ToList();
		Assert.Equal(new int?[] { 100, null, 300 }, rows.Select(r => r.Sunday));
		Assert.Equal(50, rows[1].Saturday);
		CloseTab(page, control);
	}

	[Fact]
	public void Saved_rows_come_back_after_a_restart()
	{
		var path = Store();
		var page = new TimeIntervalsTabPage();
		var control = OpenTab(page);
		AddRow(control, 8, 12);
		AddRow(control, 20, 24);
		var grid = Field<DataGridView>(control, "_grid");
		Edit(grid, 0, 1, "500");
		Edit(grid, 1, 7, "100");
		Field<Button>(control, "_saveButton").PerformClick();
		Assert.Empty(CloseTab(page, control));

		Open(path);
		control = OpenTab(page = new TimeIntervalsTabPage());
		grid = Field<DataGridView>(control, "_grid");
		Assert.Equal(new[] { "8:00 - 12:00", "20:00 - 00:00" }, Labels(grid));
		// After the reload, Monday (column 1) holds 500 and null, and Sunday (column 7) holds null
		// and 100, as they were saved.
		Assert.Equal(new object[] { 500, null }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[1].Value));
		Assert.Equal(new object[] { null, 100 }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[7].Value));
		Assert.False(Field<Button>(control, "_saveButton").Enabled);
		Assert.Empty(CloseTab(page, control));
	}

	[Fact]
	public void Each_tab_rewrites_only_its_own_entries_of_the_one_record()
	{
		Store();
		var core = new CoreSettingsTabPage();
		var coreControl = OpenTab(core);
		Field<ComboBox>(coreControl, "_defaultPaymentBox").SelectedIndex = 0;
		Field<ComboBox>(coreControl, "_cheatPaymentBox").SelectedIndex = 2;
		Field<Button>(coreControl, "_saveButton").PerformClick();
		var time = new TimeIntervalsTabPage();
		var timeControl = OpenTab(time);
		AddRow(timeControl, 8, 12);
		Field<Button>(timeControl, "_saveButton").PerformClick();
		Field<NumericUpDown>(coreControl, "_fiscalEveryNCheckBox").Value = 3;
		Field<Button>(coreControl, "_saveButton").PerformClick();

		// Three saves from two tabs still leave a single settings record.
		var record = Assert.Single(EntityManager.INSTANCE.GetAll<PluginSettings>());
		var entries = PluginSettingsService.Deserialize(record.RawValue).Cast<TextBox>().ToList();
		// The core tab's later save leaves the time entry first and its own two entries after it.
		// EndTime 12 is the time row, and the 3 shows the core tab's second save.
		Assert.Equal(new[] { "TimeIntervals", "CoreSettings", "FiscalCategories" }, entries.Select(e => e.Key));
		Assert.Contains("\"EndTime\":12", entries[0].Value);
		Assert.Contains("\"fiscalEveryNCheck\":3", entries[1].Value);
		Assert.Empty(CloseTab(core, coreControl));
		Assert.Empty(CloseTab(time, timeControl));
	}

	[Theory]
	[InlineData(DialogResult.OK, 1)]
	[InlineData(DialogResult.Cancel, 0)]
	public void Deleting_a_row_is_an_unsaved_edit_that_closing_asks_to_save(DialogResult answer, int deleted)
	{
		var path = Store();
		var page = new TimeIntervalsTabPage();
		var control = OpenTab(page);
		AddRow(control, 8, 12);
		AddRow(control, 12, 16);
		Field<Button>(control, "_saveButton").PerformClick();
		// Two rows were saved first; deleting row 0 enables saving again, and closing asks the
		// question.
		DeleteRow(Field<DataGridView>(control, "_grid"), 0);
		Assert.True(Field<Button>(control, "_saveButton").Enabled);
		Assert.Equal(new[] { "Сохранить изменения?" }, CloseTab(page, control, answer));

		Open(path);
		control = OpenTab(page = new TimeIntervalsTabPage());
		// OK saved the deletion and one row comes back; Cancel dropped it and both rows come back.
		Assert.Equal(2 - deleted, Field<DataGridView>(control, "_grid").Rows.Count);
		Assert.Empty(CloseTab(page, control));
	}
}
