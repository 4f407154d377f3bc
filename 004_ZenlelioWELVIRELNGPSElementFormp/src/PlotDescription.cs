/*
 * Holds a title's text, font, visibility and position, and writes them as child elements, with the
 * font in its own nested node. Deserialize is called once per child node and sets the matching
 * property, returning false for names it does not know. A null text becomes an empty string, and a
 * null font becomes black 8-point Arial.
 */
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	/// <summary>
	/// The title text of a form plot: a text that may hold system variables, its font, whether it is
	/// shown and where, as a fraction of the element size.
	/// </summary>
	public class PlotDescription : ISerializable
	{
		private static readonly FontStyle DefaultFont = new FontStyle( Brushes.Black, new Typeface( "Arial" ), 8 );

		public PlotDescription( string description )
			: this( description, DefaultFont, true, new Point( 0, 0 ) )
		{ }

		public PlotDescription( string description, FontStyle font, bool visible, Point position )
		{
			Description = description ?? string.Empty;
			Font = font ?? DefaultFont;
			Visible = visible;
			Position = position;
		}

		public string Description { get; private set; }

		public FontStyle Font { get; private set; }

		public bool Visible { get; private set; }

		public Point Position { get; private set; }

		public void Serialize( IWritableNode node )
		{
			node.WriteStringElement( nameof( Description ), Description );
			node.WriteBooleanElement( nameof( Visible ), Visible );
			// The invariant culture keeps the written text the same whatever the current culture
			// is.
			node.WriteStringElement( nameof( Position ), Position.ToString( System.Globalization.CultureInfo.InvariantCulture ) );

			node.PushNode( nameof( Font ) );
			Font.Serialize( node );
			node.PopNode();
		}

		public bool Deserialize( IReadableNode node )
		{
			switch( node.Name )
			{
				case nameof( Description ):
					Description = node.ReadStringElement() ?? string.Empty;
					return true;
				case nameof( Visible ):
					Visible = node.ReadBooleanElement();
					return true;
				case nameof( Position ):
					Position = Point.Parse( node.ReadStringElement() );
					return true;
				case nameof( Font ):
					// FontStyle.Deserialize builds a new font from this node, which replaces the
					// one set by the constructor.
					Font = FontStyle.Deserialize( node );
					return true;
				default:
					return false;
			}
		}
	}
}
