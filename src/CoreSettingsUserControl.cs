/*
 * Settings editor for the payment add-on. One column holds the fiscal and non-fiscal payment type
 * pickers, the first-order checkbox, the every-N counter and a save button; the other holds a
 * category picker above a grid of chosen categories. The constructor builds the controls, fills
 * them from the stored plugin settings record, and only then attaches change handlers. Edits mark
 * the state unsaved and enable the save button. Saving writes two JSON entries into the settings
 * record and sends it to the server, and destroying the control with unsaved edits prompts for a
 * save.
 */
using LormeDor.Back.Plugins.PaymentIntegration;
using Newtonsoft.Json;
using Resto.Common.Plugins;
using Resto.Data;
using Resto.Framework.Data;
using Resto.UI.Common;
using Resto.UI.Common.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TextBox = Resto.Common.Plugins.TextBox;

namespace LormeDor.Back.Plugins.PaymentIntegration
{
    public class CoreSettingsUserControl : UserControl
    {
        TableLayoutPanel _layoutPanel;
        TableLayoutPanel _settingsPanel;
        TableLayoutPanel _categoriesPanel;
        FlowLayoutPanel _categoriesHeader;
        DataGridView _grid;

        ComboBox _categoriesBox;
        Label _defaultPaymentLabel;
        ComboBox _defaultPaymentBox;
        Label _cheatPaymentLabel;
        ComboBox _cheatPaymentBox;
        Label _fiscalEveryNCheckBoxLabel;
        NumericUpDown _fiscalEveryNCheckBox;
        Label _fiscalClientLabel;
        CheckBox _fiscalClientBox;

        List<PaymentType> _fiscalPayments;
        List<PaymentType> _nonFiscalPayments;
        List<ProductCategory> _categories;
        /// <summary>
        /// Grid source. It is a BindingList, so rows added here appear in the grid at once and rows
        /// deleted in the grid leave this list.
        /// </summary>
        BindingList<FiscalCategory> _chosenCategories;

