using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;


namespace Zenlelio.WELVIREL.NGPS.Layout
{
	/// <summary>
	/// Defines a layout.
	/// </summary>
	[Icon(typeof(LayoutDefinition))]
	[EditorProperty(PresenterType = typeof(LayoutDefinitionPropertyViewModel), EntryType = EditorPropertyEntryType.Multiline, RefreshEditorOnChange = true)]
	public abstract partial class LayoutDefinition : ISerializable, IPropertyAdjust, ILayoutDefinition
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LayoutDefinition"/> class.
		/// </summary>
		protected LayoutDefinition()
		{
			// The display name comes from the concrete type's I18NDescription attribute; it is
			// fixed at construction and also used by ToString.
			DisplayName = I18NDescriptionAttribute.GetDescription(GetType());
		}

		/// <inheritdoc />
		public override string ToString()
		{
			return DisplayName;
		}

		/// <summary>
		/// Signals a change of the element's properties.
		/// </summary>
		protected void OnChanged([CallerMemberName] string propertyName = null)
		{
			// The property name defaults to the caller's member name, so property setters can call
			// OnChanged() without arguments.
			Changed?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <inheritdoc />
		public event PropertyChangedEventHandler Changed;

		/// <inheritdoc />
		[Browsable(false)]
		public abstract System.Type LayoutType { get; }
		
		/// <inheritdoc />
		[Browsable(false)]
		public string DisplayName { get; }
		
		/// <inheritdoc />
		public virtual void AdjustProperties(DescriptorCollection<Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor> propertyDescriptors)
		{
			//to overwrite
		}

		/// <inheritdoc />
		public virtual void Serialize(IWritableNode node)
		{
			//to overwrite
		}

		/// <inheritdoc />
		public virtual Boolean Deserialize(IReadableNode node)
		{
			//to overwrite
			return false;
		}
	}
}
