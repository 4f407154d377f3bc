/*
 * Gives every defect one fixed colour, red until changed, no matter which defect or element is
 * passed; its display name comes from the "None" resource and is marked not browsable.
 */
using System.ComponentModel;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect.ColorProvider
{
    [Browsable( true )]
    public class DefaultDefectColorProvider : DefectColorProviderBase
    {
        private Color _Color = Colors.Red;

        [Browsable( false )]
        public override string Name
        {
            get { return ResourceHelper.Get( typeof (DefaultDefectColorProvider), "None" ); }
        }

        [ConditionalStyle]
        [EditorProperty]
        [I18NName( "Prop.Color", typeof (DefaultDefectColorProvider) )]
        [I18NDescription( "Color", typeof (DefaultDefectColorProvider) )]
        [I18NCategory( "Appearance", typeof (WellKnownCategories) )]
        public Color Color
        {
            get { return _Color; }
            set
            {
                if (value.Equals( _Color ))
                    return;
                _Color = value;
                OnChanged( nameof(Color) );
            }
        }

        public override Color? GetColor( DefectItem defect, Element parent )
        {
            // Both arguments are ignored, so every defect gets the same colour and null is never
            // returned.
            return Color;
        }

        public override bool Equals( object obj )
        {
            // An object of another type gives a null Color?, which never equals the colour, so the
            // result is false.
            return Equals((obj as DefaultDefectColorProvider)?.Color, Color);
        }

        public override int GetHashCode()
        {
            return Color.GetHashCode();
        }

        public override void Serialize( IWritableNode node )
        {
            node.WriteColorElement( "Color", Color );
        }

        public override bool Deserialize( IReadableNode node )
        {
            // Only the Color element is recognised; going through the setter raises Changed when
            // the read colour differs from the stored one.
            if (node.Name == "Color")
            {
                Color = node.ReadColorElement();
                return true;
            }
            return false;
        }
    }
}
