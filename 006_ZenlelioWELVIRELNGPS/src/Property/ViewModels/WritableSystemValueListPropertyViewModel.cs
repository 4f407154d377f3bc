namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using Zenlelio.WELVIREL.NGPS.SystemVariables;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

	/// <summary>
	/// Editor of a value that an element writes into its writable system variable: the value is
	/// typed, or chosen from the value list of the variable of the edited elements.
	/// </summary>
	public class WritableSystemValueListPropertyViewModel : PropertyViewModelBase<string>, ITextWithProposalsViewModel
	{
		#region members

		private readonly ValueListProposalsViewModel _Proposals;
		private string _Text;

		#endregion

		#region constructors

		public WritableSystemValueListPropertyViewModel(IPropertyConnector<string> model, IPropertyMetadata metadata = null)
			: base(model, metadata)
		{
			_Proposals = new ValueListProposalsViewModel(model, GetValueList(model));

			Refresh();
		}

		#endregion

		#region properties

		public string Text
		{
			get => _Text;
			set
			{
				// Only a change is written, so Refresh does not write the value back.
				if (Update(ref _Text, value) && !IsRefreshing)
				{
					Model.Value = _Text;
				}
			}
		}

		public bool IsEditable => !HasDifferentValues;

		public IEnumViewModel Proposals => _Proposals;

		#endregion

		#region methods

		protected override void RefreshRequested()
		{
			HasDifferentValues = !Model.Values.HasOneDistinctValue(out var value);
			Text = HasDifferentValues ? string.Empty : value;
			RaisePropertyChanged(nameof(IsEditable));
		}

		/// <summary>
		/// The values that the variables of all edited elements offer, each once, in the order of the
		/// first list.
		/// </summary>
		private static string[] GetValueList(IPropertyConnector model)
		{
			var values = new List<string>();
			foreach (var element in model.GetWrappedObjects().OfType<Element.Element>())
			{
				var variable = SystemVarHelper.GetVariable(element) as IWritableSystemVar;
				var valueList = variable?.GetValueList(element);
				if (valueList == null)
					continue;

				values.AddRange(valueList.Where(item => item != null).Select(item => Convert.ToString(item, CultureInfo.CurrentCulture)));
			}

			return values.Distinct().ToArray();
		}

		#endregion

		#region class ValueListProposalsViewModel

		private class ValueListProposalsViewModel : EnumViewModelBase<string>
		{
			public ValueListProposalsViewModel(IPropertyConnector model, IEnumerable<string> values)
				: base(model)
			{
				var selected = ModelT.Values.HasOneDistinctValue(out var value) ? value : null;
				Items = values.Select(item => (IEnumItemViewModel)new EnumItemViewModel(item, item, item == selected)).ToArray();
			}

			protected override void RefreshRequested()
			{
				var selected = ModelT.Values.HasOneDistinctValue(out var value) ? value : null;
				SelectedItem = Items.FirstOrDefault(item => Equals(item.Model, selected));
			}
		}

		#endregion
	}
}
