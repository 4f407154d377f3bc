// Stand-in for the outside volume library (Zenlelio.WELVIREL.PiWeb.Volume): voxel volumes (for example CT scans) and
// their slices, with a small file format of its own:
//   a zip archive with "Metadata.xml" <Volume SizeX SizeY SizeZ ResolutionX ResolutionY ResolutionZ>
//   <Property Name Value/>* </Volume> and "Data.bin", the 8 bit voxels with X fastest, then Y, then Z.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Volume
{
	/// <summary>
	/// A volume axis. The names that share a value are the spellings the callers use for the same axis: X (x, slices
	/// from left to right), Y (y, from front to back), Z (z, from above to below).
	/// </summary>
	public enum Direction
	{
		X = 0,
		Y = 1,
		Z = 2,
		x = X,
		y = Y,
		z = Z,
		LeftRight = X,
		FrontBack = Y,
		AboveBelow = Z
	}

	public class VolumeException : Exception
	{
		public VolumeException( string message, Exception innerException = null ) : base( message, innerException )
		{
		}
	}

	public sealed class Property
	{
		public Property( string name, string value )
		{
			Name = name ?? "";
			Value = value ?? "";
		}

		public string Name { get; }
		public string Value { get; }
	}

	public sealed class VolumeMetadata
	{
		public VolumeMetadata( ushort sizeX, ushort sizeY, ushort sizeZ, double resolutionX, double resolutionY, double resolutionZ, IEnumerable<Property> properties = null )
		{
			SizeX = sizeX;
			SizeY = sizeY;
			SizeZ = sizeZ;
			ResolutionX = resolutionX;
			ResolutionY = resolutionY;
			ResolutionZ = resolutionZ;
			Properties = ( properties ?? Enumerable.Empty<Property>() ).ToList();
		}

		public ushort SizeX { get; }
		public ushort SizeY { get; }
		public ushort SizeZ { get; }
		public double ResolutionX { get; }
		public double ResolutionY { get; }
		public double ResolutionZ { get; }
		public ICollection<Property> Properties { get; }

		/// <summary>
		/// The number of slices along the direction.
		/// </summary>
		public ushort GetSize( Direction direction )
		{
			switch( direction )
			{
				case Direction.X: return SizeX;
				case Direction.Y: return SizeY;
				default: return SizeZ;
			}
		}

		/// <summary>
		/// The pixel size of a slice across the direction: X slices are Y by Z, Y slices X by Z, Z slices X by Y.
		/// </summary>
		public void GetSliceSize( Direction direction, out ushort width, out ushort height )
		{
			switch( direction )
			{
				case Direction.X:
					width = SizeY;
					height = SizeZ;
					break;
				case Direction.Y:
					width = SizeX;
					height = SizeZ;
					break;
				default:
					width = SizeX;
					height = SizeY;
					break;
			}
		}
	}

	public sealed class VolumeSliceDefinition
	{
		public VolumeSliceDefinition( Direction direction, ushort index )
		{
			Direction = direction;
			Index = index;
		}

		public Direction Direction { get; }
		public ushort Index { get; }
	}

	/// <summary>
	/// The slices first..last (inclusive) along a direction.
	/// </summary>
	public sealed class VolumeSliceRangeDefinition
	{
		public VolumeSliceRangeDefinition( Direction direction, ushort first, ushort last )
		{
			Direction = direction;
			First = Math.Min( first, last );
			Last = Math.Max( first, last );
		}

		public Direction Direction { get; }
		public ushort First { get; }
		public ushort Last { get; }
	}

	/// <summary>
	/// One slice: 8 bit gray values, row by row.
	/// </summary>
	public sealed class VolumeSlice
	{
		public VolumeSlice( Direction direction, ushort index, byte[] data )
		{
			Direction = direction;
			Index = index;
			Data = data ?? new byte[0];
		}

		public Direction Direction { get; }
		public ushort Index { get; }
		public byte[] Data { get; }
	}

	public abstract class Volume
	{
		protected Volume( VolumeMetadata metadata )
		{
			Metadata = metadata ?? throw new ArgumentNullException( nameof( metadata ) );
		}

		public VolumeMetadata Metadata { get; }

		/// <summary>
		/// Reads a volume file; the voxels stay compressed until they are needed.
		/// </summary>
		public static CompressedVolume Load( Stream stream )
		{
			if( stream == null )
				throw new ArgumentNullException( nameof( stream ) );
			try
			{
				using( var archive = new ZipArchive( stream, ZipArchiveMode.Read, true, Encoding.UTF8 ) )
				{
					var metadataEntry = archive.GetEntry( "Metadata.xml" ) ?? throw new VolumeException( "The volume has no metadata." );
					XElement root;
					using( var s = metadataEntry.Open() )
						root = XDocument.Load( s ).Root;
					var metadata = new VolumeMetadata(
						(ushort)(int)root.Attribute( "SizeX" ), (ushort)(int)root.Attribute( "SizeY" ), (ushort)(int)root.Attribute( "SizeZ" ),
						(double)root.Attribute( "ResolutionX" ), (double)root.Attribute( "ResolutionY" ), (double)root.Attribute( "ResolutionZ" ),
						root.Elements( "Property" ).Select( p => new Property( (string)p.Attribute( "Name" ), (string)p.Attribute( "Value" ) ) ) );

					var dataEntry = archive.GetEntry( "Data.bin" ) ?? throw new VolumeException( "The volume has no voxel data." );
					using( var s = dataEntry.Open() )
					using( var compressed = new MemoryStream() )
					{
						using( var deflate = new DeflateStream( compressed, CompressionLevel.Fastest, true ) )
							s.CopyTo( deflate );
						return new CompressedVolume( metadata, compressed.ToArray() );
					}
				}
			}
			catch( InvalidDataException ex )
			{
				throw new VolumeException( "The data is no volume.", ex );
			}
		}

		/// <summary>
		/// Writes the volume in the format Load reads.
		/// </summary>
		public void Save( Stream stream )
		{
			using( var archive = new ZipArchive( stream, ZipArchiveMode.Create, true, Encoding.UTF8 ) )
			{
				using( var s = archive.CreateEntry( "Metadata.xml" ).Open() )
					new XDocument( new XElement( "Volume",
						new XAttribute( "SizeX", Metadata.SizeX ), new XAttribute( "SizeY", Metadata.SizeY ), new XAttribute( "SizeZ", Metadata.SizeZ ),
						new XAttribute( "ResolutionX", Metadata.ResolutionX ), new XAttribute( "ResolutionY", Metadata.ResolutionY ), new XAttribute( "ResolutionZ", Metadata.ResolutionZ ),
						Metadata.Properties.Select( p => new XElement( "Property", new XAttribute( "Name", p.Name ), new XAttribute( "Value", p.Value ) ) ) ) ).Save( s );
				var voxels = GetVoxels();
				using( var s = archive.CreateEntry( "Data.bin" ).Open() )
					s.Write( voxels, 0, voxels.Length );
			}
		}

		/// <summary>
		/// All voxels, X fastest, then Y, then Z.
		/// </summary>
		protected abstract byte[] GetVoxels();

		public virtual VolumeSlice GetSlice( VolumeSliceDefinition definition ) => CutSlice( GetVoxels(), definition );

		protected VolumeSlice CutSlice( byte[] voxels, VolumeSliceDefinition definition )
		{
			if( definition == null )
				throw new ArgumentNullException( nameof( definition ) );
			int sx = Metadata.SizeX, sy = Metadata.SizeY, sz = Metadata.SizeZ;
			if( definition.Index >= Metadata.GetSize( definition.Direction ) )
				throw new ArgumentOutOfRangeException( nameof( definition ), "The slice index is outside the volume." );
			if( voxels.Length < sx * sy * sz )
				throw new VolumeException( "The voxel data is shorter than the volume size." );

			Metadata.GetSliceSize( definition.Direction, out var width, out var height );
			var data = new byte[width * height];
			var i = definition.Index;
			for( var row = 0; row < height; row++ )
				for( var column = 0; column < width; column++ )
				{
					int x, y, z;
					switch( definition.Direction )
					{
						case Direction.X:
							x = i; y = column; z = row;
							break;
						case Direction.Y:
							x = column; y = i; z = row;
							break;
						default:
							x = column; y = row; z = i;
							break;
					}

					data[row * width + column] = voxels[( z * sy + y ) * sx + x];
				}

			return new VolumeSlice( definition.Direction, definition.Index, data );
		}
	}

	public sealed class CompressedVolume : Volume
	{
		private readonly byte[] _CompressedData;

		internal CompressedVolume( VolumeMetadata metadata, byte[] compressedData ) : base( metadata )
		{
			_CompressedData = compressedData ?? new byte[0];
		}

		public UncompressedVolume Decompress() => new UncompressedVolume( Metadata, GetVoxels() );

		protected override byte[] GetVoxels()
		{
			using( var deflate = new DeflateStream( new MemoryStream( _CompressedData ), CompressionMode.Decompress ) )
			using( var result = new MemoryStream() )
			{
				deflate.CopyTo( result );
				return result.ToArray();
			}
		}
	}

	public sealed class UncompressedVolume : Volume
	{
		private readonly byte[] _Voxels;

		public UncompressedVolume( VolumeMetadata metadata, byte[] voxels ) : base( metadata )
		{
			_Voxels = voxels ?? throw new ArgumentNullException( nameof( voxels ) );
		}

		protected override byte[] GetVoxels() => _Voxels;
	}
}
