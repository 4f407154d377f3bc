/*
 * Presents a pen style (color, width, dash style) in a property grid as separate sub-editors plus
 * a preview, for one or many selected values at once. Each sub-editor reads its own field from
 * every entry of Model.Values and writes back through UpdateStyle, which rebuilds every style with
 * only that field replaced. RefreshRequested decides whether the values agree and picks the
 * preview to match. Copy and paste go through SerializableClipboardHelper, and the color editor is
 * built only when the metadata allows color editing.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Property.Metadata;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using Zenlelio.WELVIREL.Globals;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
  public class PenStylePropertyViewModel : PropertyViewModelBase<PenStyle>, IPreviewable
  {
    #region members

    public const double LineWidth = 3;

    #endregion

    #region constructors

    public PenStylePropertyViewModel(IPropertyConnector<PenStyle> model, IPropertyMetadata metadata = null)
      : base(model, metadata)
    {
      // do not copy color as it is handled differently and is more error prone 
      CanEditColor = (metadata as PenStylePropertyMetadataAttribute)?.CanEditColor ?? true;

      // The format shows up to UnitValue.DecimalPlaces fraction digits plus a unit suffix, and
      // step and factor switch with UnitValue.PrintAsMm; for example, with 2 decimal places and
      // points the format is "0.## pt".
      var widthMetaData = new NumericPropertyMetadataAttribute
      {
        Format = "0." + new string('#', UnitValue.DecimalPlaces) + " " + ( UnitValue.PrintAsMm ? UnitValue.MmString : "pt"),
        Step = UnitValue.PrintAsMm ? 0.1 : 0.05,
        Factor = UnitValue.PrintAsMm ? 1 : 2.835271,
      };

      // Each connector reads one field from all selected styles and sends writes to UpdateStyle
      // with only that argument set, so the other fields keep each style's own value.
      var dashStyleEditor = new DashStylePropertyViewModel(
        new UniversalPropertyConnector<System.Drawing.Drawing2D.DashStyle, PenStyle>(
          penConnector => Model.Values.Select(penStyle => penStyle.DashStyle),
          (penConnector, value) => UpdateStyle(dashStyle: value),
          Model),
        null);
      var widthEditor = new NumericValuePropertyViewModel(
              new UniversalPropertyConnector<double, PenStyle>(
                penConnector => Model.Values.Select(penStyle => penStyle.Width),
                (penConnector, value) => UpdateStyle(width: value),
                Model) as IPropertyConnector,
              widthMetaData);
      // When color editing is off, ColorEditor stays null.
      if (CanEditColor)
      {
        var colorEditor = new ColorPropertyViewModel(
          new UniversalPropertyConnector<System.Windows.Media.Color, PenStyle>(
            penConnector => Model.Values.Select(penStyle => penStyle.Color),
            (penConnector, value) => UpdateStyle(color: value),
            Model),
          null);
        ColorEditor = new EditorViewModel(colorEditor, ResourceHelper.Get<PenStyle>("Prop.Color"), ResourceHelper.Get<PenStyle>("Color"));
      }

      DashStyleEditor = new EditorViewModel(dashStyleEditor, ResourceHelper.Get<PenStyle>("Prop.DashStyle"), ResourceHelper.Get<PenStyle>("DashStyle"));
      WidthEditor = new EditorViewModel(widthEditor, ResourceHelper.Get<PenStyle>("Prop.Width"), ResourceHelper.Get<PenStyle>("Width"));

      // Refresh runs here only when the object is exactly this type, so a derived class's
      // overrides are not called before its constructor body has run; that constructor has to call
      // Refresh itself.
      if (GetType() == typeof(PenStylePropertyViewModel))
      {
        Refresh();
      }
    }

    #endregion

    #region properties

    public bool CanEditColor { get; }
    public EditorViewModel ColorEditor { get; }

    public EditorViewModel DashStyleEditor { get; }

    public EditorViewModel WidthEditor { get; }

    #endregion

    #region methods

    /// <summary>
    /// Both handlers take performExecute: false only reports availability, true also performs the
    /// action.
    /// </summary>
    protected override void CommandsRequested(IList<CommandInfo> commands)
    {
      commands.Add(new CommandInfo(CommandInfo.Rules.Copy, CanCopy));
      commands.Add(new CommandInfo(CommandInfo.Rules.Paste, CanPaste));
    }

    bool CanCopy(bool performExecute)
    {
      // Copy needs all selected styles to be equal, because only then does Model.Value stand for
      // all of them.
      var canCopy = !HasDifferentValues;
      if (canCopy && performExecute)
      {
        SerializableClipboardHelper.Store(Model.Value);
      }

      return canCopy;
    }

    bool CanPaste(bool performExecute)
    {
      // Paste is offered for either a pen style or a bare color. A pen style replaces every value.
      // A color only recolors the existing styles, and only when color editing is allowed;
      // otherwise nothing changes, though true is still returned.
      var canPaste = SerializableClipboardHelper.HasDataForFormats(SerializableClipboardHelper.Formats.Color, SerializableClipboardHelper.Formats.PenStyle);
      if (canPaste && performExecute)
      {
        var penStyle = SerializableClipboardHelper.GetPenStyle();
        if (penStyle != null)
        {
          Model.Value = penStyle;
        }
        else if (CanEditColor)
        {
          var color = SerializableClipboardHelper.GetColor();
          if (color.HasValue)
          {
            UpdateStyle(color: color);
          }
        }
      }

      return canPaste;
    }

    protected override void RefreshRequested()
    {
      // When all styles are equal, penStyle receives the shared style used by the line preview.
      HasDifferentValues = !Model.Values.HasOneDistinctValue(out var penStyle);

      if (HasDifferentValues)
      {
        Preview = new DifferentValuesPreviewModel();
      }
      else
      {
        Preview = new LinePenStylePreviewModel(penStyle, penStyleViewModel: this);
      }

      RaisePropertyChanged(nameof(Preview));
    }

    protected override bool FilteringRequested(string filter)
    {
      return CheckForFilter(filter, ColorEditor, DashStyleEditor, WidthEditor, Preview);
    }

    void UpdateStyle(System.Windows.Media.Color? color = null, double? width = null, System.Drawing.Drawing2D.DashStyle? dashStyle = null)
    {
      // A null argument keeps that field of each style, but without color editing every rebuilt
      // style is forced to black. For example, width 2 applied to red/1/Solid and blue/3/Dash
      // gives red/2/Solid and blue/2/Dash, or black for both when color editing is off.
      Model.Values = Model.Values.Select(style => new PenStyle(color: CanEditColor ? color ?? style.Color : System.Windows.Media.Colors.Black, width: width ?? style.Width, dashStyle: dashStyle ?? style.DashStyle));
    }

    /// <summary>
    ///   The preview of a pen style in a pen style properties.
    /// </summary>
    public virtual IPreviewModel Preview
    {
      get;
      protected set;
    }

    #endregion
  }
}
