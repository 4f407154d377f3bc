/*
 * Holds the shared settings for tendency backgrounds: outline pen, fill brush, margin, a display
 * limit and an invert flag. Each concrete style derives from it with its own element style type,
 * which reads these settings when drawing the tendency arrow. Setters raise a change notification
 * only when the value actually changes. Serialization writes the pen, brush and margin only when
 * they differ from the static defaults. The property editor lists the settings in a fixed order.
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
    /// Base class for tendency background styles.
    /// </summary>
    [Browsable(false)]
    public abstract class TendencyBackgroundStyle<TDefinition, TStyle> : BackgroundStyle<TDefinition, TStyle>

        where TDefinition : TendencyBackgroundStyle<TDefinition, TStyle>
        where TStyle : TendencyElementBackgroundStyle<TDefinition, TStyle>
    {
        #region Constructor

        /// <summary>
        /// Inheritors must declare a contructor with this contructor signature.
        /// </summary>
        protected TendencyBackgroundStyle()
        {
        }
        #endregion


        /// <summary>
        /// Shared defaults serve both as initial values and as the reference for skipping unchanged
        /// settings on write: a black 0.3-wide pen, a transparent brush and no margin.
        /// </summary>
        private static readonly PenStyle DefaultPen = new PenStyle(Brushes.Black, 0.3);
        private static readonly BrushStyle DefaultBrush = new BrushStyle(Colors.Transparent, 1.0);
        private static readonly Padding DefaultMargin = Padding.Empty;

        /// <summary>
        /// A limit of 0 lets any nonzero tendency pass the display check in the element style.
        /// </summary>
        private Double _DisplayLimit = 0.0;
        private Boolean _Invert = false;
        private PenStyle _Pen = DefaultPen;
        private BrushStyle _Brush = DefaultBrush;
        private Padding _Margin = DefaultMargin;

        /// <inheritdoc />
        public override String Name
        {
            // The open generic type is the resource key, so every derived style shares the same
            // display name.
            get { return ResourceHelper.Get(typeof(TendencyBackgroundStyle<,>), "Name"); }
        }

        /// <summary>
        /// Pen used to draw the border.
        /// </summary>
        [Style(false)]
        [I18NName("Prop.Pen", typeof(TendencyBackgroundStyle<,>))]
        [I18NDescription("Pen", typeof(TendencyBackgroundStyle<,>))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        [EditorProperty]
        public PenStyle Pen
        {
            get
            {
                return _Pen;
            }
            set
            {
                // Assigning the current value again raises no notification; Brush, Margin and
                // Invert follow the same rule.
                if (value != _Pen)
                {
                    _Pen = value;

                    OnChanged("Pen");
                }
            }
        }

        /// <summary>
        /// Brush used to fill the element.
        /// </summary>
        [Style(false)]
        [I18NName("Prop.Brush", typeof(TendencyBackgroundStyle<,>))]
        [I18NDescription("Brush", typeof(TendencyBackgroundStyle<,>))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        [EditorProperty]
        public BrushStyle Brush
        {
            get
            {
                return _Brush;
            }
            set
            {
                if (value != _Brush)
                {
                    _Brush = value;

                    OnChanged("Brush");
                }
            }
        }

        /// <summary>
        /// Margin between bound of element and bound of actual style graphic.
        /// </summary>
        [Style(false)]
        [I18NName("Prop.Margin", typeof(TendencyBackgroundStyle<,>))]
        [I18NDescription("Margin", typeof(TendencyBackgroundStyle<,>))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        [EditorProperty]
        public Padding Margin
        {
            get
            {
                return _Margin;
            }
            set
            {
                // The margin shrinks the area the arrow is drawn in, as applied in the element
                // style's Render.
                if (value != _Margin)
                {
                    _Margin = value;

                    OnChanged("Margin");
                }
            }
        }

        /// <summary>
        /// Limit of displayed tendency.
        /// </summary>
        [I18NName("Prop.DisplayLimit", typeof(TendencyBackgroundStyle<,>))]
        [I18NDescription("DisplayLimit", typeof(TendencyBackgroundStyle<,>))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        [EditorProperty]
        [NumericPropertyMetadata(MinValue = 0.0)]
        public Double DisplayLimit
        {
            get
            {
                return _DisplayLimit;
            }
            set
            {
                // The incoming value is compared before taking its magnitude, then stored as its
                // absolute value: setting -2 while the limit is 2 stores 2 again and still raises
                // a notification.
                if (!DoubleCompareExtensions.IsEqualTo(value, _DisplayLimit, 1e-12))
                {
                    _DisplayLimit = Math.Abs(value);

                    OnChanged("DisplayLimit");
                }
            }
        }

        /// <summary>
        /// Invert display of negative and positive tendencies.
        /// </summary>
        [Style(false)]
        [I18NName("Prop.Invert", typeof(TendencyBackgroundStyle<,>))]
        [I18NDescription("Invert", typeof(TendencyBackgroundStyle<,>))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        [DefaultValue(false)]
        [EditorProperty]
        [PropertyMetadata(Default = false)]
        public Boolean Invert
        {
            get
            {
                return _Invert;
            }
            set
            {
                // The flag only reverses the arrow direction chosen from the sign of the tendency.
                if (value != _Invert)
                {
                    _Invert = value;

                    OnChanged("Invert");
                }
            }
        }

        /// <inheritdoc />
        public override Boolean Equals(Object obj)
        {
            // An object that isn't this closed generic type, or null, is never equal.
            var style = obj as TendencyBackgroundStyle<TDefinition, TStyle>;

            if (style == null)
            {
                return false;
            }

            // Equality covers Pen, Brush, Margin and DisplayLimit, the last within 1e-12; Invert
            // is not compared, and GetHashCode combines the same four fields.
            return Pen == style.Pen &&
                   Brush == style.Brush &&
                   Margin == style.Margin &&
                   DisplayLimit.IsEqualTo(style.DisplayLimit, 1e-12);
        }

        /// <inheritdoc />
        public override Int32 GetHashCode()
        {
            return this._Pen.GetHashCode() ^
                   this._Brush.GetHashCode() ^
                   this._Margin.GetHashCode() ^
                   this._DisplayLimit.GetHashCode();
        }

        /// <inheritdoc />
        public override void Serialize(IWritableNode node)
        {
            // Settings equal to their defaults are omitted; on read, a missing node leaves the
            // field at the value it already holds.
            if (!this._Pen.Equals(DefaultPen))
            {
                node.PushNode("Pen");
                // Each nested setting is written inside its own named node so Deserialize can
                // dispatch on that name.
                this.Pen.Serialize(node);
                node.PopNode();
            }
            if (!this._Brush.Equals(DefaultBrush))
            {
                node.PushNode("Brush");
                this._Brush.Serialize(node);
                node.PopNode();
            }
            if (!this._Margin.Equals(DefaultMargin))
            {
                node.PushNode("Margin");
                this.Margin.Serialize(node);
                node.PopNode();
            }

            // DisplayLimit and Invert are always written, whatever their value.
            node.WriteDoubleElement("DisplayLimit", this._DisplayLimit);
            node.WriteBooleanElement("Invert", this._Invert);
        }

        /// <inheritdoc />
        public override Boolean Deserialize(IReadableNode node)
        {
            // Each recognized node goes straight into its field, bypassing the setters, so no
            // change notification is raised and DisplayLimit is stored as read. Unknown names
            // return false and the base class is not asked.
            switch (node.Name)
            {
                case "Pen":
                    this._Pen = PenStyle.Deserialize(node);
                    return true;

                case "Brush":
                    this._Brush = BrushStyle.Deserialize(node);
                    return true;

                case "Margin":
                    this._Margin = Padding.Deserialize(node);
                    return true;

                case "DisplayLimit":
                    this._DisplayLimit = node.ReadDoubleElement();
                    return true;

                case "Invert":
                    this._Invert = node.ReadBooleanElement();
                    return true;
            }

            return false;
        }

        /// <inheritdoc />
        public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
        {
            // Base adjustments run first, so positions set here are applied after them.
            base.AdjustProperties(propertyDescriptors);

            // Positions run from 10 upward in this order: Brush 10, Pen 11, DisplayLimit 12,
            // Invert 13, Margin 14.
            int pos = 10;
            propertyDescriptors["Brush"].EditorProperties.Position = pos++;
            propertyDescriptors["Pen"].EditorProperties.Position = pos++;
            propertyDescriptors["DisplayLimit"].EditorProperties.Position = pos++;
            propertyDescriptors["Invert"].EditorProperties.Position = pos++;
            propertyDescriptors["Margin"].EditorProperties.Position = pos++;
        }
    }
}
