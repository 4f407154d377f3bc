using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	///     The pens, brushes and peaks an element draws with, each under a key. Besides its style every entry
	///     knows how it is offered in the property grid (name, description, category, position, visibility)
	///     and in the legend (text, group, visibility). Only the styles are saved with the element; the rest
	///     is set up by the element's code.
	/// </summary>
	public sealed class PenMagazine : ISerializable, IPropertyAdjust
	{
		/// <summary>
		///     The colours that multi-colour pens take for the colour indexes 1, 2, ...; index 0 keeps the
		///     pen's own colour.
		/// </summary>
		private static readonly Color[] MultiColors =
		{
			Colors.Red, Colors.Green, Colors.Orange, Colors.Magenta, Colors.DarkCyan, Colors.Brown,
			Colors.Purple, Colors.Olive, Colors.DeepPink, Colors.SteelBlue, Colors.DarkGoldenrod, Colors.SlateGray
		};

		private readonly Dictionary<string, Entry> _Entries = new Dictionary<string, Entry>();
		private readonly Dictionary<string, string> _KeyMapping = new Dictionary<string, string>();
		private readonly EventHandler _Changed;

		/// <param name="changed">Called whenever a style of the magazine changes.</param>
		public PenMagazine(EventHandler changed = null)
		{
			_Changed = changed;
		}

		#region Creation

		public void CreatePen(string key, PenStyle style, Type resourceType, PropertyCategory category, bool visible = true,
			PenLegendCategory legendCategory = PenLegendCategory.NotAssigned, int position = 0)
		{
			Create(key, resourceType, category, visible, legendCategory, position).Pen = style ?? PenStyle.DefaultPen;
		}

		public void CreateBrush(string key, BrushStyle style, Type resourceType, PropertyCategory category, bool visible = true,
			PenLegendCategory legendCategory = PenLegendCategory.NotAssigned, int position = 0)
		{
			Create(key, resourceType, category, visible, legendCategory, position).Brush = style ?? BrushStyle.DefaultBrush;
		}

		/// <summary>
		///     Creates a peak; <paramref name="pen" /> is the pen the peak is shown with in the legend.
		/// </summary>
		public void CreatePeak(string key, Peak peak, PenStyle pen, Type resourceType, PropertyCategory category, bool isMultiColor, bool visible,
			PenLegendCategory legendCategory = PenLegendCategory.NotAssigned, int position = 0)
		{
			var entry = Create(key, resourceType, category, visible, legendCategory, position);
			entry.Peak = peak ?? new Peak(PeakType.Simple);
			entry.Pen = pen ?? PenStyle.DefaultPen;
			entry.IsMultiColor = isMultiColor;
		}

		private Entry Create(string key, Type resourceType, PropertyCategory category, bool visible, PenLegendCategory legendCategory, int position)
		{
			var name = resourceType != null ? ResourceHelper.Get(resourceType, "Prop." + key) : key;
			var entry = new Entry
			{
				Category = category,
				Visible = visible,
				LegendVisible = true,
				LegendCategory = legendCategory,
				Position = position,
				Name = name,
				Description = resourceType != null ? ResourceHelper.Get(resourceType, key) : null,
				LegendText = name
			};

			// Creating a key again replaces the entry, so a derived element can redefine a pen of its base.
			_Entries[key] = entry;
			return entry;
		}

		#endregion

		#region Styles

		public Pen GetPen(string key)
		{
			return GetEntry(key).GetPen();
		}

		public PenStyle GetPenStyle(string key)
		{
			return GetEntry(key).Pen;
		}

		public Brush GetBrush(string key)
		{
			return GetEntry(key).GetBrush();
		}

		public BrushStyle GetBrushStyle(string key)
		{
			return GetEntry(key).Brush;
		}

		/// <summary>
		///     Returns the peak; a peak that is switched off (<see cref="SetVisibility" />) is returned as
		///     <see langword="null" /> unless <paramref name="ignoreVisibility" /> is set.
		/// </summary>
		public Peak GetPeak(string key, bool ignoreVisibility = false)
		{
			var entry = GetEntry(key);
			return entry.Visible || ignoreVisibility ? entry.Peak : null;
		}

		public void UpdatePen(string key, PenStyle style)
		{
			var entry = FindEntry(key);
			if (entry == null || style == null || Equals(entry.Pen, style))
				return;

			entry.Pen = style;
			OnChanged();
		}

		public void UpdateBrush(string key, BrushStyle style)
		{
			var entry = FindEntry(key);
			if (entry == null || style == null || Equals(entry.Brush, style))
				return;

			entry.Brush = style;
			OnChanged();
		}

		/// <summary>
		///     Sets the pen a peak is shown with.
		/// </summary>
		public void UpdatePeak(string key, PenStyle style)
		{
			UpdatePen(key, style);
		}

		private void UpdatePeak(string key, Peak peak)
		{
			var entry = FindEntry(key);
			if (entry == null || peak == null || ReferenceEquals(entry.Peak, peak))
				return;

			entry.Peak = peak;
			OnChanged();
		}

		/// <summary>
		///     Takes over the style of the entry <paramref name="key" /> of <paramref name="source" />.
		/// </summary>
		public void UpdateMagazineEntryFrom(PenMagazine source, string key)
		{
			var from = source?.FindEntry(key);
			var to = FindEntry(key);
			if (from == null || to == null)
				return;

			to.Pen = from.Pen;
			to.Brush = from.Brush;
			to.Peak = from.Peak;
			OnChanged();
		}

		/// <summary>
		///     Colours the multi-colour entries for the colour index of a segment, characteristic or plot;
		///     <paramref name="name" /> names that group, the colour depends on the index alone.
		/// </summary>
		public void UpdateMultiColorPens(string name, int index)
		{
			Color? color = index > 0 ? MultiColors[(index - 1) % MultiColors.Length] : (Color?)null;
			foreach (var entry in _Entries.Values.Where(entry => entry.IsMultiColor))
				entry.MultiColor = color;
		}

		#endregion

		#region Grid and legend settings

		public void SetVisibility(string key, bool visible)
		{
			var entry = FindEntry(key);
			if (entry != null)
				entry.Visible = visible;
		}

		public void SetLegendVisibility(string key, bool visible)
		{
			var entry = FindEntry(key);
			if (entry != null)
				entry.LegendVisible = visible;
		}

		public void SetLegendText(string key, string text)
		{
			var entry = FindEntry(key);
			if (entry != null)
				entry.LegendText = text;
		}

		public void SetLegendCategory(string key, PenLegendCategory category)
		{
			var entry = FindEntry(key);
			if (entry != null)
				entry.LegendCategory = category;
		}

		public void SetI18nName(string key, string name)
		{
			var entry = FindEntry(key);
			if (entry != null)
				entry.Name = name;
		}

		public void SetDescription(string key, string description)
		{
			var entry = FindEntry(key);
			if (entry != null)
				entry.Description = description;
		}

		public void SetPosition(string key, int position)
		{
			var entry = FindEntry(key);
			if (entry != null)
				entry.Position = position;
		}

		/// <summary>
		///     Sets whether the entry takes the colours of <see cref="UpdateMultiColorPens" />.
		/// </summary>
		public void SetMultiColorFlag(string key, bool isMultiColor)
		{
			var entry = FindEntry(key);
			if (entry == null)
				return;

			entry.IsMultiColor = isMultiColor;
			if (!isMultiColor)
				entry.MultiColor = null;
		}

		/// <summary>
		///     Lets <paramref name="key" /> stand for the entry <paramref name="mappedKey" />, so code written
		///     for the usual keys finds the entries of an element that names them differently.
		/// </summary>
		public void AddKeyMapping(string key, string mappedKey)
		{
			_KeyMapping[key] = mappedKey;
		}

		/// <summary>
		///     The key of the entry that <paramref name="key" /> stands for; the key itself without a mapping.
		/// </summary>
		public string GetMappedKey(string key)
		{
			return key != null && _KeyMapping.TryGetValue(key, out var mappedKey) ? mappedKey : key;
		}

		/// <summary>
		///     Offers each entry as a grid entry of its own key, to be placed in groups as "PenMagazine.key".
		/// </summary>
		public void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
		{
			foreach (var pair in _Entries)
			{
				var key = pair.Key;
				var entry = pair.Value;
				var type = entry.Peak != null ? typeof(Peak) : entry.Brush != null ? typeof(BrushStyle) : typeof(PenStyle);

				propertyDescriptors[key] = new PropertyDescriptor(key, type)
				{
					Name = entry.Name,
					Description = entry.Description,
					Category = entry.Category,
					IsVisible = entry.Visible,
					EditorProperties = new EditorPropertyAttribute { Position = entry.Position },
					CustomConnectProperties = (parent, descriptor) => Connect(parent, key, type)
				};
			}
		}

		private static IPropertyConnector Connect(IPropertyConnector parent, string key, Type type)
		{
			IEnumerable<PenMagazine> Magazines() => parent.Values.OfType<PenMagazine>();

			if (type == typeof(Peak))
				return new UniversalPropertyConnector<Peak>(_ => Magazines().Select(m => m.GetPeak(key, true)), (_, value) => Magazines().ToList().ForEach(m => m.UpdatePeak(key, value)));
			if (type == typeof(BrushStyle))
				return new UniversalPropertyConnector<BrushStyle>(_ => Magazines().Select(m => m.GetBrushStyle(key)), (_, value) => Magazines().ToList().ForEach(m => m.UpdateBrush(key, value)));
			return new UniversalPropertyConnector<PenStyle>(_ => Magazines().Select(m => m.GetPenStyle(key)), (_, value) => Magazines().ToList().ForEach(m => m.UpdatePen(key, value)));
		}

		#endregion

		#region Serialization

		/// <summary>
		///     Writes the style of every entry into a node named by its key.
		/// </summary>
		public void Serialize(IWritableNode node)
		{
			foreach (var pair in _Entries)
			{
				node.PushNode(pair.Key);
				if (pair.Value.Peak != null)
				{
					node.PushNode("Peak");
					pair.Value.Peak.Serialize(node);
					node.PopNode();
					node.PushNode("Pen");
					pair.Value.Pen.Serialize(node);
					node.PopNode();
				}
				else if (pair.Value.Brush != null)
				{
					pair.Value.Brush.Serialize(node);
				}
				else
				{
					pair.Value.Pen.Serialize(node);
				}

				node.PopNode();
			}
		}

		/// <summary>
		///     Reads the style of the entry the node is named after; nodes of keys the element no longer
		///     creates are skipped.
		/// </summary>
		public bool Deserialize(IReadableNode node)
		{
			var entry = FindEntry(node.Name);
			if (entry == null)
				return false;

			if (entry.Peak != null)
			{
				foreach (var child in node.ReadNodes())
				{
					if (child.Name == "Peak")
						entry.Peak = Peak.Deserialize(child);
					else if (child.Name == "Pen")
						entry.Pen = PenStyle.Deserialize(child);
				}
			}
			else if (entry.Brush != null)
			{
				entry.Brush = BrushStyle.Deserialize(node);
			}
			else
			{
				entry.Pen = PenStyle.Deserialize(node);
			}

			return true;
		}

		#endregion

		private Entry FindEntry(string key)
		{
			return key != null && _Entries.TryGetValue(GetMappedKey(key), out var entry) ? entry : null;
		}

		private Entry GetEntry(string key)
		{
			return FindEntry(key) ?? throw new KeyNotFoundException($"The pen magazine has no entry '{key}'.");
		}

		private void OnChanged()
		{
			_Changed?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		///     One pen, brush or peak with its grid and legend settings.
		/// </summary>
		private sealed class Entry
		{
			private PenStyle _Pen;
			private BrushStyle _Brush;
			private Color? _MultiColor;
			private Pen _CachedPen;
			private Brush _CachedBrush;

			public PenStyle Pen
			{
				get => _Pen;
				set
				{
					_Pen = value;
					_CachedPen = null;
				}
			}

			public BrushStyle Brush
			{
				get => _Brush;
				set
				{
					_Brush = value;
					_CachedBrush = null;
				}
			}

			public Peak Peak { get; set; }

			/// <summary>
			///     The colour given by the colour scheme, which replaces the pen's own colour while set.
			/// </summary>
			public Color? MultiColor
			{
				get => _MultiColor;
				set
				{
					if (_MultiColor == value)
						return;

					_MultiColor = value;
					_CachedPen = null;
					_CachedBrush = null;
				}
			}

			public bool IsMultiColor { get; set; }

			public PropertyCategory Category { get; set; }

			public bool Visible { get; set; }

			public bool LegendVisible { get; set; }

			public PenLegendCategory LegendCategory { get; set; }

			public string LegendText { get; set; }

			public string Name { get; set; }

			public string Description { get; set; }

			public int Position { get; set; }

			public Pen GetPen()
			{
				if (_CachedPen == null && _Pen != null)
					_CachedPen = (_MultiColor.HasValue ? new PenStyle(_Pen, _MultiColor.Value) : _Pen).CreatePen();

				return _CachedPen;
			}

			public Brush GetBrush()
			{
				if (_CachedBrush == null && _Brush != null)
					_CachedBrush = (_MultiColor.HasValue ? new BrushStyle(_Brush, _MultiColor.Value) : _Brush).CreateBrush();

				return _CachedBrush;
			}
		}
	}
}
