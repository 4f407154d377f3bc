/*
 * Keeps a grid of cell texts in a two-dimensional array indexed by column and then row. Serialize
 * writes both sizes and then one element per cell named Item_column_row. Deserialize is called
 * once per child node and resizes the array whenever a size or an out-of-range cell arrives, so a
 * cell read before the sizes still gets room. GetItem, IsEmpty and Equals treat null and empty
 * cells alike.
 */
using System;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	/// <summary>
	/// The cells of a plot's info table as the user sets them up: one text per column and row; a
	/// text may hold system variables.
	/// </summary>
	public class InfoTableSetup : ISerializable, IEquatable<InfoTableSetup>
	{
		private string[,] _Items;

		public InfoTableSetup()
			: this( 0, 0 )
		{ }

		public InfoTableSetup( int columnCount, int rowCount )
		{
			// Negative counts give an empty dimension rather than an exception.
			_Items = new string[ Math.Max( 0, columnCount ), Math.Max( 0, rowCount ) ];
		}

		public int ColumnCount => _Items.GetLength( 0 );

		public int RowCount => _Items.GetLength( 1 );

		/// <summary>
		/// True when the table has no cell or only empty cells.
		/// </summary>
		public bool IsEmpty => _Items.Cast<string>().All( string.IsNullOrEmpty );

		public string GetItem( int column, int row )
		{
			// Cells never set are null, so callers and the serialized output get an empty string
			// instead.
			return _Items[ column, row ] ?? string.Empty;
		}

		public void SetItem( int column, int row, string value )
		{
			_Items[ column, row ] = value;
		}

		public InfoTableSetup Clone()
		{
			var clone = new InfoTableSetup( ColumnCount, RowCount );
			// Both arrays have the same shape, so copying Length elements in flattened order
			// copies every cell.
			Array.Copy( _Items, clone._Items, _Items.Length );
			return clone;
		}

		public void Serialize( IWritableNode node )
		{
			node.WriteIntegerElement( nameof( ColumnCount ), ColumnCount );
			node.WriteIntegerElement( nameof( RowCount ), RowCount );

			for( var column = 0; column < ColumnCount; column++ )
			{
				for( var row = 0; row < RowCount; row++ )
				{
					node.WriteStringElement( $"Item_{column}_{row}", GetItem( column, row ) );
				}
			}
		}

		public bool Deserialize( IReadableNode node )
		{
			switch( node.Name )
			{
				case nameof( ColumnCount ):
					// Only cells that fit the new size are kept: reading ColumnCount 4 on a 2-by-3
					// table gives 4-by-3, with the old cells in columns 0 and 1.
					_Items = Resize( _Items, node.ReadIntegerElement(), RowCount );
					return true;
				case nameof( RowCount ):
					_Items = Resize( _Items, ColumnCount, node.ReadIntegerElement() );
					return true;
			}

			// Cells are written as Item_<column>_<row>.
			var parts = node.Name.Split( '_' );
			if( parts.Length == 3 && parts[ 0 ] == "Item" && int.TryParse( parts[ 1 ], out var col ) && int.TryParse( parts[ 2 ], out var row ) )
			{
				// For example, Item_2_0 read into an empty 0-by-0 table first grows it to 3-by-1.
				if( col >= ColumnCount || row >= RowCount )
					_Items = Resize( _Items, Math.Max( ColumnCount, col + 1 ), Math.Max( RowCount, row + 1 ) );

				_Items[ col, row ] = node.ReadStringElement();
				return true;
			}

			return false;
		}

		private static string[,] Resize( string[,] items, int columnCount, int rowCount )
		{
			var result = new string[ Math.Max( 0, columnCount ), Math.Max( 0, rowCount ) ];
			// Only the overlap of the old and new sizes is copied, and new cells start as null.
			for( var column = 0; column < Math.Min( columnCount, items.GetLength( 0 ) ); column++ )
			{
				for( var row = 0; row < Math.Min( rowCount, items.GetLength( 1 ) ); row++ )
				{
					result[ column, row ] = items[ column, row ];
				}
			}

			return result;
		}

		public bool Equals( InfoTableSetup other )
		{
			if( other is null )
				return false;

			if( ReferenceEquals( this, other ) )
				return true;

			return ColumnCount == other.ColumnCount && RowCount == other.RowCount
				&& _Items.Cast<string>().Select( s => s ?? string.Empty ).SequenceEqual( other._Items.Cast<string>().Select( s => s ?? string.Empty ) );
		}

		public override bool Equals( object obj ) => Equals( obj as InfoTableSetup );

		/// <summary>
		/// The hash uses only the sizes, so tables that are equal by Equals always get equal
		/// hashes.
		/// </summary>
		public override int GetHashCode() => ColumnCount * 397 ^ RowCount;
	}
}