        Button _addCategoryButton;
        Button _saveButton;
        /// <summary>
        /// True when the controls match what was last loaded or saved. It is false by default, so a
        /// failed load leaves the control treated as unsaved.
        /// </summary>
        bool savedState;
        public CoreSettingsUserControl()
        {
            Dock = DockStyle.Fill;
            _chosenCategories = new BindingList<FiscalCategory>();
            // Deleted entities are filtered out, so neither the pickers nor the saved-id lookups
            // ever see them.
            var allPaymentTypes = EntityManager.INSTANCE.GetAll<PaymentType>().Where(p => !p.Deleted).ToList();
            _categories = EntityManager.INSTANCE.GetAll<ProductCategory>().Where(c => !c.Deleted).ToList();
            // The fiscal list is a subset. The non-fiscal list below is the same full list of
            // non-deleted types, fiscal ones included.
            _fiscalPayments = allPaymentTypes.Where(p => p.IsFiscalType()).ToList();
            _nonFiscalPayments = allPaymentTypes;

            _layoutPanel = new TableLayoutPanel();
            _layoutPanel.Dock = DockStyle.Fill;
            _layoutPanel.AutoSizeMode = AutoSizeMode.GrowOnly;

            _categoriesPanel = new TableLayoutPanel();
            _categoriesPanel.Dock = DockStyle.Fill;
            _categoriesPanel.AutoSizeMode = AutoSizeMode.GrowOnly;

            _settingsPanel = new TableLayoutPanel();
            _settingsPanel.Dock = DockStyle.Fill;
            _settingsPanel.AutoSizeMode = AutoSizeMode.GrowOnly;
            _settingsPanel.Width *= 3;

            _categoriesHeader = new FlowLayoutPanel();
            _categoriesHeader.Dock = DockStyle.Fill;
            _categoriesHeader.FlowDirection = FlowDirection.LeftToRight;

            _categoriesBox = new ComboBox();
            // With no ValueMember set, SelectedValue returns the ProductCategory object itself,
            // which buttonAddClick relies on.
            _categoriesBox.DataSource = _categories;
            _categoriesBox.DropDownStyle = ComboBoxStyle.DropDownList;

            // Columns are generated from FiscalCategory's public properties, with headers taken
            // from their DisplayName attributes.
            _grid = new DataGridView
            {
                EditMode = DataGridViewEditMode.EditOnKeystroke,
                Dock = DockStyle.Fill,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells,
                AllowUserToResizeRows = false,
                AllowUserToResizeColumns = false,
                BackgroundColor = SystemColors.Control,
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize,
                Margin = new Padding(3, 3, 3, 3),
                DataSource = _chosenCategories
            };

            _addCategoryButton = new Button();
            _addCategoryButton.Text = "+";
            _addCategoryButton.Click += new EventHandler(buttonAddClick);

            _categoriesHeader.Height = _categoriesBox.Height + 10;
            _categoriesHeader.Controls.Add(_categoriesBox);
            _categoriesHeader.Controls.Add(_addCategoryButton);

            _categoriesPanel.Controls.Add(_categoriesHeader, 0, 0);
            _categoriesPanel.Controls.Add(_grid, 0, 1);

            _settingsPanel.Height = _categoriesPanel.Height;
            _defaultPaymentLabel = new Label();
            _defaultPaymentLabel.Text = "Фискальный тип оплаты:";
            _defaultPaymentLabel.Width *= 3;
            _defaultPaymentLabel.TextAlign = ContentAlignment.MiddleRight;
            _defaultPaymentLabel.Margin = new Padding(3, 50, 3, 3);
            _settingsPanel.Controls.Add(_defaultPaymentLabel, 0, 0);
            _defaultPaymentBox = new ComboBox();
            _defaultPaymentBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // Items are added in list order, so an index in _fiscalPayments is also the combo
            // index that LoadSettings selects.
            _defaultPaymentBox.Items.AddRange(_fiscalPayments.ToArray());
            _defaultPaymentBox.Margin = new Padding(3, 50, 3, 3);
            _settingsPanel.Controls.Add(_defaultPaymentBox, 1, 0);

            _cheatPaymentLabel = new Label();
            _cheatPaymentLabel.Text = "Нефискальный тип оплаты:";
            _cheatPaymentLabel.Width *= 3;
            _cheatPaymentLabel.TextAlign = ContentAlignment.MiddleRight;
            _cheatPaymentLabel.Margin = new Padding(3, 50, 3, 3);
            _settingsPanel.Controls.Add(_cheatPaymentLabel, 0, 1);
            _cheatPaymentBox = new ComboBox();
            _cheatPaymentBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // Same ordering rule as the fiscal box, matched against _nonFiscalPayments.
            _cheatPaymentBox.Items.AddRange(_nonFiscalPayments.ToArray());
            _cheatPaymentBox.Margin = new Padding(3, 50, 3, 3);
            _settingsPanel.Controls.Add(_cheatPaymentBox, 1, 1);

            _fiscalClientLabel = new Label();
            _fiscalClientLabel.Text = "Фискализировать первый заказ гостя:";
            _fiscalClientLabel.Width *= 3;
            _fiscalClientLabel.TextAlign = ContentAlignment.MiddleRight;
            _fiscalClientLabel.Margin = new Padding(3, 50, 3, 3);
            _settingsPanel.Controls.Add(_fiscalClientLabel, 0, 2);
            _fiscalClientBox = new CheckBox();
            _fiscalClientBox.Margin = new Padding(3, 50, 3, 3);
            _settingsPanel.Controls.Add(_fiscalClientBox, 1, 2);

            _fiscalEveryNCheckBoxLabel = new Label();
            _fiscalEveryNCheckBoxLabel.Text = "Фискализировать каждый N чек:";
            _fiscalEveryNCheckBoxLabel.Width *= 3;
            _fiscalEveryNCheckBoxLabel.TextAlign = ContentAlignment.MiddleRight;
            _fiscalEveryNCheckBoxLabel.Margin = new Padding(3, 50, 3, 3);
            _settingsPanel.Controls.Add(_fiscalEveryNCheckBoxLabel, 0, 3);
            _fiscalEveryNCheckBox = new NumericUpDown();
            // Only the minimum is set, so the range is 0 up to the control's default maximum of
            // 100.
            _fiscalEveryNCheckBox.Minimum = 0;
            _fiscalEveryNCheckBox.Margin = new Padding(3, 50, 3, 3);
            _settingsPanel.Controls.Add(_fiscalEveryNCheckBox, 1, 3);

            _saveButton = new Button();
            _saveButton.Text = "💾";
            _saveButton.Click += new EventHandler(buttonSaveClick);
            _saveButton.Margin = new Padding(3, 50, 3, 3);
            _settingsPanel.Controls.Add(_saveButton, 1, 4);

            // The payment settings take column 0, to the left of the category grid.
            _layoutPanel.Controls.Add(_categoriesPanel, 1, 0);
            _layoutPanel.Controls.Add(_settingsPanel, 0, 0);

            Controls.Add(_layoutPanel);
            // Loading before the handlers below are attached keeps the values it sets from marking
            // the state unsaved.
            LoadSettings();

            _grid.UserDeletedRow += savedStateChanged;
            // Mono never raises UserDeletedRow, so a deleted row is also caught as it leaves the list.
            _chosenCategories.ListChanged += (sender, e) => { if (e.ListChangedType == ListChangedType.ItemDeleted) savedStateChanged(sender, e); };
            _fiscalEveryNCheckBox.ValueChanged += savedStateChanged;
            _defaultPaymentBox.SelectedValueChanged += savedStateChanged;
            _cheatPaymentBox.SelectedValueChanged += savedStateChanged;
            _fiscalClientBox.CheckedChanged += savedStateChanged;
            // Handle destruction triggers formClosing, which offers to save unsaved edits.
            HandleDestroyed += formClosing;
        }

