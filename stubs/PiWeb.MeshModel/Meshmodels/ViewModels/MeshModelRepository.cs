// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels.MeshModelRepository: the CAD model parts
// shown in a CAD view, their scene nodes and the drawing layers (meshes, edges, overrides, CAD layers).
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.DortaRa.SimpleX;
using Zenlelio.DortaRa.SimpleX.Extensions;
using Zenlelio.WELVIREL.PiWeb.MeshModel;

namespace Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels
{
	public class ObservableDictionaryChangedEventArgs<TValue> : EventArgs
	{
		public ObservableDictionaryChangedEventArgs( IEnumerable<TValue> oldValues, IEnumerable<TValue> newValues )
		{
			OldValues = ( oldValues ?? Enumerable.Empty<TValue>() ).ToArray();
			NewValues = ( newValues ?? Enumerable.Empty<TValue>() ).ToArray();
		}

		public IReadOnlyList<TValue> OldValues { get; }

		public IReadOnlyList<TValue> NewValues { get; }
	}

	public class MeshModelRepository : IDisposable
	{
		private readonly RenderService _RenderService;
		private readonly bool _OwnsNodes;
		private readonly Dictionary<Guid, MeshModelViewModel> _ViewModels = new Dictionary<Guid, MeshModelViewModel>();
		private readonly List<Guid> _Order = new List<Guid>();
		private readonly SceneBranch _SceneNode = new SceneBranch();

		/// <param name="renderService">The render service the model shapes are made for.</param>
		/// <param name="ownsNodes">Whether removed models' scene nodes are disposed.</param>
		public MeshModelRepository( RenderService renderService, bool ownsNodes )
		{
			_RenderService = renderService ?? throw new ArgumentNullException( nameof( renderService ) );
			_OwnsNodes = ownsNodes;
			LayerRepository = new LayerRepository();
		}

		public event EventHandler<ObservableDictionaryChangedEventArgs<MeshModelViewModel>> CollectionChanged;

		public LayerRepository LayerRepository { get; }

		/// <summary>
		/// The scene branches to register with a scene view model.
		/// </summary>
		public IEnumerable<SceneBranch> SceneNodes => new[] { _SceneNode };

		public IEnumerable<KeyValuePair<Guid, MeshModelViewModel>> MeshModelViewModels => _Order.Select( g => new KeyValuePair<Guid, MeshModelViewModel>( g, _ViewModels[g] ) ).ToArray();

		public IEnumerable<MeshModelPart> MeshModels => _Order.Select( g => _ViewModels[g].Model ).ToArray();

		public int ModelCount => _ViewModels.Count;

		public bool IsEmpty => _ViewModels.Count == 0;

		public MeshModelViewModel this[ Guid uuid ] => _ViewModels.TryGetValue( uuid, out var viewModel ) ? viewModel : null;

		/// <summary>
		/// Adds the parts (a part with a known identity replaces the old one) and applies the stored properties.
		/// </summary>
		public IEnumerable<MeshModelViewModel> AddModels( IEnumerable<MeshModelPart> parts, Dictionary<Guid, MeshModelProperties> properties, bool raiseChanged )
		{
			var added = new List<MeshModelViewModel>();
			var removed = new List<MeshModelViewModel>();
			foreach( var part in parts ?? Enumerable.Empty<MeshModelPart>() )
			{
				if( part == null )
					continue;
				var guid = part.Metadata.Guid;
				if( _ViewModels.TryGetValue( guid, out var old ) )
				{
					removed.Add( old );
					Remove( guid );
				}

				var viewModel = new MeshModelViewModel( part, _RenderService.RenderDevice );
				if( properties != null && properties.TryGetValue( guid, out var modelProperties ) )
					viewModel.ApplyProperties( modelProperties );
				_ViewModels.Add( guid, viewModel );
				_Order.Add( guid );
				_SceneNode.AddChild( viewModel.SceneNode );
				LayerRepository.AddModel( viewModel );
				added.Add( viewModel );
			}

			if( raiseChanged && ( added.Count > 0 || removed.Count > 0 ) )
				CollectionChanged?.Invoke( this, new ObservableDictionaryChangedEventArgs<MeshModelViewModel>( removed, added ) );
			return added;
		}

		public void DeleteMeshModel( Guid uuid, bool raiseChangedSilently )
		{
			if( !_ViewModels.TryGetValue( uuid, out var viewModel ) )
				return;
			Remove( uuid );
			if( !raiseChangedSilently )
				CollectionChanged?.Invoke( this, new ObservableDictionaryChangedEventArgs<MeshModelViewModel>( new[] { viewModel }, null ) );
		}

		public void Clear()
		{
			var removed = _Order.Select( g => _ViewModels[g] ).ToArray();
			foreach( var guid in _Order.ToArray() )
				Remove( guid );
			if( removed.Length > 0 )
				CollectionChanged?.Invoke( this, new ObservableDictionaryChangedEventArgs<MeshModelViewModel>( removed, null ) );
		}

