namespace Zenlelio.WELVIREL.NGPS.Data.Qdb {
	using System;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
	using DataService = Zenlelio.WELVIREL.PiWeb.Api.DataService;

	/// <summary>
	/// Represents a rule for filtering the results based on a field/value combination.
	/// </summary>
	public class FieldConditionDescription : ConditionDescription, IEquatable<FieldConditionDescription>
	{
		/// <summary>
		/// Initialize a new instances of the <see cref="FieldConditionDescription"/> class.
		/// </summary>
		public FieldConditionDescription()
		{
		}

		/// <summary>
		/// Initialize a new instances of the <see cref="FieldConditionDescription"/> class.
		/// </summary>
		/// <param name="def">The <see cref="FieldDefinition"/>.</param>
		/// <param name="operation">The <see cref="Operation"/>.</param>
		/// <param name="value">The value to use in the comparison.</param>
		public FieldConditionDescription(FieldDefinition def, Operation operation, string value)
			: base(operation, value)
		{
			this.Definition = def;
		}

		/// <summary>
		/// Initialize a new instances of the <see cref="FieldConditionDescription"/> class.
		/// </summary>
		/// <param name="def">The <see cref="FieldDefinition"/>.</param>
		/// <param name="operation">The special operation.</param>
		public FieldConditionDescription(FieldDefinition def, DataService.Rest.SpecialOperation operation)
			: base(operation)
		{
			this.Definition = def;
		}

		/// <summary>
		/// Gets or sets the definition.
		/// </summary>
		/// <value>The definition.</value>
		[System.Xml.Serialization.XmlElement("Definition")]
		public FieldDefinition Definition { get; set; }

		/// <summary>
		/// Gets the type of the field.
		/// </summary>
		/// <value>The type of the field.</value>
		public override FieldType FieldType => this.Definition?.FieldType ?? default(FieldType);

		/// <summary>
		/// Gets the field name.
		/// </summary>
		/// <value>The field name.</value>
		public override string SearchKey => this.Definition?.FieldName;

		/// <summary>
		/// Determines whether this instance has a definition.
		/// </summary>
		/// <returns>true, if this instance has a definition.</returns>
		public override bool HasDefinition()
		{
			// Without a definition, FieldType falls back to its default value and SearchKey is
			// null.
			return this.Definition != null;
		}

		/// <summary>
		/// Determines whether the specified <see cref="object" />, is equal to this instance.
		/// </summary>
		/// <param name="obj">The <see cref="object" /> to compare with the current object.</param>
		/// <returns><c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
		public override bool Equals(object obj)
		{
			// An object of any other type, or null, becomes null here and so compares unequal.
			return this.Equals(obj as FieldConditionDescription);
		}

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. </returns>
		public override int GetHashCode()
		{
			// A missing definition contributes 1 and a null value hashes like an empty string, so
			// neither case throws.
			return this.Operation.GetHashCode() ^ (this.Definition != null ? this.Definition.GetHashCode() : 1) ^ (this.Value ?? "").GetHashCode();
		}

		#region IEquatable<FieldConditionDescription> Members

		/// <summary>
		/// Determines whether the specified <see cref="FieldConditionDescription"/>, is equal to this instance.
		/// </summary>
		/// <param name="other">The <see cref="FieldConditionDescription"/> to compare with the current object.</param>
		/// <returns><c>true</c> if the specified <see cref="FieldConditionDescription" /> is equal to this instance; otherwise, <c>false</c>.</returns>
		public bool Equals(FieldConditionDescription other)
		{
			// Casting to object keeps this null test from invoking any overloaded equality
			// operator.
			if ((object)other == null) {
				return false;
			}

			if ((object)this == (object)other) {
				return true;
			}

			// Two rules match only when their field names are equal under case-sensitive ordinal
			// comparison and their field types agree; a missing definition matches only another
			// missing one. The remaining state is left to the base comparison.
			return StringComparer.Ordinal.Equals(this.Definition?.FieldName, other.Definition?.FieldName) && this.Definition?.FieldType == other.Definition?.FieldType && base.Equals(other);
		}

		#endregion
	}
}
