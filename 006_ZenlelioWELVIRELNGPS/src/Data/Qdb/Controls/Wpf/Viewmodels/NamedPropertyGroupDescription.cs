/*
 * Extends WPF's PropertyGroupDescription with a display label, an optional attribute key and a set
 * of selectable grouping modes. When a key is set and no property path is given, GroupNameFromItem
 * reads the item's attribute value by that key and passes it through Converter. Otherwise, the
 * base property-path grouping applies. Selecting a grouping mode swaps Converter, moves the
 * IsSelected flag between modes and raises GroupingModeChanged. The label, key and sort flag are
 * written to and read from a serialization node.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	public class NamedPropertyGroupDescription : PropertyGroupDescription, IEquatable<NamedPropertyGroupDescription>, ISerializable
	{
		private GroupingMode _SelectedGroupingMode;

		public NamedPropertyGroupDescription()
		{
		}

		public NamedPropertyGroupDescription(string description, string path) : base(path)
		{
			Description = description;
		}

		public NamedPropertyGroupDescription(string description, string path, IValueConverter converter) : base(path, converter)
		{
			Description = description;
		}

		public NamedPropertyGroupDescription(string description, string path, IValueConverter converter, StringComparison comparison) : base(path, converter, comparison)
		{
			Description = description;
		}

		/// <summary>
		/// Passing null as the path leaves PropertyName null, which sends GroupNameFromItem down
		/// the key branch.
		/// </summary>
		public NamedPropertyGroupDescription(string description, ushort key) : base(null)
		{
			Description = description;
			Key = key;
		}

		public NamedPropertyGroupDescription(string description, ushort key, IValueConverter converter) : base(null, converter)
		{
			Description = description;
			Key = key;
		}

		public NamedPropertyGroupDescription(string description, ushort key, ICollection<GroupingMode> modes) : base(null)
		{
			Description = description;
			Key = key;
			Modes = modes;

			// The first mode is selected. Null or empty modes leave Converter null and no mode
			// selected.
			var selectedMode = modes?.FirstOrDefault();
			if (selectedMode == null)
				return;

			Converter = selectedMode.Converter;
			SelectedGroupingMode = selectedMode;
		}

		public event EventHandler<EventArgs> GroupingModeChanged;

		/// <summary>
		/// ushort.MaxValue means no attribute key is set, and IsAttributeGroupDescription tests for
		/// exactly that value.
		/// </summary>
		public ushort Key { get; private set; } = ushort.MaxValue;

		public ICommand SetGroupingModeCommand => new RelayCommand<GroupingMode>(mode =>
		{
			SelectedGroupingMode = mode;
		});

		public bool IsAttributeGroupDescription => Key != ushort.MaxValue;

		public string Description { get; private set; }
		public ICollection<GroupingMode> Modes { get; }

		public bool IsSortingDescending { get; set; }

		public GroupingMode SelectedGroupingMode
		{
			get => _SelectedGroupingMode;
			set
			{
				// The old mode is cleared before the swap, so only the current mode is flagged by
				// this description. GroupingModeChanged fires on every set, even when the value is
				// the same.
				if (_SelectedGroupingMode != null)
					_SelectedGroupingMode.IsSelected = false;
				Set(ref _SelectedGroupingMode, value);
				if (_SelectedGroupingMode != null)
				{
					_SelectedGroupingMode.IsSelected = true;
					Converter = _SelectedGroupingMode.Converter;
				}
				GroupingModeChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Returns false and raises no notification when the new value equals the stored one.
		/// </summary>
		protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value)) return false;
			field = value;
			RaisePropertyChanged(propertyName);
			return true;
		}

		public override object GroupNameFromItem(object item, int level, CultureInfo culture)
		{
			if (Key != ushort.MaxValue && PropertyName == null)
			{
				// A non-matching item or a missing attribute yields null, which is still passed to
				// the converter. The grouping level is passed as the converter parameter.
				object value = (item as IAttributeValueProviderViewModel)?[Key]?.Value;
				if (Converter != null)
					value = Converter.Convert(value, typeof(object), level, culture);
				return value;
			}
			return base.GroupNameFromItem(item, level, culture);
		}

		public bool Equals(NamedPropertyGroupDescription other)
		{
			// Converter, Modes, the selected mode and IsSortingDescending play no part in
			// equality.
			return other != null && string.Equals(Description, other.Description) && string.Equals(PropertyName, other.PropertyName) && (Key == other.Key);
		}

		public void Serialize(IWritableNode node)
		{
			// Modes and the selected grouping mode are not written, so after Deserialize the
			// converter comes only from whatever code constructs the instance.
			node.WriteIntegerElement("Key", Key);
			node.WriteStringElement("Description", Description);
			node.WriteBooleanElement("IsSortingDescending", IsSortingDescending);
		}

		public bool Deserialize(IReadableNode node)
		{
			foreach (var childNode in node.ReadNodes())
			{
				switch (childNode.Name)
				{
					case "Key":
						// The integer is cast to ushort. Unknown element names are skipped, and
						// the method returns true whatever it reads.
						Key = (ushort)childNode.ReadIntegerElement();
						break;
					case "Description":
						Description = childNode.ReadStringElement();
						break;
					case "IsSortingDescending":
						IsSortingDescending = childNode.ReadBooleanElement();
						break;
					default:
						break;
				}
			}
			return true;
		}
	}
}
