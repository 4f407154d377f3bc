using System;
using System.Windows.Forms;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls
{
	/// <summary>
	/// Text field for the characteristic name that filters an inspection plan; every change of the
	/// name raises <see cref="FilterChanged"/>.
	/// </summary>
	public class InspectionPlanFilterControl : UserControl
	{
		private readonly TextBox _CharacteristicNameTextBox = new TextBox { Dock = DockStyle.Fill };

		public InspectionPlanFilterControl()
		{
			_CharacteristicNameTextBox.TextChanged += (sender, e) => FilterChanged?.Invoke(this, EventArgs.Empty);
			Controls.Add(_CharacteristicNameTextBox);
		}

		public event EventHandler FilterChanged;

		public string FilterCharacteristicName
		{
			get { return _CharacteristicNameTextBox.Text; }
			set { _CharacteristicNameTextBox.Text = value ?? string.Empty; }
		}
	}
}
