using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.NGPS.Property.Metadata
{
	/// <summary>
	/// Defines metadata of a property that can encounter formulas.
	/// </summary>
	public class EvaluablePropertyMetadataAttribute : FormulaPropertyMetadata
	{
		/// <inheritdoc />
		public EvaluablePropertyMetadataAttribute()
		{
			// Formula input is single-line and committed on lost focus, so partial formulas are
			// not evaluated while the user is still typing.
			HasMultilineSupport = false;
			CommitBehavior = CommitBehavior.OnLostFocus;
			AutoGrow = false;
		}
	}
}
