namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Models
{
	/// <inheritdoc />
	/// <remarks>
	/// To-be-inherited from by all sorts of specialized <see cref="ITooltipValue"/> implementations that are meant to be contained within <see cref="ITooltipEntry"/> instances.
	/// </remarks>
	/// <typeparam name="T">Represents the type of the <see cref="Value"/> of a <see cref="TooltipValue{T}"/>.</typeparam>
	public abstract class TooltipValue<T> : ITooltipValue
	{
		/// <summary>
		/// Constructor for a <see cref="TooltipValue{T}"/>.
		/// </summary>
		/// <param name="label">The <see cref="Label"/> for this <see cref="TooltipValue{T}"/>, acting as a kind of alternative text.</param>
		/// <param name="value">The <see cref="TooltipValue{VAL}.Value"/> of this <see cref="TooltipValue{T}"/>.</param>
		/// <remarks>
		/// When overridden by an inheriting class it must include all parameters, otherwise it may result in missing implementations of factory methods.
		/// </remarks>
		protected TooltipValue(string label, T value)
		{
			Value = value;
			Label = label;
			// Emphasize is abstract, so this virtual dispatch runs the derived setter before the
			// derived constructor body has run.
			Initialize();
		}

		/// <summary>
		/// Represents the value of this <see cref="TooltipValue{T}"/>.
		/// </summary>
		public T Value { get; }

		private void Initialize()
		{
			Emphasize = false;
		}

		/// <summary>
		/// <see cref="TooltipValue{T}"/> that describes what meaning the <see cref="Value"/> has. This acts as a kind of alternative text.
		/// </summary>
		/// <remarks>
		/// For example a <see cref="TooltipValue{T}"/> by default may contain a <see cref="double"/> which
		/// represents a 'Max' value whereupon the <see cref="Label"/> should be 'Max'.
		/// Because the actual value is questionable without the <see cref="Label"/> and vice versa,
		/// <see cref="Label"/>s are localized within the Zenlelio.WELVIREL.PiWeb.Tooltips.dll, please request a translation for your language at the deployment of a <see cref="ITooltipEntry"/> instance if you deem it necessary.
		/// </remarks>
		public string Label { get; }

		/// <inheritdoc />
		public abstract string Content { get; }

		/// <inheritdoc />
		public abstract bool IsEmpty { get; }

		/// <inheritdoc />
		public abstract bool Emphasize { get; set; }
	}
}
