/*
 * Shows the time slots in an editable grid, loads them from and saves them to the add-on's stored
 * settings, and keeps the save button and an unsaved flag in step with edits. Rows come from a
 * JSON list kept as the TimeIntervals text entry of the settings record under a fixed key, and
 * saving rewrites only that entry. Amount cells must be whole numbers or empty, and an edit that
 * makes two rows overlap is undone for that day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using Newtonsoft.Json;
using Resto.Common.Plugins;
using Resto.Data;
using Resto.Framework.Data;
using Resto.UI.Common;
using TextBox = Resto.Common.Plugins.TextBox;

namespace LormeDor.Back.Plugins.PaymentIntegration
{
	public class TimeIntervalsUserControl : UserControl
	{
		DataGridView _grid;
		Button _saveButton;
		Button _addButton;
		FlowLayoutPanel _panel;
		/// <summary>
		/// This list is the grid's data source, so rows added here appear in the grid and are what
		/// gets serialized.
		/// </summary>
		BindingList<TimeInterval> _timeIntervals;

		/// <summary>
		/// True when the grid matches what was last loaded or saved; after construction the save
		/// button is enabled exactly when this is false.
		/// </summary>
		bool savedState = false;

		public TimeIntervalsUserControl()
		{
			_timeIntervals = new BindingList<TimeInterval>();

			_addButton = new Button() { Text = "+" };
			_addButton.Size = new Size(_addButton.Width, _addButton.Height);
			_addButton.Location = new Point(0, 0);

			_addButton.Click += buttonAddClick;

			_saveButton = new Button() { Text = "💾" };
			_saveButton.Size = new Size(_saveButton.Width, _saveButton.Height);
			_saveButton.Location = new Point(_addButton.Location.X + _addButton.Width, 0);
			_saveButton.Enabled = savedState;
			_saveButton.Click += buttonSaveClick;

			_panel = new FlowLayoutPanel()
			{
				Dock = DockStyle.Top,
				AutoSize = true,
				AutoSizeMode = AutoSizeMode.GrowAndShrink,
				WrapContents = true,
				FlowDirection = FlowDirection.LeftToRight
			};

			_grid = new DataGridView()
			{
				EditMode = DataGridViewEditMode.EditOnKeystroke,
				Dock = DockStyle.Fill,
				AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells,
				AllowUserToResizeRows = false,
				AllowUserToResizeColumns = false,
				BackgroundColor = System.Drawing.SystemColors.Control,
				ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize,
				Margin = new Padding(3, 100, 3, 3),
				DataSource = _timeIntervals,
			};

			_grid.CellValidating += grid_CellValueValidating;
			// Mono parses the text before CellValidating, so text that is not a number ends up here.
			_grid.DataError += (sender, e) => MessageBox.Show("Не удалось распознать введёную сумму, сумма может быть только целым числом");
			_grid.AutoResizeColumns();


			Controls.Add(_grid);
			_panel.Controls.Add(_addButton);
			_panel.Controls.Add(_saveButton);
			Controls.Add(_panel);

			Dock = DockStyle.Fill;

			// Loading runs before the change handlers are attached, so the rows it adds do not
			// mark the grid as unsaved.
			LoadSettings();
			_grid.CellValueChanged += grid_CellValueEdited;
			_grid.UserDeletedRow += _gridChanged;
			// Mono never raises UserDeletedRow, so a deleted row is also caught as it leaves the list.
			_timeIntervals.ListChanged += (sender, e) => { if (e.ListChangedType == ListChangedType.ItemDeleted) _gridChanged(sender, e); };
			// Destroying the handle is treated as closing, so unsaved changes lead to a save
			// question at that point.
			this.HandleDestroyed += formClosing;

		}

		private void _gridChanged(object sender, EventArgs e)
		{
			savedState = false;
			_saveButton.Enabled = true;
		}

		private void formClosing(object sender, EventArgs e)
		{
			if (savedState)
			{
				return;
			}
			if(MessageBox.Show("Сохранить изменения?", "", MessageBoxButtons.OKCancel) == DialogResult.OK)
			{
				SaveSettings();	
			}
			
		}

		private void buttonAddClick(object sender, EventArgs e)
		{
			var window = new AddTimeIntervalWindow();
			if (window.ShowDialog() == DialogResult.OK)
			{
				savedState = false;
				_saveButton.Enabled = true;
				// The dialog's hours become a new row with no amounts, so it cannot conflict with
				// any row yet.
				_timeIntervals.Add(new TimeInterval(window.from, window.to));
			}
			window.Dispose();
		}

		private void buttonSaveClick(object sender, EventArgs e)
		{
			SaveSettings();
		}

		private void grid_CellValueEdited(object sender, DataGridViewCellEventArgs e)
		{
			savedState = false;
			_saveButton.Enabled = true;
			// Runs after a value is committed. Every other row is tested against this one, and on
			// a conflict only the amount in the edited day column is cleared.
			var timeInterval = _grid.Rows[e.RowIndex].DataBoundItem as TimeInterval;
			if (_timeIntervals.Where(i => i != timeInterval).Any(i => i.Intersects(timeInterval)))
			{
				MessageBox.Show("Пересечение временных отрезков недопустимо");
				switch (e.ColumnIndex)
				{
					case 1:
						{
							timeInterval.Monday = null;
							break;
						}
					case 2:
						{
							timeInterval.Tuesday = null;
							break;
						}
					case 3:
						{
							timeInterval.Wednesday = null;
							break;
						}
					case 4:
						{
							timeInterval.Thursday = null;
							break;
						}
					case 5:
						{
							timeInterval.Friday = null;
							break;
						}
					case 6:
						{
							timeInterval.Saturday = null;
							break;
						}
					case 7:
						{
							timeInterval.Sunday = null;
							break;
						}

				}
				
			}
		}

		private void grid_CellValueValidating(object sender, DataGridViewCellValidatingEventArgs e)
		{
			// Interval has only a getter, so its column is read-only and only amount cells are
			// checked.
			bool intervalCell = (_grid.Columns[e.ColumnIndex].DataPropertyName == "Interval");
			if (!intervalCell)
			{
				if (int.TryParse(Convert.ToString(e.FormattedValue), out _))
				{
					return;
				}
				// An empty cell is accepted so an amount can be cleared back to null. Any other
				// non-integer text cancels the edit and keeps the user in the cell.
				if (Convert.ToString(e.FormattedValue) != "")
				{
					MessageBox.Show("Не удалось распознать введёную сумму, сумма может быть только целым числом");
					e.Cancel = true;
				}
			}
		}


		private void LoadSettings()
		{
			Guid settingsId = new Guid("2972DD15-86E5-41EA-9612-C33D984659CE");
			var collection = EntityManager.INSTANCE.GetAll<PluginSettings>();
			// With no stored record, or no TimeIntervals entry in it, the grid starts empty.
			if (collection.Any(s => s.PluginKey == settingsId))
			{
				var raw_settings = PluginSettingsService.Deserialize(collection.First(s => s.PluginKey == settingsId).RawValue);

				if (raw_settings.Any(s => s.Key == "TimeIntervals"))
				{
					// The entry is read as a text setting whose value is the JSON list written by
					// SaveSettings.
					foreach (var item in JsonConvert.DeserializeObject<List<TimeInterval>>((raw_settings.First(s => s.Key == "TimeIntervals") as TextBox).Value))
					{
						_timeIntervals.Add(item);
					}
				}
			}
			// The loaded state counts as saved, which disables the save button.
			savedState = true;
			_saveButton.Enabled = false;
		}

		private void SaveSettings()
		{
			Guid settingsId = new Guid("2972DD15-86E5-41EA-9612-C33D984659CE");
			var collection = EntityManager.INSTANCE.GetAll<PluginSettings>();
			if (collection.Any(s => s.PluginKey == settingsId))
			{
				var pluginSettings = collection.First(s => s.PluginKey == settingsId);
				var raw_settings = PluginSettingsService.Deserialize(pluginSettings.RawValue);

				// Removing the entry before adding it keeps a single TimeIntervals entry, while
				// the record's other settings are written back unchanged.
				raw_settings.RemoveAll(s => s.Key == "TimeIntervals");
				raw_settings.Add(new TextBox
				{
					LabelText = "TimeIntervals",
					Key = "TimeIntervals",
					IsReadonly = false,
					Value = JsonConvert.SerializeObject(_timeIntervals)
				});
				var raw = PluginSettingsService.Serialize(raw_settings);
				pluginSettings.RawValue = raw;

				var serviceMethodCall = ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(new List<ByValue<PluginSettings>>
				{
					new ByValue<PluginSettings>(pluginSettings)
				});

				// The updated record is sent to the server through the front update service.
				new AsyncCallHelper<object>().Call(serviceMethodCall);
			}
			else
			{
				var raw_settings = new List<Setting>();
				raw_settings.Add(new TextBox
				{
					LabelText = "TimeIntervals",
					Key = "TimeIntervals",
					IsReadonly = false,
					Value = JsonConvert.SerializeObject(_timeIntervals)
				});
				var raw = PluginSettingsService.Serialize(raw_settings);

				// The first save creates a record with a new id under the same fixed key that
				// LoadSettings looks up.
				var item = new PluginSettings(Guid.NewGuid(), settingsId, "PaymentIntegration", raw);

				var serviceMethodCall = ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(new List<ByValue<PluginSettings>>
				{
					new ByValue<PluginSettings>(item)
				});

				new AsyncCallHelper<object>().Call(serviceMethodCall);
			}
			savedState = true;
			_saveButton.Enabled = false;
		}
	}
}
