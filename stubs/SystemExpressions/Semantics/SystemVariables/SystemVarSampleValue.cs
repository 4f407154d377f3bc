// Stand-in for the outside expression library: an example call or example argument offered to the user.
namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables
{
	public class SystemVarSampleValue
	{
		public SystemVarSampleValue(string text, string description, string previewValue = null, SystemVarOrderAttribute category = null, string variableDescription = null)
		{
			Text = text;
			Description = description;
			PreviewValue = previewValue;
			CategoryGroup = category ?? SystemVarOrderAttribute.Default;
			VariableDescription = variableDescription;
		}

		/// <summary>
		/// The expression text to insert.
		/// </summary>
		public string Text { get; }

		/// <summary>
		/// What the example stands for.
		/// </summary>
		public string Description { get; }

		/// <summary>
		/// The value to show ahead, or null.
		/// </summary>
		public string PreviewValue { get; }

		public SystemVarOrderAttribute CategoryGroup { get; }

		/// <summary>
		/// A description of the whole call, where it differs from <see cref="Description"/>.
		/// </summary>
		public string VariableDescription { get; }

		public override string ToString()
		{
			return Text;
		}
	}
}
