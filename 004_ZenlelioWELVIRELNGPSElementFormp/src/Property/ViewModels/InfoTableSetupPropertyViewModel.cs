/*
 * Backs a property-grid entry for an InfoTableSetup value. Refresh fills Preview with one of three
 * texts: a marker when the selected objects hold different values, the "None" text, or an entry
 * count. RunCommand opens an edit view on a clone and writes the clone back only when that view
 * reports success. The constructor calls Refresh last, so Preview is already set when the view
 * model is first bound.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Commanding;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using ICommand = System.Windows.Input.ICommand;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Property.ViewModels
{
	public class InfoTableSetupPropertyViewModel : PropertyViewModelBase<InfoTableSetup>,
												   IRedirectingViewModel
	{
		private IPreviewModel _Preview;

		public InfoTableSetupPropertyViewModel(IPropertyConnector<InfoTableSetup> model, IPropertyMetadata metadata = null)
			: base(model, metadata)
		{
			RunCommand = new Command(ExecuteRun);

			this.RegisterDefaultCopyPasteActions();

			Refresh();
		}

		public ICommand RunCommand { get; }

		private void ExecuteRun()
		{
			// Editing a clone means a cancelled dialog leaves Model.Value untouched.
			var clone = Model.Value.Clone();
			// The edit view gets the first wrapped Element, or null when no wrapped object is an
			// Element.
			var plot = Model.GetWrappedObjects().OfType<Element>().FirstOrDefault();
			var vm = new InfoTableSetupViewModel(clone, plot);

			Messenger.Send(new RequestViewMessage(vm, result =>
			{
				// Only an explicit true commits the edit; false and null both discard the clone.
				if(result == true)
				{
					Model.Value = clone;
				}
			}, true));
		}

		protected override void RefreshRequested()
		{
			// With several objects selected, typedValue is only meaningful when they all share one
			// value.
			HasDifferentValues = !Model.Values.HasOneDistinctValue(out var typedValue);

			if(HasDifferentValues)
			{
				Preview = new DifferentValuesPreviewModel();
				return;
			}

			if(typedValue.IsEmpty)
			{
				Preview = new PreviewModel(ResourceHelper.Get<InfoTableSetupPropertyViewModel>("None"));
			}
			else
			{
				// For example, a setup with RowCount 3 has the number 3 formatted into the
				// localized "Entries" text.
				Preview = new PreviewModel(ResourceHelper.Format<InfoTableSetupPropertyViewModel>("Entries", typedValue.RowCount));
			}
		}

		public IPreviewModel Preview
		{
			get => _Preview;
			private set => Set(ref _Preview, value);
		}

		public Type RedirectingViewType => typeof(InfoTableSetupWindow);
	}
}
