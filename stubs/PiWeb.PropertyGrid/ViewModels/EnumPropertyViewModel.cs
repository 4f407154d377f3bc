// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels.EnumPropertyViewModel: offers the
// values of an enum as choices; flags (with UseExtendedMode), bools and the parts of a composite value are offered as
// switches, each written on its own.
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels
{
	public class EnumPropertyViewModel : EnumViewModelBase<object>
	{
		private readonly Type _EnumType;
		private readonly bool _IsSwitchList;
		private readonly bool _IsFlagList;

		public EnumPropertyViewModel(IPropertyConnector model, IPropertyMetadata metadata = null)
			: base(model, metadata)
		{
			var enumMetadata = metadata as EnumPropertyMetadataAttribute;
			var type = Nullable.GetUnderlyingType(model.ConnectorType) ?? model.ConnectorType;

			_IsSwitchList = model.ChildCount > 1 || type == typeof(bool);
			_EnumType = !_IsSwitchList && type.IsEnum ? type : null;
			_IsFlagList = _EnumType != null && enumMetadata?.UseExtendedMode == true && _EnumType.IsDefined(typeof(FlagsAttribute), false);

			if (enumMetadata != null)
				ColumnCount = enumMetadata.ColumnCount;

			Items = _IsSwitchList ? MakeSwitches(enumMetadata) : MakeChoices(enumMetadata);
			Refresh();
		}

		protected override void RefreshRequested()
		{
			if (_IsSwitchList)
			{
				var different = false;
				foreach (var item in Items)
				{
					var values = Model.GetChild((int)item.Model).Values.Select(value => value as bool?);
					different |= !values.HasOneDistinctValue(out var value);
					item.IsSelected = value == true;
				}

				HasDifferentValues = different;
			}
			else if (_IsFlagList)
			{
				var values = Model.Values.Select(ToBits).ToList();
				HasDifferentValues = !values.HasOneDistinctValue(out _);
				foreach (var item in Items)
				{
					var flag = ToBits(item.Model);
					item.IsSelected = values.Count > 0 && values.All(bits => flag == 0 ? bits == 0 : (bits & flag) == flag);
				}
			}
			else
			{
				HasDifferentValues = !Model.Values.HasOneDistinctValue(out var value);
				SelectedItem = HasDifferentValues ? null : Items.FirstOrDefault(item => Equals(item.Model, value));
			}
		}

		/// <summary>A switch writes its part (or its flag) at once; a choice becomes the selection.</summary>
		protected override void OnItemIsSelectedChanged(IEnumItemViewModel item)
		{
			if (_IsSwitchList)
			{
				if (!IsRefreshing)
					Model.GetChild((int)item.Model).Value = item.IsSelected;
			}
			else if (_IsFlagList)
			{
				if (!IsRefreshing)
				{
					var flag = ToBits(item.Model);
					Model.Values = Model.Values.Select(value =>
					{
						var bits = ToBits(value);
						bits = item.IsSelected ? (flag == 0 ? 0 : bits | flag) : bits & ~flag;
						return Enum.ToObject(_EnumType, bits);
					}).ToList();
				}
			}
			else
			{
				base.OnItemIsSelectedChanged(item);
			}
		}

		private IReadOnlyList<IEnumItemViewModel> MakeSwitches(EnumPropertyMetadataAttribute metadata)
		{
			return Enumerable.Range(0, Model.ChildCount)
				.Select(index => (IEnumItemViewModel)new EnumItemViewModel(index, Localize(metadata, Model.GetChild(index).Name), false))
				.ToList();
		}

		private IReadOnlyList<IEnumItemViewModel> MakeChoices(EnumPropertyMetadataAttribute metadata)
		{
			if (_EnumType == null)
				return new IEnumItemViewModel[0];

			var values = Enum.GetValues(_EnumType).Cast<object>()
				.Where(value => metadata?.Filter == null || !metadata.Filter.Contains(value))
				.ToList();

			if (metadata?.Order != null)
			{
				var order = metadata.Order.ToList();
				values = values.OrderBy(value => order.IndexOf(value) < 0 ? int.MaxValue : order.IndexOf(value)).ToList();
			}

			return values.Select(value => (IEnumItemViewModel)new EnumItemViewModel(value, TextOf(value, metadata), false)).ToList();
		}

		/// <summary>The text of an enum value: by the metadata of its field, if it has one, else by its name.</summary>
		private string TextOf(object value, EnumPropertyMetadataAttribute metadata)
		{
			var name = Enum.GetName(_EnumType, value) ?? value.ToString();
			var field = _EnumType.GetField(name);
			if (field != null && Attribute.GetCustomAttribute(field, typeof(EnumPropertyMetadataAttribute)) is EnumPropertyMetadataAttribute fieldMetadata)
				return fieldMetadata.Localize(fieldMetadata.Name ?? name);

			return Localize(metadata, name);
		}

		private static string Localize(EnumPropertyMetadataAttribute metadata, string name)
		{
			return metadata != null ? metadata.Localize(name) : name;
		}

		private static long ToBits(object value)
		{
			return value == null ? 0 : Convert.ToInt64(value);
		}
	}
}
