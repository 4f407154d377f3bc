namespace Zenlelio.WELVIREL.NGPS.Controls
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Markup;

	/// <summary>
	/// Interface Logic for <see cref="CommonStyles"/>.
	/// </summary>
	public partial class CommonStyles : ResourceDictionary
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CommonStyles"/> class.
		/// </summary>
		public CommonStyles()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Gets the separator menu item style.
		/// </summary>
		/// <value>
		/// The separator menu item style.
		/// </value>
		public Style SeparatorMenuItemStyle => (Style)this[ "SeparatorMenuItemStyle" ];
	}
}
