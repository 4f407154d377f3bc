// Stand-in for the outside classes Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.PropertyViewModelBase and
// PropertyViewModelBase<T>: editors of an untyped and of a typed connector.
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public abstract class PropertyViewModelBase : PropertyViewModelCommonBase<IPropertyConnector>
	{
		protected PropertyViewModelBase(IPropertyConnector model, IPropertyMetadata metadata = null)
			: base(model, metadata)
		{
		}
	}

	public abstract class PropertyViewModelBase<T> : PropertyViewModelCommonBase<IPropertyConnector<T>>
	{
		protected PropertyViewModelBase(IPropertyConnector<T> model, IPropertyMetadata metadata = null)
			: base(model, metadata)
		{
		}
	}
}
