using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Zenlelio.WELVIREL.NGPS.Element.Label
{
	/// <summary>
	/// Common base class for all label element style definitions.
	/// </summary>
	public abstract class ElementStyleDefinition
	{
		/// <summary>
		/// The internal constructor limits subclasses to this assembly.
		/// </summary>
		internal ElementStyleDefinition()
		{
		}

		/// <summary>
		/// Returns the type of the corresponding style renderer implementation.
		/// </summary>
		protected internal abstract Type ElementStyleType { get; }

		#region INotifyPropertyChanged

		/// <summary>
		/// Occurs when a property of this instance changes.
		/// </summary>
		public event PropertyChangedEventHandler Changed;

		/// <summary>
		/// The property name defaults to the calling setter's name.
		/// </summary>
		protected void OnChanged([CallerMemberName] String propertyName = null)
		{
			Changed?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}

	/// <summary>
	/// Common base class for all label element style definitions.
	/// </summary>
	public abstract class ElementStyleDefinition<T> : ElementStyleDefinition where T : ElementStyle
	{
		/// <inheritdoc />
		protected internal override Type ElementStyleType { get; } = typeof(T);
	}
}
