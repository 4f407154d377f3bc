namespace Zenlelio.WELVIREL.NGPS.Controls
{
	using System.Windows.Controls;
	using System.Windows;

	/// <summary>
	/// Provides Resources for controls.
	/// </summary>
	public sealed class ControlResources
	{
	}
}
