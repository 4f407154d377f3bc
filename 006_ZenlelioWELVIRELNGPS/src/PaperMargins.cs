/*
 * Holds four page margins as UnitValues, raises Changed whenever a side actually changes, and
 * converts the margins to and from text. ToString and Parse use the localized side labels from
 * resources, while ToInvariantString and ParseInvariant use fixed English labels. Both parsers
 * expect exactly four semicolon-separated "label: value" parts.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Text;

using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;

namespace Zenlelio.WELVIREL.NGPS
{
	[TypeConverter( typeof( PaperMarginsConverter ) )]
	public class PaperMargins
	{
		public PaperMargins()
		{
			// Sides start as UnitValue.Empty, and a side keeps that value when a parsed string
			// never names it.
			this._Top = this._Bottom = this._Left = this._Right = UnitValue.Empty;
		}

		public PaperMargins( UnitValue top, UnitValue bottom, UnitValue left, UnitValue right )
		{
			this._Top = top;
			this._Bottom = bottom;
			this._Left = left;
			this._Right = right;
		}

		/// <summary>
		/// Only the four values are copied; handlers on the source's Changed event are not carried
		/// over.
		/// </summary>
		public PaperMargins( PaperMargins margins )
		{
			if ( margins == null )
			{
				throw new ArgumentNullException( "margins" );
			}

			this._Top = margins.Top;
			this._Bottom = margins.Bottom;
			this._Left = margins.Left;
			this._Right = margins.Right;
		}

		public event EventHandler Changed;

		UnitValue _Top;
		[I18NDescription( "Top", typeof( PaperMargins ) )]
		[I18NCategory( "Layout", typeof( WellKnownCategories ) )]
		public UnitValue Top
		{
			get => this._Top;

			set
			{
				// Assigning an equal value raises no Changed event, so subscribers react only to
				// real changes.
				if ( this._Top != value )
				{
					this._Top = value;
					OnChanged();
				}
			}
		}

		UnitValue _Bottom;
		[I18NDescription( "Bottom", typeof( PaperMargins ) )]
		[I18NCategory( "Layout", typeof( WellKnownCategories ) )]
		public UnitValue Bottom
		{
			get => this._Bottom;

			set
			{
				if ( this._Bottom != value )
				{
					this._Bottom = value;
					OnChanged();
				}
			}
		}

		UnitValue _Right;
		[I18NDescription( "Right", typeof( PaperMargins ) )]
		[I18NCategory( "Layout", typeof( WellKnownCategories ) )]
		public UnitValue Right
		{
			get => this._Right;

			set
			{
				if ( this._Right != value )
				{
					this._Right = value;
					OnChanged();
				}
			}
		}

		UnitValue _Left;
		[I18NDescription( "Left", typeof( PaperMargins ) )]
		[I18NCategory( "Layout", typeof( WellKnownCategories ) )]
		public UnitValue Left
		{
			get => this._Left;

			set
			{
				if ( this._Left != value )
				{
					this._Left = value;
					OnChanged();
				}
			}
		}

		[Browsable( false )]
		public bool IsEmpty
		{
			get
			{
				// A side counts as zero when its millimetre value is within 1e-12 of 0, so tiny
				// rounding residue still leaves the margins empty.
				return Top.AsMm.IsEqualTo( 0, 1e-12 )
					&& Left.AsMm.IsEqualTo( 0, 1e-12 )
					&& Bottom.AsMm.IsEqualTo( 0, 1e-12 )
					&& Right.AsMm.IsEqualTo( 0, 1e-12 );
			}
		}

		protected void OnChanged()
		{
			Changed?.Invoke( this, EventArgs.Empty );
		}

		/// <summary>
		/// Uses the same layout as ToString, with each value formatted to the given number of
		/// digits.
		/// </summary>
		public string ToString( int digits )
		{
			var builder = new StringBuilder();
			builder.Append( ResourceHelper.Get( typeof( PaperMargins ), "Prop.Top" ) ).Append( ": " ).Append( this.Top.ToString( digits ) ).Append( "; " );
			builder.Append( ResourceHelper.Get( typeof( PaperMargins ), "Prop.Bottom" ) ).Append( ": " ).Append( this.Bottom.ToString( digits ) ).Append( "; " );
			builder.Append( ResourceHelper.Get( typeof( PaperMargins ), "Prop.Left" ) ).Append( ": " ).Append( this.Left.ToString( digits ) ).Append( "; " );
			builder.Append( ResourceHelper.Get( typeof( PaperMargins ), "Prop.Right" ) ).Append( ": " ).Append( this.Right.ToString( digits ) );

			return builder.ToString();
		}

		public override string ToString()
		{
			var builder = new StringBuilder();
			builder.Append( ResourceHelper.Get( typeof( PaperMargins ), "Prop.Top" ) ).Append( ": " ).Append( this.Top ).Append( "; " );
			builder.Append( ResourceHelper.Get( typeof( PaperMargins ), "Prop.Bottom" ) ).Append( ": " ).Append( this.Bottom ).Append( "; " );
			builder.Append( ResourceHelper.Get( typeof( PaperMargins ), "Prop.Left" ) ).Append( ": " ).Append( this.Left ).Append( "; " );
			builder.Append( ResourceHelper.Get( typeof( PaperMargins ), "Prop.Right" ) ).Append( ": " ).Append( this.Right );

			return builder.ToString();
		}

		/// <summary>
		/// Produces text of the form "Top: a; Bottom: b; Left: c; Right: d", which splits into the
		/// four parts that ParseInvariant expects.
		/// </summary>
		public string ToInvariantString()
		{
			return new StringBuilder().Append( "Top: " ).Append( this.Top ).Append( ";" ).Append( " Bottom: " ).Append( this.Bottom ).Append( ";" ).Append( " Left: " ).Append( this.Left ).Append( ";" ).Append( " Right: " ).Append( this.Right ).ToString();
		}

		[SuppressMessage( "Microsoft.Globalization", "CA1307:SpecifyStringComparison", MessageId = "System.String.ToLower" )]
		public static PaperMargins ParseInvariant( string str )
		{
			var margins = new PaperMargins();

			// Splitting "Top: a; Bottom: b; Left: c; Right: d" on ';' gives four parts, and a
			// trailing semicolon would give five and throw. Each part is then split on ':', and
			// its label is trimmed and lowercased before matching, so "TOP" is accepted too.
			var parts = str.Trim().Split( ';' );

			if ( parts.Length != 4 )
			{
				throw new ArgumentException( "Invalid PaperMargins string: " + str, "str" );
			}

			foreach ( var part in parts )
			{
				var details = part.Split( ':' );

				// A label that matches none of the four cases is skipped without error, and that
				// side is left unchanged.
				switch ( details[0].Trim().ToLower() )
				{
					case "top":
						margins.Top = UnitValue.Parse( details[1] );

						break;

					case "bottom":
						margins.Bottom = UnitValue.Parse( details[1] );

						break;

					case "left":
						margins.Left = UnitValue.Parse( details[1] );

						break;

					case "right":
						margins.Right = UnitValue.Parse( details[1] );

						break;
				}
			}

			return margins;
		}

		public static PaperMargins Parse( string str )
		{
			var margins = new PaperMargins();

			var parts = str.Trim().Split( ';' );

			if ( parts.Length != 4 )
			{
				throw new ArgumentException( "Invalid PaperMargins string: " + str, "str" );
			}

			// The localized labels are lowercased once here and compared with each part's trimmed,
			// lowercased label. Only text that uses the labels ResourceHelper returns sets a side;
			// other labels are ignored.
			var topString = ResourceHelper.Get( typeof( PaperMargins ), "Prop.Top" ).ToLower();
			var bottomString = ResourceHelper.Get( typeof( PaperMargins ), "Prop.Bottom" ).ToLower();
			var leftString = ResourceHelper.Get( typeof( PaperMargins ), "Prop.Left" ).ToLower();
			var rightString = ResourceHelper.Get( typeof( PaperMargins ), "Prop.Right" ).ToLower();

			foreach ( var part in parts )
			{
				var details = part.Split( ':' );

				if ( details[0].Trim().ToLower() == topString )
				{
					margins.Top = UnitValue.Parse( details[1] );
				}
				else if ( details[0].Trim().ToLower() == bottomString )
				{
					margins.Bottom = UnitValue.Parse( details[1] );
				}
				else if ( details[0].Trim().ToLower() == leftString )
				{
					margins.Left = UnitValue.Parse( details[1] );
				}
				else if ( details[0].Trim().ToLower() == rightString )
				{
					margins.Right = UnitValue.Parse( details[1] );
				}
			}

			return margins;
		}
	}
}
