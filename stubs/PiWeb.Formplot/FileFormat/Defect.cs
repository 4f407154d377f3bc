// Stand-in for the outside classes Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Defect, Voxel and DefectGeometry:
// a defect in a volume (bounding box, voxels, properties) and the volume it was found in.
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat
{
	/// <summary>
	/// One volume cell of a defect.
	/// </summary>
	public sealed class Voxel
	{
		public Voxel()
		{
		}

		public Voxel( Vector position, Vector size )
		{
			Position = position ?? new Vector();
			Size = size ?? new Vector();
		}

		public Vector Position { get; set; } = new Vector();
		public Vector Size { get; set; } = new Vector();
	}

	public sealed class Defect : Point<Defect, DefectGeometry>
	{
		public Defect()
		{
		}

		public Defect( Vector position, Vector size, Voxel[] voxels )
		{
			Position = position ?? new Vector();
			Size = size ?? new Vector();
			Voxels = voxels;
		}

		/// <summary>
		/// The corner of the defect's bounding box with the smallest coordinates.
		/// </summary>
		public Vector Position { get; set; } = new Vector();

		/// <summary>
		/// The size of the defect's bounding box.
		/// </summary>
		public Vector Size { get; set; } = new Vector();

		public Voxel[] Voxels { get; set; }

		public PropertyCollection Properties { get; } = new PropertyCollection();

		protected internal override double[] GetValues()
		{
			var values = new List<double> { Position.X, Position.Y, Position.Z, Size.X, Size.Y, Size.Z };
			foreach( var voxel in Voxels ?? new Voxel[0] )
				values.AddRange( new[] { voxel.Position.X, voxel.Position.Y, voxel.Position.Z, voxel.Size.X, voxel.Size.Y, voxel.Size.Z } );
			return values.ToArray();
		}

		protected internal override void SetValues( double[] values )
		{
			Position = new Vector( values[0], values[1], values[2] );
			Size = new Vector( values[3], values[4], values[5] );
			var voxels = new List<Voxel>();
			for( var i = 6; i + 5 < values.Length; i += 6 )
				voxels.Add( new Voxel( new Vector( values[i], values[i + 1], values[i + 2] ), new Vector( values[i + 3], values[i + 4], values[i + 5] ) ) );
			Voxels = voxels.ToArray();
		}

		protected internal override void WriteExtra( XmlWriter writer ) => FormplotFile.WriteProperties( writer, Properties );

		protected internal override void ReadExtra( XElement element ) => Properties.Set( FormplotFile.ReadProperties( element ) );

		protected override void CopyExtraTo( Defect copy ) => copy.Properties.Set( Properties );
	}

	/// <summary>
	/// The volume the defects were found in: its coordinate system, size and voxel size.
	/// </summary>
	public sealed class DefectGeometry : Geometry
	{
		public Vector Size { get; set; } = new Vector();
		public Vector VoxelSize { get; set; } = new Vector();

		protected internal override double[] GetValues() => new[] { Size.X, Size.Y, Size.Z, VoxelSize.X, VoxelSize.Y, VoxelSize.Z };

		protected internal override void SetValues( double[] values )
		{
			Size = new Vector( values[0], values[1], values[2] );
			VoxelSize = new Vector( values[3], values[4], values[5] );
		}
	}
}
