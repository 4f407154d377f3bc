/*
 * Code-behind for a CAD scene view. It shows a hover tooltip for CAD points, changes the point
 * selection on click, copies the hovered characteristic names to the clipboard and loads mesh
 * models from dropped raw data. The view model's GetToolTip hit-tests the mouse position, and its
 * result fills one reused ToolTip. The tooltip's Tag keeps the last hit so the copy command can
 * read it. Mouse down and mouse wheel hide the tooltip, and mouse move refreshes it only while no
 * mouse button is pressed.
 */
using System.Diagnostics;
using System.Linq;
using System.Printing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;
using Zenlelio.WELVIREL.PiWeb.UI.Controls;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using Zenlelio.DortaRa.SimpleX.Extensions;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using log4net;
using Zenlelio.WELVIREL.NGPS;
using System.Text;
using Zenlelio.WELVIREL.PiWeb.UI;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Cad
{
    /// <summary>
    /// Interaktionslogik für RawDataCadEditorView.xaml
    /// </summary>
    public partial class QdbExplorerCadEditorView
	{
		/// <summary>
		/// Logger used by the copy handler when the clipboard throws a COM exception.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger("QdbExplorerCadEditorView");

		#region ShowButtons

		/// <summary>
		/// Identifies the <c>ShowButtons</c> dependency property.
		/// </summary>
		public static readonly DependencyProperty ShowButtonsProperty =
		DependencyProperty.Register("ShowButtons", typeof(bool), typeof(QdbExplorerCadEditorView), new PropertyMetadata(true));

		/// <summary>
		/// Determines if the buttons should be shown.
		/// </summary>
		public bool ShowButtons
		{
			get { return (bool)GetValue(ShowButtonsProperty); }
			set { SetValue(ShowButtonsProperty, value); }
		}

		#endregion

		/// <summary>
		/// Single tooltip reused for every hover; its Tag holds the last hit info, or null, and is
		/// read by CopyCommandBinding_Executed.
		/// </summary>
		private readonly ToolTip _Tooltip;
		/// <summary>
		/// Tooltip content, updated in place on each mouse move instead of being recreated.
		/// </summary>
		private readonly WpfSelritraTooltipControl _SelritraTooltipControl;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public QdbExplorerCadEditorView()
		{
			InitializeComponent();

			// Preview events tunnel, so these handlers run before SceneView's own bubbling mouse
			// handlers.
			SceneView.PreviewMouseMove += OnMouseMove;
			SceneView.PreviewMouseDown += OnMouseDown;
			SceneView.PreviewMouseWheel += OnMouseWheel;

			// One-millisecond delays make the tooltip react almost immediately when the pointer
			// moves.
			ToolTipService.SetInitialShowDelay(SceneView, 1);
			ToolTipService.SetBetweenShowDelay(SceneView, 1);

			this._SelritraTooltipControl = new WpfSelritraTooltipControl();
			// With AbsolutePoint placement the tooltip sits at HorizontalOffset/VerticalOffset in
			// screen coordinates, which OnMouseMove sets; the transparent background leaves only
			// the content control's visuals.
			this._Tooltip = new ToolTip
			{
				StaysOpen = true,
				Placement = PlacementMode.AbsolutePoint,
				Padding = new Thickness(0),
				HasDropShadow = false,
				Background = Brushes.Transparent,
				BorderBrush = null,
				Content = this._SelritraTooltipControl
			};
			TextOptions.SetTextFormattingMode(this._Tooltip, TextFormattingMode.Display);
			this.ToolTip = this._Tooltip;
		}


		/// <summary>
		/// Wraps a characteristic as a CadPoint, colored by its category and keeping the entity as
		/// tag.
		/// </summary>
		private static CadPoint ConvertCharacteristicToCadPoint(IInspectionPlanEntity entity)
		{
			return new CadPoint(
				color: DataTreeNode.GetCategoryColorWpf(entity.GetCategory()),
				vertex: entity.GetCadLocation().Value,
				normal: entity.GetCadDirection(),
				category: entity.GetCategory(),
				tag: entity);
		}

		/// <summary>
		/// Selection rules: without Ctrl the hit points replace the selection; with Ctrl they are
		/// removed if all are already selected, otherwise appended. A miss leaves the selection as
		/// it was, but the change is still raised.
		/// </summary>
		private void OnMouseDown(object sender, MouseButtonEventArgs e)
		{
			_Tooltip.Visibility = Visibility.Hidden;

			var viewModel = DataContext as RawDataCadEditorViewModel;
			if (viewModel != null && viewModel.AllowPointSelection)
			{
				// Hit-test uses this control's size, not SceneView's.
				var info = viewModel.GetToolTip(e.GetPosition(SceneView), new Size(ActualWidth, ActualHeight));
				if (info != null)
				{
					var cadPoints = info.Characteristics.Select(ConvertCharacteristicToCadPoint).ToArray();

					if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
					{
						if (viewModel.SelectedPoints.ContainsAll(cadPoints))
							viewModel.SelectedPoints = viewModel.SelectedPoints.Except(cadPoints);
						else
							viewModel.SelectedPoints = viewModel.SelectedPoints.Concat(cadPoints);
					}
					else
						viewModel.SelectedPoints = cadPoints;
				}
				
				viewModel.RaiseSelectedPointsChanged();
			}
		}

		private void OnMouseWheel(object sender, MouseWheelEventArgs e)
		{
			_Tooltip.Visibility = Visibility.Hidden;
		}

		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			// Only runs with all buttons released, so dragging in the scene does not move or
			// refresh the tooltip.
			if (e.LeftButton == MouseButtonState.Released && e.RightButton == MouseButtonState.Released && e.MiddleButton == MouseButtonState.Released)
			{
				var viewModel = DataContext as RawDataCadEditorViewModel;
				if (viewModel != null)
				{
					var info = viewModel.GetToolTip(e.GetPosition(SceneView), new Size(ActualWidth, ActualHeight));
					if (info != null)
					{
						this._SelritraTooltipControl.TooltipText.Inlines.Clear();
						this._SelritraTooltipControl.TooltipText.Inlines.Add(info.Text);
						// Detail text is cleared first so a hit on several characteristics shows
						// no stale description.
						this._SelritraTooltipControl.DetailText = null;
						// Icon and description appear only when exactly one top-level
						// characteristic is hit.
						if (info.TopLevelCharacteristics.Length == 1)
						{
							this._SelritraTooltipControl.Icon = info.Icon;
							this._SelritraTooltipControl.DetailText = info.Description;
						}
						this._SelritraTooltipControl.InfoPointHorizontalAlignment = HorizontalAlignment.Left;
						this._SelritraTooltipControl.InfoPointVerticalAlignment = VerticalAlignment.Top;

						_Tooltip.Placement = PlacementMode.AbsolutePoint;
						// Moves the tooltip's top-left corner LargeRadius+2 pixels up and left of
						// the point, so its top-left info point lands on the CAD point; e.g.
						// radius 8 and point (100,50) give (90,40).
						var point = info.Point2D - new Vector(this._SelritraTooltipControl.LargeRadius + 2, this._SelritraTooltipControl.LargeRadius + 2);
						// PointToScreen returns device pixels, which are converted to
						// device-independent units for the offsets.
						var position = Globals.Globals.PixelToDip(this.SceneView.PointToScreen(point));
						this._Tooltip.HorizontalOffset = position.X;
						this._Tooltip.VerticalOffset = position.Y;
						// The tooltip's real screen position can only be read once it has a
						// presentation source.
						if (PresentationSource.FromVisual(this._Tooltip) != null)
						{
							var offset = Globals.Globals.PixelToDip(this._Tooltip.PointToScreen(new Point()));
							// A gap larger than 2 means the popup was placed away from the
							// requested spot. The info point is then moved to the opposite corner
							// on the shifted axes.
							if ((offset - position).Length.IsGreaterThan(2))
							{
								var tooltipPosition = position;
								// Shifted up and left: the point is anchored at the bottom-right,
								// so the tooltip goes LargeRadius+2 down and right of it.
								if (offset.X.IsLessThan(this._Tooltip.HorizontalOffset) && offset.Y.IsLessThan(this._Tooltip.VerticalOffset))
								{
									this._SelritraTooltipControl.InfoPointHorizontalAlignment = HorizontalAlignment.Right;
									this._SelritraTooltipControl.InfoPointVerticalAlignment = VerticalAlignment.Bottom;
									var newPoint = info.Point2D + new Vector(this._SelritraTooltipControl.LargeRadius + 2, this._SelritraTooltipControl.LargeRadius + 2);
									tooltipPosition = Globals.Globals.PixelToDip(this.SceneView.PointToScreen(newPoint));
								}
								else if (offset.X.IsLessThan(this._Tooltip.HorizontalOffset))
								{
									this._SelritraTooltipControl.InfoPointHorizontalAlignment = HorizontalAlignment.Right;
									// Shifted left only: the anchor is on the right, so the offset
									// is (+r+2, −(r+2)).
									var newPoint = info.Point2D + new Vector(this._SelritraTooltipControl.LargeRadius + 2, 0 - (this._SelritraTooltipControl.LargeRadius + 2));
									tooltipPosition = Globals.Globals.PixelToDip(this.SceneView.PointToScreen(newPoint));
								}
								else if (offset.Y.IsLessThan(this._Tooltip.VerticalOffset))
								{
									this._SelritraTooltipControl.InfoPointVerticalAlignment = VerticalAlignment.Bottom;
									// Subtracting (r+2, −(r+2)) gives (−(r+2), +(r+2)), placing
									// the tooltip left of and below the point with the anchor at
									// the bottom.
									var newPoint = info.Point2D - new Vector(this._SelritraTooltipControl.LargeRadius + 2, 0 - (this._SelritraTooltipControl.LargeRadius + 2));
									tooltipPosition = Globals.Globals.PixelToDip(this.SceneView.PointToScreen(newPoint));
								}
								this._Tooltip.HorizontalOffset = tooltipPosition.X;
								this._Tooltip.VerticalOffset = tooltipPosition.Y;
							}
						}
					}

					// Stays open even on a miss; visibility hides it instead, and Tag records the
					// hit for copying.
					_Tooltip.IsOpen = true;
					_Tooltip.Visibility = info != null ? Visibility.Visible : Visibility.Hidden;
					_Tooltip.Tag = info;
				}
			}
		}

		/// <summary>
		/// Copies the names of the hovered top-level characteristics, joined by ';', only while the
		/// tooltip is visible; names A and B give "A;B". Nothing is copied when there are no names.
		/// </summary>
		private void CopyCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			IDataObject dataObject = null;
			if (_Tooltip.Visibility == Visibility.Visible)
			{
				var info = _Tooltip.Tag as CadViewerSelritraTooltipInfo;
				if (info != null)
				{
					var builder = new StringBuilder();
					foreach (var entity in info.TopLevelCharacteristics)
					{
						// The separator goes only between names, never first or last.
						if (builder.Length > 0)
							builder.Append(';');
						builder.Append(entity.Name);
					}

					if (builder.Length > 0)
					{
						dataObject = new DataObject();
						dataObject.SetData(typeof(string), builder.ToString());
					}
				}
			}

			// A COMException from the clipboard is logged and reported to the user instead of
			// propagating.
			try
			{
				if (dataObject != null)
					ClipboardSecure.SetDataObject(dataObject);
			}
			catch (COMException ex)
			{
				log.Debug("a com exception occured in CopyCommandBinding_Executed()", ex);
				MessageBox.Show(
					ResourceHelper.Get(typeof(QdbExplorerCadEditorView), "CopyError"),
					ResourceHelper.Get(typeof(QdbExplorerCadEditorView), "Error"),
					MessageBoxButton.OK,
					MessageBoxImage.Error);
			}
		}

		private void ContentControl_DragEnter(object sender, DragEventArgs e)
		{
			// Only arrays of RawDataInformation are accepted; any other drag shows no drop effect.
			if (e.Data.GetDataPresent(typeof(Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest.RawDataInformation[])))
			{
				e.Effects = DragDropEffects.Copy;
			}
			else
			{
				e.Effects = DragDropEffects.None;
			}
		}

		private void ContentControl_Drop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof(Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest.RawDataInformation[])))
			{
				e.Effects = DragDropEffects.Copy;

				var data = (RawDataInformation[])e.Data.GetData(typeof(Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest.RawDataInformation[]));

				// Each valid CAD model in the dropped data is loaded; if DataContext is not the
				// expected view model, nothing is loaded.
				foreach (var raw in RawDataHelper.GetValidCadModels(data))
				{
					(DataContext as RawDataCadEditorViewModel)?.LoadMeshModels(raw);
				}
			}
		}
	}
}
