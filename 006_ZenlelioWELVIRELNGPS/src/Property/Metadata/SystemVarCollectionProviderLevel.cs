namespace Zenlelio.WELVIREL.NGPS.Property.Metadata
{
	/// <summary>
	/// The levels a formula property can pass as <see cref="FormulaPropertyMetadata.SystemVarCollectionProviderLevel"/>;
	/// -1, the default there, passes none.
	/// </summary>
	public static class SystemVarCollectionProviderLevel
	{
		/// <summary>
		/// The formula is evaluated with the variables of the page its element is on.
		/// </summary>
		public const int Page = 0;
	}
}
