// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels.MeshModelViewModel: one CAD model part in
// a CAD view, with its scene node (built from the part's meshes and edges) and display settings.
using System;
using System.Linq;
using System.Windows.Media;
using Zenlelio.DortaRa.SimpleX;
using Zenlelio.WELVIREL.PiWeb.MeshModel;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels
{
	public class MeshModelViewModel : ViewModelBase<MeshModelPart>, IDisposable
	{
		private bool _IsVisible = true;
		private Color? _Color;
		private byte? _AppearanceOpacity;
		private Color? _EdgeColor;
		private MeshModelDataSet _SelectedDataSet;

		public MeshModelViewModel( MeshModelPart model, RenderDevice renderDevice ) : base( model )
		{
			if( model == null )
				throw new ArgumentNullException( nameof( model ) );

			MeshGroup = BuildMeshGroup( model, renderDevice );
			EdgeGroup = BuildEdgeGroup( model, renderDevice );
			SceneNode = new SceneBranch( true );
			SceneNode.AddChild( MeshGroup );
			SceneNode.AddChild( EdgeGroup );
		}

		public Guid Guid => Model.Metadata.Guid;

		public string Name => Model.Metadata.Name;

		public MeshModelMetadata Metadata => Model.Metadata;

		/// <summary>
		/// The scene node that holds the model's shapes.
		/// </summary>
		public SceneBranch SceneNode { get; }

		public StaticShapeGroup MeshGroup { get; }

		public StaticShapeGroup EdgeGroup { get; }

		public bool IsVisible
		{
			get => _IsVisible;
			set
			{
				if( Set( ref _IsVisible, value ) )
					SceneNode.IsVisible = value;
			}
		}

		/// <summary>
		/// The colour the meshes are shown in; null for their own colours.
		/// </summary>
		public Color? Color
		{
			get => _Color;
			set => Set( ref _Color, value );
		}

		public byte? AppearanceOpacity
		{
			get => _AppearanceOpacity;
			set => Set( ref _AppearanceOpacity, value );
		}

		public Color? EdgeColor
		{
			get => _EdgeColor;
			set => Set( ref _EdgeColor, value );
		}

		/// <summary>
		/// The value data set the model is coloured by; null for plain colours.
		/// </summary>
		public MeshModelDataSet SelectedDataSet
		{
			get => _SelectedDataSet;
			set => Set( ref _SelectedDataSet, value );
		}

		public MeshModelProperties GetProperties() => new MeshModelProperties( IsVisible, Color, AppearanceOpacity, EdgeColor );

		public void ApplyProperties( MeshModelProperties properties )
		{
			properties = properties ?? MeshModelProperties.Default;
			IsVisible = properties.IsVisible;
			Color = properties.Color;
			AppearanceOpacity = properties.Opacity;
			EdgeColor = properties.EdgeColor;
		}

		private static StaticShapeGroup BuildMeshGroup( MeshModelPart part, RenderDevice device )
		{
			var builder = StaticShapeGroup.Create<MeshResource>( device, true );
			foreach( var mesh in part.Meshes )
			{
				var argb = mesh.Argb ?? 0xFFD3D3D3;
				builder.NewShape( new Appearance( Color3.FromRgb( (byte)( argb >> 16 ), (byte)( argb >> 8 ), (byte)argb ), (byte)( argb >> 24 ) ) );
				builder.Add( GeometryResourceBuilder.CreateMesh( ToPositions( mesh.PositionData ), mesh.TriangleIndices ) );
			}

			return builder.ToShapeGroup();
		}

		private static StaticShapeGroup BuildEdgeGroup( MeshModelPart part, RenderDevice device )
		{
			var builder = StaticShapeGroup.Create<LineResource>( device, true );
			foreach( var edge in part.Edges )
			{
				var argb = edge.Argb ?? 0xFF000000;
				builder.NewShape( new Appearance( Color3.FromRgb( (byte)( argb >> 16 ), (byte)( argb >> 8 ), (byte)argb ) ) );
				builder.Add( GeometryResourceBuilder.CreateLine( ToPositions( edge.PointData ) ) );
			}

			return builder.ToShapeGroup();
		}

		private static Position3[] ToPositions( float[] data )
		{
			var result = new Position3[data.Length / 3];
			for( var i = 0; i < result.Length; i++ )
				result[i] = new Position3( data[3 * i], data[3 * i + 1], data[3 * i + 2] );
			return result;
		}

		public void Dispose() => SceneNode.Dispose();
	}
}