		private void Remove( Guid uuid )
		{
			var viewModel = _ViewModels[uuid];
			_ViewModels.Remove( uuid );
			_Order.Remove( uuid );
			_SceneNode.RemoveChild( viewModel.SceneNode );
			LayerRepository.RemoveModel( viewModel );
			if( _OwnsNodes )
				viewModel.Dispose();
		}

		/// <summary>
		/// The display properties of the models that differ from the default.
		/// </summary>
		public Dictionary<Guid, MeshModelProperties> GetMeshModelConfigurations()
		{
			var result = new Dictionary<Guid, MeshModelProperties>();
			foreach( var pair in MeshModelViewModels )
			{
				var properties = pair.Value.GetProperties();
				if( properties.IsVisible != MeshModelProperties.Default.IsVisible || properties.Color != MeshModelProperties.Default.Color || properties.Opacity != MeshModelProperties.Default.Opacity || properties.EdgeColor != MeshModelProperties.Default.EdgeColor )
					result.Add( pair.Key, properties );
			}

			return result;
		}

		public void ApplyCadViewConfiguration( CadViewConfiguration configuration )
		{
			configuration = configuration ?? CadViewConfiguration.Default;
			LayerRepository.MeshDefaultAppearanceLayer.IsVisible = configuration.ShowMeshes;
			LayerRepository.EdgeDefaultAppearanceLayer.IsVisible = configuration.ShowEdges;
			LayerRepository.EdgeOverrideAppearanceLayer.Appearance = AppearanceBuilder.Create( LayerRepository.EdgeOverrideAppearanceLayer.Appearance ).SetLineWidth( configuration.LineWidth ).ToAppearance();
			foreach( var layer in LayerRepository.Model )
				layer.Value.IsVisible = !configuration.HiddenLayers.Contains( layer.Key );
		}

		public CadViewConfiguration GetCadViewConfiguration()
		{
			return new CadViewConfiguration(
				LayerRepository.MeshDefaultAppearanceLayer.IsVisible,
				LayerRepository.EdgeDefaultAppearanceLayer.IsVisible,
				LayerRepository.EdgeOverrideAppearanceLayer.Appearance?.LineWidth ?? CadViewConfiguration.Default.LineWidth,
				LayerRepository.Model.Where( l => !l.Value.IsVisible ).Select( l => l.Key ),
				false );
		}

		public void Dispose()
		{
			foreach( var guid in _Order.ToArray() )
				Remove( guid );
			LayerRepository.Dispose();
		}
	}

	/// <summary>
	/// The drawing layers of a CAD view: default and override appearances for meshes and edges, and one layer per CAD
	/// layer name.
	/// </summary>
	public class LayerRepository : IDisposable
	{
		private readonly SortedDictionary<string, SceneLayerViewModel> _Layers = new SortedDictionary<string, SceneLayerViewModel>( StringComparer.Ordinal );

		public SceneLayer MeshDefaultAppearanceLayer { get; } = new SceneLayer( 0 );
		public SceneLayer EdgeDefaultAppearanceLayer { get; } = new SceneLayer( 0 );
		public SceneLayer MeshOverrideAppearanceLayer { get; } = new SceneLayer( 1 ) { Appearance = new Appearance() };
		public SceneLayer EdgeOverrideAppearanceLayer { get; } = new SceneLayer( 1 ) { Appearance = AppearanceBuilder.Create().SetLineWidth( CadViewConfiguration.Default.LineWidth ).ToAppearance() };

		/// <summary>
		/// The CAD layers by name.
		/// </summary>
		public IEnumerable<KeyValuePair<string, SceneLayerViewModel>> Model => _Layers.ToArray();

		internal void AddModel( MeshModelViewModel viewModel )
		{
			MeshDefaultAppearanceLayer.AddNode( viewModel.MeshGroup );
			EdgeDefaultAppearanceLayer.AddNode( viewModel.EdgeGroup );
			foreach( var name in viewModel.Model.Meshes.SelectMany( m => m.Layer ).Concat( viewModel.Model.Edges.SelectMany( e => e.Layer ) ).Distinct() )
				if( !_Layers.ContainsKey( name ) )
					_Layers.Add( name, new SceneLayerViewModel( name, new SceneLayer( 2 ) ) );
		}

		internal void RemoveModel( MeshModelViewModel viewModel )
		{
			MeshDefaultAppearanceLayer.RemoveNode( viewModel.MeshGroup );
			EdgeDefaultAppearanceLayer.RemoveNode( viewModel.EdgeGroup );
		}

		public void Dispose()
		{
			MeshDefaultAppearanceLayer.Dispose();
			EdgeDefaultAppearanceLayer.Dispose();
			MeshOverrideAppearanceLayer.Dispose();
			EdgeOverrideAppearanceLayer.Dispose();
			foreach( var layer in _Layers.Values )
				layer.Model.Dispose();
			_Layers.Clear();
		}
	}
}
