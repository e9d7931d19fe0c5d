/*
 * Modal dialog for picking an hour range. Two read-only spin boxes give a start hour from 0 to 23
 * and an end hour from 1 to 24. Each box's change handler narrows the other box's limit, so the
 * start always stays below the end. The chosen hours stay in the public from and to fields, and Ok
 * sets DialogResult.OK before closing.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace LormeDor.Back.Plugins.PaymentIntegration
{
    public class AddTimeIntervalWindow : Form
    {
        /// <summary>
        /// Start hour. The constructor copies its initial value 0 into the start box; after that
        /// only the start box's handler changes it.
        /// </summary>
        public int from;
        /// <summary>
        /// End hour. It defaults to 24, so the initial range covers the whole day.
        /// </summary>
        public int to = 24;

        private readonly Label _formLabel;
        private readonly Label _fromLabel;
        private readonly Label _toLabel;
        private NumericUpDown fromBox;
        private NumericUpDown toBox;
        private Button okButton;
        private Button cancelButton;

        public AddTimeIntervalWindow()
        {
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.ControlBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Dock = DockStyle.Fill;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.ShowIcon = false;
            this.MinimizeBox = false;
            this.MaximizeBox = false;

            _fromLabel = new Label { Text = "c:" };
            // Shrinks the label to a third of its default width; the next control is placed at the
            // label's right edge.
            _fromLabel.Size = new Size(_fromLabel.Width / 3, _fromLabel.Height);
            _fromLabel.Location = new Point(0, _fromLabel.Height * 2);
            _fromLabel.TextAlign = ContentAlignment.MiddleRight;
            Controls.Add(_fromLabel);

            fromBox = new NumericUpDown();
            // ReadOnly blocks typing, so the value changes only through the arrows and always
            // stays within the limits the handlers set.
            fromBox.ReadOnly = true;
            fromBox.Maximum = 23;
            fromBox.Minimum = 0;
            fromBox.Size = new Size(fromBox.Width, fromBox.Height);
            fromBox.Location = new Point(_fromLabel.Location.X + _fromLabel.Width, _fromLabel.Height * 2);
            fromBox.Value = from;
            fromBox.ValueChanged += new EventHandler(fromValueChanged);
            Controls.Add(fromBox);

            _toLabel = new Label { Text = "до:" };
            _toLabel.Size = new Size(_toLabel.Width / 3, _toLabel.Height);
            _toLabel.Location = new Point(fromBox.Location.X + fromBox.Width, _fromLabel.Height * 2);
            _toLabel.TextAlign = ContentAlignment.MiddleRight;
            Controls.Add(_toLabel);

            toBox = new NumericUpDown();
            toBox.ReadOnly = true;
            toBox.Maximum = 24;
            toBox.Minimum = 1;
            toBox.Value = to;
            toBox.Size = new Size(toBox.Width, toBox.Height);
            toBox.Location = new Point(_toLabel.Location.X + _toLabel.Width, _fromLabel.Height * 2);
            toBox.ValueChanged += new EventHandler(toValueChanged);
            Controls.Add(toBox);

            okButton = new Button();
            okButton.Text = "Ок";
            okButton.Size = new Size(fromBox.Width, fromBox.Height);
            okButton.Location = new Point(fromBox.Location.X, fromBox.Location.Y + okButton.Height * 2);
            okButton.Click += new EventHandler(okButtonClicked);
            Controls.Add(okButton);

            cancelButton = new Button();
            cancelButton.Text = "Отмена";
            cancelButton.Size = new Size(toBox.Width, toBox.Height);
            cancelButton.Location = new Point(toBox.Location.X, toBox.Location.Y + cancelButton.Height * 2);
            // Registered as the form's cancel button, so Esc activates it; it has no click handler
            // of its own.
            CancelButton = cancelButton;
            Controls.Add(cancelButton);

            _formLabel = new Label { Text = "Выберите временной интервал" };
            // The heading spans the combined width of the four controls in the row, so its
            // centered text sits over all of them.
            _formLabel.Size = new Size(_fromLabel.Width + fromBox.Width + _toLabel.Width + toBox.Width, _fromLabel.Height);
            _formLabel.Location = new Point(0, 10);
            _formLabel.TextAlign = ContentAlignment.MiddleCenter;
            Controls.Add(_formLabel);
        }

        private void fromValueChanged(object sender, EventArgs e)
        {
            from = (int)fromBox.Value;
            // Raising the end box's minimum to from + 1 keeps to above from: choosing from = 9
            // makes 10 the lowest end hour.
            toBox.Minimum = from + 1;
        }

        private void toValueChanged(object sender, EventArgs e)
        {
            to = (int)toBox.Value;
            // Mirror of the start handler: to = 10 caps the start box at 9.
            fromBox.Maximum = to - 1;
        }

        private void okButtonClicked(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            Close();
        }
    }
}