        private void formClosing(Object sender, EventArgs e)
        {
            if (savedState)
                return;
            // Cancel discards the edits. OK saves, and a failed save is reported by SaveSettings'
            // own catch.
            if (MessageBox.Show("Сохранить изменения?", "", MessageBoxButtons.OKCancel) == DialogResult.OK)
                SaveSettings();
        }

        private void buttonAddClick(Object sender, EventArgs e)
        {
            ProductCategory productCategory = _categoriesBox.SelectedValue as ProductCategory;
            FiscalCategory fiscalCategory = new FiscalCategory(productCategory.NameLocal, productCategory.Id);
            // Categories are matched by Id, so adding one already in the grid leaves the list
            // unchanged, though the state is still marked unsaved.
            if (!_chosenCategories.Any(c => c.Id == fiscalCategory.Id))
                _chosenCategories.Add(fiscalCategory);
            savedState = false;
            _saveButton.Enabled = true;
        }

        private void savedStateChanged(Object sender, EventArgs e)
        {
            savedState = false;
            _saveButton.Enabled = true;
        }

        private void buttonSaveClick(Object sender, EventArgs e)
        {
            SaveSettings();
        }

        private void LoadSettings()
        {
            try
            {
                // Fixed plugin key that identifies this add-on's record among all PluginSettings;
                // SaveSettings uses the same key.
                Guid settingsId = Guid.Parse("2972DD15-86E5-41EA-9612-C33D984659CE");
                var settings = EntityManager.INSTANCE.GetAll<PluginSettings>();

                if (settings.Any(s => s.PluginKey == settingsId))
                {
                    // RawValue deserializes into a list of keyed entries. This control reads only
                    // the CoreSettings and FiscalCategories entries, each a TextBox whose Value
                    // holds JSON.
                    var setting = PluginSettingsService.Deserialize(settings.First(s => s.PluginKey == settingsId).RawValue);
                    if (setting.Any(s => s.Key == "CoreSettings"))
                    {
                        TextBox firstSetting = setting.First(s => s.Key == "CoreSettings") as TextBox;
                        CoreSettings coreSettings = JsonConvert.DeserializeObject<CoreSettings>(firstSetting.Value);
                        // Stored ids are looked up in the current non-deleted lists, and a missing
                        // type leaves that combo with no selection. For example, if the saved id
                        // matches the third fiscal type, index 2 is selected.
                        PaymentType defaultPayment = _fiscalPayments.FirstOrDefault(p => p.Id == coreSettings.defaultPaymentGuid);
                        if (defaultPayment != null)
                            _defaultPaymentBox.SelectedIndex = _fiscalPayments.IndexOf(defaultPayment);
                        PaymentType cheatPayment = _nonFiscalPayments.FirstOrDefault(p => p.Id == coreSettings.cheatPaymentGuid);
                        if (cheatPayment != null)
                            _cheatPaymentBox.SelectedIndex = _nonFiscalPayments.IndexOf(cheatPayment);
                        // A stored value outside the box's 0 to 100 range makes this assignment
                        // throw. The catch then reports it, and the fields after it are not
                        // filled.
                        _fiscalEveryNCheckBox.Value = coreSettings.fiscalEveryNCheck;
                        _fiscalClientBox.Checked = coreSettings.fiscalFirstClientOrder;
                    }
                    if (setting.Any(s => s.Key == "FiscalCategories"))
                    {
                        TextBox firstSetting = setting.First(s => s.Key == "FiscalCategories") as TextBox;
                        var chosenCategories = JsonConvert.DeserializeObject<List<FiscalCategory>>(firstSetting.Value);
                        // Saved categories are appended as stored, without checking them against
                        // the current categories or against each other.
                        foreach (var chosenCategory in chosenCategories)
                            _chosenCategories.Add(chosenCategory);
                    }
                }
                // Reached only when no exception occurred, including when no record exists yet.
                savedState = true;
                _saveButton.Enabled = false;
            }
            catch (Exception e)
            {
                GuiUtil.ShowErrorMessage(this, e.Message, "An error has occured while trying to load settings");
            }
        }

