using System;
using System.ComponentModel;
using System.Linq;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveSelritraImage
{
	/// <summary>
	/// This class implements the general logic for the visualization of an <see cref="InteractiveSelritraImageElement"/> 
	/// and can be extended by derived classes.
	/// </summary>
	internal abstract class AbstractVisualizationFacade : IDisposable
	{
		protected readonly InteractiveSelritraImageElement Element;
		private readonly string[] _RelevantProperties;

		protected AbstractVisualizationFacade(InteractiveSelritraImageElement element, string[] relevantProperties)
		{
			if (element == null)
				throw new ArgumentNullException(nameof(element));
			if (relevantProperties == null)
				throw new ArgumentNullException(nameof(relevantProperties));

			Element = element;
			_RelevantProperties = relevantProperties;

			Element.Changed += ElementOnChanged;
		}

		/// <summary>
		/// This event is triggered when the visualization changed (not necessary updated)
		/// </summary>
		public virtual event EventHandler Changed;

		/// <summary>
		/// Only changes to the properties given at construction raise Changed; all others are
		/// ignored.
		/// </summary>
		protected void ElementOnChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			if (!_RelevantProperties.Contains(propertyChangedEventArgs.PropertyName))
				return;

			RaiseChanged();
		}

		/// <summary>
		/// Can be overwritten to define what should happen when the visual changes.
		/// </summary>
		protected virtual void RaiseChanged()
		{
			Changed?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Detaches from the element; without this the element keeps the facade alive and keeps
		/// calling it.
		/// </summary>
		public void Dispose()
		{
			Element.Changed -= ElementOnChanged;
		}
	}
}
