/*
 * What the tests share: a copy of the sample store opened for a login, the host's part in opening
 * and closing a tab page as the example does it, a user's row deletion and cell edit, and answers
 * to the modal dialogs that a step opens. A message box that no step expects is closed with
 * Cancel and fails the test, so no test waits on a dialog.
 */
using Resto.BackApi.Core;
using Resto.Framework.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class Host : IDisposable
{
	readonly Timer timer = new Timer { Interval = 50 };
	readonly HashSet<Form> answered = new HashSet<Form>();
	Action<Form> answer = Reply(DialogResult.Cancel);
	List<string> shown = new List<string>();
	string store;

	protected Host()
	{
		timer.Tick += (s, e) =>
		{
			foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
			{
				if (!answered.Add(form))
				{
					// The answer left it open: close it, and fail the test.
					shown.Add("still open: " + form.Text);
					form.DialogResult = DialogResult.Cancel;
				}
				else
				{
					// Mono's message box keeps its text in msgbox_text.
					if (form.GetType().Name == "MessageBoxForm")
						shown.Add(Field<string>(form, "msgbox_text"));
					answer(form);
				}
			}
		};
		timer.Start();
	}

	public void Dispose()
	{
		timer.Dispose();
		if (store != null)
			File.Delete(store);
		Assert.Empty(shown);
	}

	/// <summary>Runs the step, handing each modal dialog it opens to answer; returns the messages shown.</summary>
	protected List<string> Answering(Action step, Action<Form> answer)
	{
		var outer = (this.answer, shown);
		(this.answer, shown) = (answer, new List<string>());
		try
		{
			step();
			return shown;
		}
		finally
		{
			(this.answer, shown) = outer;
		}
	}

	protected static Action<Form> Reply(DialogResult result)
	{
		return form => form.DialogResult = result;
	}

	protected string Store(string login = "admin")
	{
		store = Path.GetTempFileName();
		File.Copy("sample-store.json", store, true);
		Open(store, login);
		return store;
	}

	/// <summary>Opens the store as a start of the example does; called again, it stands for a restart.</summary>
	protected static void Open(string path, string login = "admin")
	{
		EntityManager.INSTANCE = new EntityManager(path, login);
	}

	protected static UserControl OpenTab(PluginTabPageBase page)
	{
		var control = page.CreateControl();
		var form = new Form();
		form.Controls.Add(control);
		form.Show();
		Assert.True(page.LoadData(control));
		return control;
	}

	/// <summary>Closes the tab as the host does, giving the answer to any question; returns the messages shown.</summary>
	protected List<string> CloseTab(PluginTabPageBase page, UserControl control, DialogResult answer = DialogResult.Cancel)
	{
		Assert.True(page.Closed(control));
		var form = control.FindForm();
		var shown = Answering(control.Dispose, Reply(answer));
		form.Dispose();
		return shown;
	}

	protected static T Field<T>(object owner, string name)
	{
		return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
	}

	/// <summary>Calls a protected key handler of a control, as a key press would.</summary>
	protected static void Press(Control control, string handler, Keys key)
	{
		control.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Keys) }, null).Invoke(control, new object[] { key });
	}

	protected static void DeleteRow(DataGridView grid, int row)
	{
		grid.ClearSelection();
		grid.Rows[row].Selected = true;
		Press(grid, "ProcessDeleteKey", Keys.Delete);
	}

	/// <summary>Types the text into the cell and leaves it; false when the edit stays open.</summary>
	protected static bool Edit(DataGridView grid, int row, int column, string text)
	{
		grid.CurrentCell = grid.Rows[row].Cells[column];
		grid.BeginEdit(true);
		grid.EditingControl.Text = text;
		return grid.EndEdit();
	}
}