        private void SaveSettings()
        {
            try
            {
                Guid settingsId = Guid.Parse("2972DD15-86E5-41EA-9612-C33D984659CE");
                var settings = EntityManager.INSTANCE.GetAll<PluginSettings>();

                // If either payment combo has no selection, the as-cast yields null and reading Id
                // throws. The catch then shows the error and nothing is sent.
                CoreSettings coreSettings = new CoreSettings()
                {
                    fiscalEveryNCheck = (int)_fiscalEveryNCheckBox.Value,
                    defaultPaymentGuid = (_defaultPaymentBox.SelectedItem as PaymentType).Id,
                    cheatPaymentGuid = (_cheatPaymentBox.SelectedItem as PaymentType).Id,
                    fiscalFirstClientOrder = _fiscalClientBox.Checked
                };

                if (settings.Any(s => s.PluginKey == settingsId))
                {
                    PluginSettings mainSettings = settings.First(s => s.PluginKey == settingsId);
                    var setting = PluginSettingsService.Deserialize(mainSettings.RawValue);
                    // Both keys are removed and then added again, so entries under other keys
                    // survive and each of these keys appears exactly once.
                    setting.RemoveAll(s => s.Key == "CoreSettings");
                    setting.RemoveAll(s => s.Key == "FiscalCategories");
                    
                    TextBox firstSetting = new TextBox();
                    firstSetting.LabelText = "CoreSettings";
                    firstSetting.Key = "CoreSettings";
                    firstSetting.IsReadonly = false;
                    firstSetting.Value = JsonConvert.SerializeObject(coreSettings);
                    setting.Add(firstSetting);

                    TextBox secondSetting = new TextBox();
                    secondSetting.LabelText = "FiscalCategories";
                    secondSetting.Key = "FiscalCategories";
                    secondSetting.IsReadonly = false;
                    secondSetting.Value = JsonConvert.SerializeObject(_chosenCategories);
                    setting.Add(secondSetting);

                    string output = PluginSettingsService.Serialize(setting);
                    // The new text is written back into the existing record object, which is then
                    // sent as the update.
                    mainSettings.RawValue = output;

                    var serviceMethodCall = ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(
                        new List<ByValue<PluginSettings>>() { new ByValue<PluginSettings>(mainSettings) });

                    var resultHelper = new AsyncCallHelper<object>();
                    resultHelper.Call(serviceMethodCall);
                }
                else
                {
                    List<Setting> setting = new List<Setting>();

                    TextBox firstSetting = new TextBox();
                    firstSetting.LabelText = "CoreSettings";
                    firstSetting.Key = "CoreSettings";
                    firstSetting.IsReadonly = false;
                    firstSetting.Value = JsonConvert.SerializeObject(coreSettings);
                    setting.Add(firstSetting);

                    TextBox secondSetting = new TextBox();
                    secondSetting.LabelText = "FiscalCategories";
                    secondSetting.Key = "FiscalCategories";
                    secondSetting.IsReadonly = false;
                    secondSetting.Value = JsonConvert.SerializeObject(_chosenCategories);
                    setting.Add(secondSetting);

                    string output = PluginSettingsService.Serialize(setting);
                    // First save: creates a new record with a fresh id under the fixed plugin key.
                    var mainSettings = new PluginSettings(Guid.NewGuid(), settingsId, "PaymentIntegration", output);
                    var serviceMethodCall = ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(
                        new List<ByValue<PluginSettings>>() { new ByValue<PluginSettings>(mainSettings) });

                    var resultHelper = new AsyncCallHelper<object>();
                    resultHelper.Call(serviceMethodCall);
                }
                // The state becomes saved once the update call has been issued through
                // AsyncCallHelper.
                savedState = true;
                _saveButton.Enabled = false;
            }
            catch (Exception e)
            {
                GuiUtil.ShowErrorMessage(this, e.Message, "An error has occured while trying to load settings");
            }
        }
    }
}
