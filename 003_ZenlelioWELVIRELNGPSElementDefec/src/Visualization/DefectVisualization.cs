/*
 * Links a defect element to its visualization. The constructor subscribes to the element's Changed
 * event, and Changed is re-raised only when the changed property's name appears in the list
 * supplied by the subclass. Dispose removes that subscription.
 */
using System;
using System.Linq;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect.Visualization
{
	/// <summary>
	/// Contains the basic information of how to visualize a defect CAD element.
	/// </summary>
	internal abstract class DefectVisualization : IDisposable
	{
		public DefectCadElement Element { get; }

		protected DefectVisualization(DefectCadElement element, string[] relevantProperties)
		{
			Element = element ?? throw new ArgumentNullException(nameof(element));
			_RelevantProperties = relevantProperties ?? throw new ArgumentNullException(nameof(relevantProperties));

			Element.Changed += ElementOnChanged;
		}

		#region internals

		private readonly string[] _RelevantProperties;

		#endregion

		#region Changed event

		public event EventHandler Changed;

		protected void ElementOnChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
		{
			// Names not in the list, including a null name, are ignored, so no rebuild happens.
			if (!_RelevantProperties.Contains(propertyChangedEventArgs.PropertyName))
				return;

			RaiseChanged();
		}

		protected void RaiseChanged()
		{
			Changed?.Invoke(this, EventArgs.Empty);
		}

		#endregion Changed event

		#region interface

		public void Dispose()
		{
			// Detaching here keeps the element from still calling back into this disposed object.
			Element.Changed -= ElementOnChanged;
		}

		#endregion
	}
}
