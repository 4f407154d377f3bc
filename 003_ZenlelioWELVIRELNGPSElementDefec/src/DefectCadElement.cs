/*
 * Loads the defects of a measurement into an interactive CAD element and keeps the settings used
 * to draw them. DoUpdateData fetches the defect list from the injected defect provider. The colour
 * provider chosen in the property grid is stored, and its Changed events are re-raised as this
 * element's own change. The positions collected in Tooltips are projected through the CAD camera
 * in GetTooltips. Serialize and Deserialize save and restore the colour provider with its type
 * information, plus the visualisation mode and the fit flag. The dependent-variable overrides
 * report and upgrade the formulas of the two colour providers that use formulas.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.Element.Defect.ColorProvider;
using Zenlelio.WELVIREL.NGPS.Element.Defect.Property.ViewModels;
using Zenlelio.WELVIREL.NGPS.Element.Defect.ViewModels;
using Zenlelio.WELVIREL.NGPS.Element.Design;
using Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveCadElement;
using Zenlelio.WELVIREL.NGPS.Element.MultiCharacteristic;
using Zenlelio.WELVIREL.NGPS.Element.RawData;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect
{
	/// <summary>
	/// CAD element that shows the defects of its measurement as spheres, boxes or voxels on the CAD
	/// model, each coloured by the defect colour provider and with its own tooltip.
	/// </summary>
	[Icon(typeof(DefectCadElement))]
	[I18NTooltip("Tooltip", typeof(DefectCadElement))]
	[I18NDescription("Description", typeof(DefectCadElement))]
	[I18NCategory("Defect", typeof(KnownElementCategories))]
	[TooltipHandler(typeof(DefectCadElementTooltipProvider))]
	[DataBindingCondition(MultiCharacteristicType.Defect, true)]
	[InteractivePresentation(typeof(DefectCadElementViewModel))]
	public class DefectCadElement : InteractiveCadElementBase, IRawDataAssetConsumer<DefectItem>, IDefectTooltipElement
	{
		/// <summary>
		/// Pixels per millimetre at 96 dpi.
		/// </summary>
		private const double ScreenResolutionFactor = 96.0 / 25.4;

		private readonly IRawDataAssetProvider<DefectItem> _DefectProvider;
		/// <summary>
		/// Stands in whenever no provider has been set or loaded, so the DefectColorProvider getter
		/// never returns null.
		/// </summary>
		private readonly DefaultDefectColorProvider _DefaultDefectColorProvider = new DefaultDefectColorProvider();
		private DefectColorProviderBase _DefectColorProvider;
		/// <summary>
		/// Starts as an empty array rather than null; the Defects setter also turns null into an
		/// empty array, so callers can enumerate it without a null check.
		/// </summary>
		private IReadOnlyCollection<DefectItem> _Defects = new DefectItem[0];
		private DefectCadVisualizationMode _VisualizationMode;
		private bool _FitDefects = true;

		public DefectCadElement(IRawDataAssetProvider<RawDataItem> rawDataProvider, IRawDataService rawDataService, IRawDataAssetProvider<DefectItem> defectProvider)
			: base(rawDataProvider, rawDataService)
		{
			_DefectProvider = defectProvider ?? throw new ArgumentNullException(nameof(defectProvider));
		}

		/// <summary>
		/// The scene position of each drawn defect, filled by the shape builders.
		/// </summary>
		internal List<(Point3D position, DefectItem defect)> Tooltips { get; } = new List<(Point3D position, DefectItem defect)>();

		[Style(false)]
		[I18NName("Prop.DefectColorProvider", typeof(DefectCadElement))]
		[I18NDescription("DefectColorProvider", typeof(DefectCadElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty(PresenterType = typeof(DefectColorProviderPropertyViewModel))]
		public DefectColorProviderBase DefectColorProvider
		{
			get => _DefectColorProvider ?? _DefaultDefectColorProvider;
			set
			{
				// Compares against the effective provider, so assigning the default instance while
				// no provider is set does nothing.
				if (ReferenceEquals(value, DefectColorProvider))
				{
					return;
				}

				// Unsubscribing the old provider stops it from raising changes on this element
				// after it has been replaced.
				if (_DefectColorProvider != null)
				{
					_DefectColorProvider.Changed -= OnDefectColorProviderChanged;
				}

				// Both the stored object and the one subscribed to are the result of
				// InMemorySnapshot.Clone, not the reference that was passed in.
				_DefectColorProvider = InMemorySnapshot.Clone<DefectColorProviderBase>(value, null);
				_DefectColorProvider.Changed += OnDefectColorProviderChanged;

				OnChanged(nameof(DefectColorProvider));
			}
		}

		[I18NName("Prop.VisualizationMode", typeof(DefectCadElement))]
		[I18NDescription("VisualizationMode", typeof(DefectCadElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		[EnumPropertyMetadata(ResourceType = typeof(DefectCadVisualizationMode))]
		public DefectCadVisualizationMode VisualizationMode
		{
			get => _VisualizationMode;
			set => Set(ref _VisualizationMode, value);
		}

		[I18NName("Prop.FitDefects", typeof(DefectCadElement))]
		[I18NDescription("FitDefects", typeof(DefectCadElement))]
		[I18NCategory("Appearance", typeof(WellKnownCategories))]
		[EditorProperty]
		public bool FitDefects
		{
			get => _FitDefects;
			set => Set(ref _FitDefects, value);
		}

		[Browsable(false)]
		public IReadOnlyCollection<DefectItem> Defects
		{
			get => _Defects;
			private set => Set(ref _Defects, value ?? new DefectItem[0]);
		}

		protected override void DoUpdateData()
		{
			base.DoUpdateData();
			// The base data is refreshed first, then the defect list for this element is reloaded
			// through the defect provider.
			Defects = _DefectProvider.GetAssetList(this);
		}

		private void OnDefectColorProviderChanged(object sender, PropertyChangedEventArgs e)
		{
			// Any property change inside the colour provider is reported as a change of the
			// DefectColorProvider property itself.
			OnChanged(nameof(DefectColorProvider));
		}

		/// <summary>
		/// Projects the defect positions through the current camera onto the element; defects outside
		/// the element get no tooltip.
		/// </summary>
		public IEnumerable<(UnitPoint tooltipLocation, DefectItem defectItem)> GetTooltips()
		{
			// Without a camera state no view can be built, so the sequence ends empty.
			if (CadCameraState == null)
				yield break;

			// Converts the element size from millimetres to pixels at 96 dpi: a 100 mm wide
			// element gives about 377.95 px, which the uint cast below cuts to 377.
			var width = Transform.Size.Width.AsMm * ScreenResolutionFactor;
			var height = Transform.Size.Height.AsMm * ScreenResolutionFactor;

			var viewPort = new Zenlelio.DortaRa.SimpleX.ViewPort((uint)width, (uint)height);
			var view = new Zenlelio.DortaRa.SimpleX.View(CadCameraState, viewPort);
			var modelToView = TransformToMatrix(view.ModelToViewTransform);

			// Iterates over a copy, so the list may change while this lazy sequence is still being
			// consumed.
			foreach (var (position, defect) in Tooltips.ToArray())
			{
				var projectedPoint = modelToView.Transform(position);

				// Treats projected coordinates from -1 to 1 as the visible range and maps them to
				// 0..1, with Y flipped so that 0 is the top. A projected point (0.5, 0.5) gives
				// xNorm 0.75 and yNorm 0.25.
				var xNorm = 0.5 * (projectedPoint.X + 1.0);
				var yNorm = 0.5 * (-projectedPoint.Y + 1.0);

				// Points beyond the viewport on either axis are skipped; values exactly on the
				// edge count as inside.
				if (xNorm >= 0.0 && xNorm <= 1.0 && yNorm >= 0.0 && yNorm <= 1.0)
				{
					// width and height are pixels at 96 dpi; the point is taken back to millimetres.
					yield return (Element2Global(new UnitPoint(xNorm * width / ScreenResolutionFactor, yNorm * height / ScreenResolutionFactor, PageUnit.Mm)), defect);
				}
			}
		}

		public override void Serialize(IWritableNode node)
		{
			base.Serialize(node);

			// The provider is written in its own child node together with its type information, so
			// Deserialize can recreate the concrete class. The effective provider is written, so a
			// default provider is saved as well.
			node.PushNode(nameof(DefectColorProvider));
			node.WriteTypeInfo(DefectColorProvider);
			DefectColorProvider.Serialize(node);
			node.PopNode();

			node.WriteEnumElement(nameof(VisualizationMode), VisualizationMode);
			node.WriteBooleanElement(nameof(FitDefects), FitDefects);
		}

		public override bool Deserialize(IReadableNode node)
		{
			// The base class handles its own properties first; only elements it does not accept
			// reach the switch.
			if (base.Deserialize(node))
			{
				return true;
			}

			switch (node.Name)
			{
				case nameof(DefectColorProvider):
					// Goes through the field rather than the setter, so no change is raised. A
					// null result leaves the field null, and the getter then falls back to the
					// default provider.
					_DefectColorProvider = (DefectColorProviderBase)node.CreateObjectFromTypeInfo();
					if (_DefectColorProvider != null)
					{
						node.Deserialize(_DefectColorProvider);
						_DefectColorProvider.Changed += OnDefectColorProviderChanged;
					}
					return true;
				case nameof(VisualizationMode):
					_VisualizationMode = node.ReadEnumElement<DefectCadVisualizationMode>();
					return true;
				case nameof(FitDefects):
					_FitDefects = node.ReadBooleanElement();
					return true;
				default:
					return false;
			}
		}

		protected override void AddDependentVariables(ICollection<string> dependentVariables)
		{
			base.AddDependentVariables(dependentVariables);

			// The label text and the formula of a scale provider, or of a colour scheme provider,
			// are added to the list the base has filled.
			if (!string.IsNullOrEmpty(LabelText))
			{
				dependentVariables.Add(LabelText);
			}

			if (DefectColorProvider is ThreeColorScaleDefectColorProvider scale && !string.IsNullOrEmpty(scale.Formula))
			{
				dependentVariables.Add(scale.Formula);
			}

			// The colour scheme provider's formula is added only when defects are grouped by
			// property.
			if (DefectColorProvider is ColorSchemeDefectColorProvider color
				&& color.GroupingMode == DefectGroupingMode.Property
				&& !string.IsNullOrEmpty(color.Formula))
			{
				dependentVariables.Add(color.Formula);
			}
		}

		protected override void UpdateDependentVariables(Version version)
		{
			base.UpdateDependentVariables(version);

			// Formulas are upgraded whatever the grouping mode. When the text changes, the
			// provider's setter raises a change, which the subscription turns into a
			// DefectColorProvider change.
			if (DefectColorProvider is ThreeColorScaleDefectColorProvider scale)
			{
				scale.Formula = SystemVarConverter.UpdateExpression(scale.Formula, version);
			}

			if (DefectColorProvider is ColorSchemeDefectColorProvider color)
			{
				color.Formula = SystemVarConverter.UpdateExpression(color.Formula, version);
			}
		}

		RawDataAssetConsumerOptions<DefectItem> IRawDataAssetConsumer<DefectItem>.GetOptions()
		{
			return new DefectConsumerOptions();
		}
	}
}
