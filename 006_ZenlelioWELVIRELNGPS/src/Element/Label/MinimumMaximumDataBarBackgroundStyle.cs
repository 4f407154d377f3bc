/*
 * Defines a data bar background whose scale runs between a configurable lowest and highest value,
 * plus the per-element style that draws it. The definition holds the two limits and writes and
 * reads them after the base data bar settings. It also orders them in the property editor. On each
 * render, the element style reads the label's value and hands it, with the limits and bar color,
 * to the shared bar renderer.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using PropertyDescriptor = Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element.Label
{
    /// <summary>
    /// Data bar background style.
    /// </summary>
    [Browsable(true)]
    public sealed class MinimumMaximumDataBarBackgroundStyle : DataBarBackgroundStyle<MinimumMaximumDataBarBackgroundStyle, MinimumMaximumDataBarElementBackgroundStyle>
    {
        /// <inheritdoc />
        public override String Name
        {
            // The display name comes from localized resources keyed by this type.
            get { return ResourceHelper.Get(typeof(MinimumMaximumDataBarBackgroundStyle), "Name"); }
        }

        /// <summary>
        /// Gets or sets the display lower limit.
        /// </summary>
        [Style(false)]
        [I18NName("Prop.LowestValue", typeof(MinimumMaximumDataBarBackgroundStyle))]
        [I18NDescription("LowestValue", typeof(MinimumMaximumDataBarBackgroundStyle))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        [EditorProperty]
        [PropertyMetadata(Default = 0.0)]
        public Double LowestValue
        {
            get
            {
                // The lowest value has no field of its own: it is kept in StartBarValue, so the
                // bar start always equals the lower limit.
                return StartBarValue;
            }
            set
            {
                // Values within 1e-12 of the current one count as equal, leave the value untouched
                // and raise no change notification; HighestValue follows the same rule.
                if (!DoubleCompareExtensions.IsEqualTo(value, StartBarValue, 1e-12))
                {
                    StartBarValue = value;

                    OnChanged("LowestValue");
                }
            }
        }

        /// <summary>
        /// Gets or sets the display upper limit.
        /// </summary>
        [Style(false)]
        [I18NName("Prop.HighestValue", typeof(MinimumMaximumDataBarBackgroundStyle))]
        [I18NDescription("HighestValue", typeof(MinimumMaximumDataBarBackgroundStyle))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        [EditorProperty]
        [PropertyMetadata(Default = 100.0)]
        public Double HighestValue
        {
            get
            {
                return _HighestValue;
            }
            set
            {
                if (!DoubleCompareExtensions.IsEqualTo(value, _HighestValue, 1e-12))
                {
                    _HighestValue = value;

                    OnChanged("HighestValue");
                }
            }
        }

        /// <summary>
        /// Gets the value the bar starts from.
        /// </summary>
        [Browsable(false)]
        public Double StartBarValue { get; private set; }

        /// <inheritdoc />
        public override void Serialize(IWritableNode node)
        {
            base.Serialize(node);

            node.WriteDoubleElement("LowestValue", LowestValue);
            node.WriteDoubleElement("HighestValue", HighestValue);
        }

        /// <inheritdoc />
        public override Boolean Deserialize(IReadableNode node)
        {
            // The base class gets each node first; only nodes it doesn't claim are matched here,
            // and false means neither recognized the node name.
            if (base.Deserialize(node))
            {
                return true;
            }

            switch(node.Name)
            {
                case "HighestValue":
                    // Reading assigns the backing values directly, so no change notification is
                    // raised during deserialization.
                    _HighestValue = node.ReadDoubleElement();
                    return true;

                case "LowestValue":
                    StartBarValue = node.ReadDoubleElement();
                    return true;
            }

            return false;
        }

        /// <inheritdoc />
        public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
        {
            base.AdjustProperties(propertyDescriptors);

            // Places the upper limit above the lower limit in the editor, both after the bar
            // color.
            propertyDescriptors["DataBarColor"].EditorProperties.Position = 10;
            propertyDescriptors["HighestValue"].EditorProperties.Position = 20;
            propertyDescriptors["LowestValue"].EditorProperties.Position = 21;
        }

        /// <summary>
        /// Starts at 100, matching the property's metadata default; the lower limit starts at the
        /// double default of 0, matching its metadata default of 0.0.
        /// </summary>
        private Double _HighestValue = 100.0;
    }

    /// <summary>
    /// Element data bar background style.
    /// </summary>
    public sealed class MinimumMaximumDataBarElementBackgroundStyle : DataBarElementBackgroundStyle<MinimumMaximumDataBarBackgroundStyle, MinimumMaximumDataBarElementBackgroundStyle>
    {
        /// <inheritdoc />
        public override void Update(Element targetElement)
        {
        }

        /// <inheritdoc />
        public override void Render(Element targetElement, DrawingContext dc, ReportRenderOptions renderOptions)
        {
            // A label without a value is drawn as 0.0; a target that isn't an ILabelElement
            // reaches GetValue as null.
            double? inspectionValue = GetValue(targetElement as ILabelElement);
            // StartBarValue and LowestValue are passed separately but always hold the same number,
            // since LowestValue reads StartBarValue.
            RenderBar(targetElement, new RenderParameters(inspectionValue ?? 0.0, StyleDefinition.StartBarValue, StyleDefinition.LowestValue, StyleDefinition.HighestValue, StyleDefinition.DataBarColor, false, false), dc);
        }
    }
}
