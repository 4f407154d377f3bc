using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Media.Media3D;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	/// <summary>
	/// Dialog for the rotation of a plot: the three angles in degrees. It starts from the value
	/// of the property on the given object; <see cref="Rotation"/> holds the angles entered, in
	/// radians like the property.
	/// </summary>
	public class RotationEditorUI : Form
	{
		private readonly NumericUpDown[] _Angles = new NumericUpDown[3];

		public RotationEditorUI(PropertyDescriptor property, object component)
		{
			var rotation = property?.GetValue(component) is Vector3D value ? value : new Vector3D();
			var degrees = new[] { rotation.X, rotation.Y, rotation.Z };

			Text = property?.DisplayName ?? string.Empty;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;

			var layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, Padding = new System.Windows.Forms.Padding(8) };
			var labels = new[] { "X", "Y", "Z" };
			for (var i = 0; i < _Angles.Length; i++)
			{
				_Angles[i] = new NumericUpDown { Minimum = -360, Maximum = 360, DecimalPlaces = 2, Value = (decimal)Math.Round(degrees[i] * 180 / Math.PI, 2) };
				layout.Controls.Add(new System.Windows.Forms.Label { Text = labels[i], AutoSize = true, Anchor = AnchorStyles.Left }, 0, i);
				layout.Controls.Add(_Angles[i], 1, i);
			}

			var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			var buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
			buttons.Controls.Add(cancel);
			buttons.Controls.Add(ok);
			layout.Controls.Add(buttons, 0, _Angles.Length);
			layout.SetColumnSpan(buttons, 2);

			AcceptButton = ok;
			CancelButton = cancel;
			Controls.Add(layout);
		}

		/// <summary>
		/// The rotation entered, in radians.
		/// </summary>
		public Vector3D Rotation => new Vector3D((double)_Angles[0].Value * Math.PI / 180, (double)_Angles[1].Value * Math.PI / 180, (double)_Angles[2].Value * Math.PI / 180);
	}
}
