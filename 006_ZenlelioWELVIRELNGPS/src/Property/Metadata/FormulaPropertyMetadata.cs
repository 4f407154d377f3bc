using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.NGPS.Property.Metadata
{
	/// <summary>
	/// Defines metadata of a property that can hold formulas.
	/// </summary>
	public class FormulaPropertyMetadata : StringPropertyMetadataAttribute
	{
		/// <summary>
		/// Gets or sets a value indicating whether only writable variables are shown in autocompletion.
		/// </summary>
		public bool ShowOnlyWritableVariables { get; set; }

		/// <summary>
		/// Gets or sets if SystemVar VariableCollectionProvider is used and which level should be passed.
		/// </summary>
		public int SystemVarCollectionProviderLevel { get; set; } = -1;
	}
}
