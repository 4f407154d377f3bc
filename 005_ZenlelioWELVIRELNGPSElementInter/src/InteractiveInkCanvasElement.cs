using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Ink;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.IO;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using PropertyDescriptor = Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements
{
    /// <summary>
    /// An ink canvas is an element in interactive report to place ux independent drawings.
    /// </summary>
    [Icon(typeof(InteractiveInkCanvasElement))]
    [I18NTooltip("Tooltip", typeof(InteractiveInkCanvasElement))]
    [I18NDescription("Description", typeof(InteractiveInkCanvasElement))]
    [InteractivePresentation(typeof(ViewModels.InteractiveInkCanvasElementViewModel))]
    public sealed class InteractiveInkCanvasElement : InteractiveElement
    {
        #region constants

        /// <summary>
        /// Also the value that Serialize treats as default and omits, and that BeginDeserialization
        /// restores.
        /// </summary>
        private const double DefaultPenWidth = 5;
        /// <summary>
        /// Lower bound applied by the PenWidth setter; values read from XML bypass it.
        /// </summary>
        private const double MinimumPenWidth = 0.1;

        #endregion

        #region members

        #region private

        /// <summary>
        /// Shared default border; every instance starts with a full border around the drawing area.
        /// </summary>
        private static readonly BorderStyle DefaultBorder = new BorderStyle(BorderType.All);

        private string _Tooltip;
        private Color _InkColor = Colors.Black;
        private double _PenWidth = DefaultPenWidth;

        #endregion

        #endregion

        #region properties

        /// <summary>
        /// Gets the ink strokes.
        /// </summary>
        public StrokeCollection Strokes { get; private set; } = new StrokeCollection();

        #endregion

        #region constructor

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public InteractiveInkCanvasElement()
            : base(new UnitSize(45, 25, PageUnit.Mm), AllowedTransformation.Size)
        {
            SupportsHyperRefs = false;

            Border = DefaultBorder;
        }

        #endregion

        #region IInteractiveElement implementation

        /// <summary>
        /// <see cref="IInteractiveElement.AllowDesignTimeInterAction"/>
        /// </summary>
        public override bool AllowDesignTimeInterAction { get; } = false;

        /// <inheritdoc/>
        public override bool TabStopEnabled { get; } = false;

        #endregion

        #region synthetic properties

        /// <summary>
        /// Gets or sets the brush for the ink drawings.
        /// </summary>
        [I18NName("Prop.InkColor", typeof(InteractiveInkCanvasElement))]
        [I18NDescription("InkColor", typeof(InteractiveInkCanvasElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        [EditorProperty]
        public Color InkColor
        {
            get
            {
                return _InkColor;
            }
            set
            {
                if (_InkColor != value)
                {
                    _InkColor = value;
                    OnChanged(nameof(InkColor));
                }
            }
        }

        /// <summary>
        /// Gets or sets the pen width.
        /// </summary>
        [I18NName("Prop.PenWidth", typeof(InteractiveInkCanvasElement))]
        [I18NDescription("PenWidth", typeof(InteractiveInkCanvasElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        [EditorProperty]
        public double PenWidth
        {
            get
            {
                return _PenWidth;
            }
            set
            {
                if (!Equals(_PenWidth, value))
                {
                    // Values are clamped to at least 0.1 and rounded to two decimals, for example
                    // 0.04 becomes 0.1 and 2.345 becomes 2.35 or 2.34 depending on midpoint
                    // rounding. The comparison above uses the raw value, so setting 2.345 twice
                    // raises two notifications.
                    _PenWidth = Math.Round(Math.Max(MinimumPenWidth, value), 2);
                    OnChanged(nameof(PenWidth));
                }
            }
        }

        #endregion

        #region Element overrides

        /// <summary>
        /// Gets or sets the tooltip of the ink canvas.
        /// </summary>
        [I18NName("Prop.TooltipProperty", typeof(InteractiveInkCanvasElement))]
        [I18NDescription("TooltipProperty", typeof(InteractiveInkCanvasElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        [EditorProperty]
        public string Tooltip
        {
            get
            {
                return _Tooltip;
            }
            set
            {
                if (_Tooltip != value)
                {
                    _Tooltip = value;
                    OnChanged("Tooltip");
                }
            }
        }

        /// <summary>
        /// Serializes the object with the specified writer. <see cref="Element.Serialize(IWritableNode)"/>
        /// </summary>
        /// <param name="node">Specifies the node where properties are serialized to.</param>
        public override void Serialize(IWritableNode node)
        {
            base.Serialize(node);

            if (!string.IsNullOrEmpty(Tooltip))
            {
                node.WriteStringElement(nameof(Tooltip), Tooltip);
            }
            // Black is the default restored by BeginDeserialization, so it is not written.
            if (InkColor != Colors.Black)
            {
                node.WriteColorElement(nameof(InkColor), InkColor);
            }
            // A small tolerance avoids writing a width that differs from the default only by
            // floating-point noise.
            if (!PenWidth.IsEqualTo(DefaultPenWidth, 1e-12))
            {
                node.WriteDoubleElement(nameof(PenWidth), PenWidth);
            }
            if (Strokes.Count > 0)
            {
                // Strokes are saved in the binary ink format and stored as raw data; Deserialize
                // reads the same "Strokes" node back into a StrokeCollection.
                MemoryStream strokeStream = new MemoryStream();
                Strokes.Save(strokeStream);

                node.PushNode("Strokes");
                node.WriteRawData("Strokes", StreamHelper.StreamToArray(strokeStream));
                node.PopNode();
            }
        }

        /// <summary>
        /// Specifies if a subnode of the element is supported for deserialization.
        /// </summary>
        /// <param name="node">Specifies the node where properties are deserialized from.</param>
        /// <returns>true if node is supported and has been deserialized; false if node is not supported</returns>
        public override bool Deserialize(IReadableNode node)
        {
            if (base.Deserialize(node))
            {
                return true;
            }

            switch (node.Name)
            {
                case nameof(Tooltip):
                    _Tooltip = node.ReadStringElement();
                    return true;

                case nameof(InkColor):
                    _InkColor = node.ReadColorElement();
                    return true;

                case nameof(PenWidth):
                    // Read without clamping or rounding, so a saved width below 0.1 is kept as
                    // loaded.
                    _PenWidth = node.ReadDoubleElement();
                    return true;

                case "Strokes":
                    Strokes = new StrokeCollection(node.ReadRawData().GetSerializedObjectStream());
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Called when the deserialization of the element's properties started. <see cref="Element.BeginDeserialization"/>
        /// </summary>
        /// <param name="version">Layout version of deserialized properties</param>
        public override void BeginDeserialization(Version version)
        {
            base.BeginDeserialization(version);

            _Tooltip = null;
            _InkColor = Colors.Black;
            _PenWidth = DefaultPenWidth;
            // The existing collection is cleared so an element with no saved strokes loads empty,
            // as Serialize omits an empty collection.
            Strokes.Clear();
        }

        /// <summary>
        /// Adjusts the element properties to be displayed properly. <see cref="Element.AdjustProperties"/>
        /// </summary>
        /// <param name="propertyDescriptors">Properties to adjust</param>
        public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
        {
            base.AdjustProperties(propertyDescriptors);

            propertyDescriptors[nameof(Tooltip)].EditorProperties.Position = 1;
            propertyDescriptors[nameof(InkColor)].EditorProperties.Position = 2;
            propertyDescriptors[nameof(PenWidth)].EditorProperties.Position = 3;
            propertyDescriptors[nameof(Border)].EditorProperties.Position = 4;
            // Border is moved into the General category so it appears with the other drawing
            // settings.
            propertyDescriptors[nameof(Border)].Category = WellKnownCategories.General;
            propertyDescriptors.Remove("BackgroundBrush");
        }

        #endregion
    }
}
