/*
 * Shows line caps as a grid of preview images and supports copy and paste through the clipboard.
 * The static constructor runs once and builds every combination of filled and unfilled, each cap
 * type except None, and each LineCap.LineCapSizes entry. It renders both a normal and a mirrored
 * image for each combination. Each instance picks one of the two arrays based on the metadata and
 * marks the item equal to the shared value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Element.Line;
using Zenlelio.WELVIREL.NGPS.Property.Metadata;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
	public class LineCapPropertyViewModel : EnumViewModelBase<LineCap>
	{
		private struct Pair
		{
			public LineCap LineCap { get; }

			public ImageSource Image { get; }

			public Pair(LineCap lineCap, ImageSource image)
			{
				this = default(Pair);
				LineCap = lineCap;
				Image = image;
			}
		}

		private static readonly Pair[] MirroredPairs;

		private static readonly Pair[] Pairs;

		static LineCapPropertyViewModel()
		{
			List<Pair> pairs = new List<Pair>();
			List<Pair> mirroredPairs = new List<Pair>();
			// All filled caps come first, then all unfilled ones. Within each group the order
			// follows the enum, and each cap type is followed by its sizes, which sets the order
			// in the grid.
			foreach (LineCap item in new bool[2] { true, false }.SelectMany((bool filled) => from LineCapType lineCapType in Enum.GetValues(typeof(LineCapType))
				where lineCapType != LineCapType.None
				from size in LineCap.LineCapSizes
				select new LineCap
				{
					CapType = lineCapType,
					Filled = filled,
					Size = size
				}))
			{
				pairs.Add(new Pair(item, MakeImage(item, mirrored: false)));
				// Both image sets are drawn up front, so each constructor only selects a prebuilt
				// array.
				mirroredPairs.Add(new Pair(item, MakeImage(item, mirrored: true)));
			}
			Pairs = pairs.ToArray();
			MirroredPairs = mirroredPairs.ToArray();
		}

		public LineCapPropertyViewModel(IPropertyConnector<LineCap> model, IPropertyMetadata metadata = null)
			: base(model, metadata)
		{
			base.ColumnCount = 9;
			// Mirrored comes from LineCapPropertyMetadataAttribute, and any other metadata or none
			// gives the unmirrored images.
			bool mirrored = (metadata as LineCapPropertyMetadataAttribute)?.Mirrored ?? false;
			LineCap selectedValue;
			base.HasDifferentValues = !CompareHelper.HasOneDistinctValue(model.Values, out selectedValue);
			// Because None is filtered out, no item ever shows a cap of type None.
			base.Items = (from pair in mirrored ? MirroredPairs : Pairs
				select new EnumItemViewModel(pair.LineCap, pair.Image, pair.LineCap.Equals(selectedValue))).ToList();
		}

		private bool CanCopy(bool performExecute)
		{
			// Copy is only offered when all values agree and an item is selected.
			bool flag = !(base.HasDifferentValues || base.SelectedItem == null);
			// A false performExecute only checks whether the command is available, while true also
			// carries it out.
			if (flag && performExecute)
			{
				SerializableClipboardHelper.Store((LineCap)base.SelectedItem.Model);
			}
			return flag;
		}

		private bool CanPaste(bool performExecute)
		{
			bool flag = SerializableClipboardHelper.HasDataFor<LineCap>();
			if (flag && performExecute)
			{
				LineCap lineCap = SerializableClipboardHelper.Get<LineCap>(true);
				// If no item equals the pasted cap, the selection stays as it was, but the command
				// still reports that it is available.
				IEnumItemViewModel enumItemViewModel = base.Items.FirstOrDefault((IEnumItemViewModel item) => lineCap.Equals(item.Model));
				if (enumItemViewModel != null)
				{
					enumItemViewModel.IsSelected = true;
				}
			}
			return flag;
		}

		protected override void CommandsRequested(IList<CommandInfo> commands)
		{
			commands.Add(new CommandInfo(CommandInfo.Rules.Copy, CanCopy));
			commands.Add(new CommandInfo(CommandInfo.Rules.Paste, CanPaste));
		}

		private static ImageSource MakeImage(LineCap lineCap, bool mirrored)
		{
			DrawingGroup drawingGroup = new DrawingGroup();
			using (DrawingContext drawingContext = drawingGroup.Open())
			{
				Pen pen = new Pen(Brushes.Black, 3.0);
				// The horizontal guideline at 7.5 snaps the 3-pixel line near y=8 to device pixels
				// so the preview stays sharp.
				drawingContext.PushGuidelineSet(new GuidelineSet(null, new double[1] { 7.5 }));
				// A normal image draws from x=10 to x=35 and a mirrored one from x=30 to x=5, so
				// the line runs in the opposite direction.
				LineCap.DrawLineWithCap(drawingContext, pen, lineCap, null, new Point(mirrored ? 30 : 10, 8.0), new Point(mirrored ? 5 : 35, 8.0));
				drawingContext.Pop();
			}
			// The drawing is frozen because these images are kept in static arrays and shared by
			// all instances.
			return (ImageSource)new DrawingImage(drawingGroup).GetAsFrozen();
		}
	}
}
