namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Views
{
	using System.Globalization;

	/// <summary>
	/// Search text box for inspection plans. When the first character is typed,
	/// a wildcard is appended automatically and the caret is placed before it.
	/// </summary>
	public class InspectionPlanFilterTextBox : PiWeb.UI.Controls.SearchTextBox
	{
		#region OnTextChanged

		protected override void OnTextChanged()
		{
			base.OnTextChanged();

			var text = this.Text;
			// Only a single non-wildcard character gets the suffix. After the suffix the text has
			// length 2, so setting Text below does not append again.
			if (text.Length == 1 && text != '*'.ToString(CultureInfo.InvariantCulture))
			{
				text = text + "*";
				this.Text = text;
				// For example, "a" becomes "a*" with the caret at 1, so further typing lands
				// before the wildcard.
				SearchBox.SelectionStart = this.Text.Length - 1;
			}
		}

		#endregion
	}
}
