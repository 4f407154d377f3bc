namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	/// <summary>
	/// One attribute that is written when a measurement is saved: the attribute key and either a
	/// fixed value (text, number, date or catalog entry key, as the attribute definition asks) or
	/// an expression that is evaluated when writing.
	/// </summary>
	public sealed class WriteAttributeAction
	{
		public WriteAttributeAction(ushort key, bool isExpression = false, object value = null)
		{
			Key = key;
			IsExpression = isExpression;
			Value = value;
		}

		/// <summary>The key of the attribute written.</summary>
		public ushort Key { get; }

		/// <summary>Whether <see cref="Value"/> is an expression text to evaluate.</summary>
		public bool IsExpression { get; }

		/// <summary>The value, or the expression text; null writes no value.</summary>
		public object Value { get; }

		public override string ToString()
		{
			return IsExpression ? $"K{Key} = {{{Value}}}" : $"K{Key} = {Value}";
		}
	}
}
