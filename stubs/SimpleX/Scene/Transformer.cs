// Stand-in for the outside transformer types of Zenlelio.DortaRa.SimpleX: they place a shape instance in the model.
namespace Zenlelio.DortaRa.SimpleX
{
	public abstract class Transformer
	{
		/// <summary>
		/// The model transform of the instance.
		/// </summary>
		public abstract Transform3 Transform { get; }
	}

	public sealed class StandardTransformer : Transformer
	{
		private readonly Transform3 _Transform;

		public StandardTransformer( Transform3 transform )
		{
			_Transform = transform;
		}

		public StandardTransformer( Position3 position, Orientation3 orientation ) : this( Math.AffineTransform( orientation, position ) )
		{
		}

		public override Transform3 Transform => _Transform;
	}

	/// <summary>
	/// Places an instance whose size stays the same on screen; the scale is given in pixels and
	/// clamped to the given minimum and maximum. Without a view the instance keeps its model size.
	/// </summary>
	public sealed class DynamicScreenSizeTransformer : Transformer
	{
		public DynamicScreenSizeTransformer( Position3 position, Orientation3 orientation, float minimumSize, float maximumSize )
		{
			Position = position;
			Orientation = orientation;
			MinimumSize = minimumSize;
			MaximumSize = maximumSize;
		}

		public Position3 Position { get; }
		public Orientation3 Orientation { get; }
		public float MinimumSize { get; }
		public float MaximumSize { get; }

		public override Transform3 Transform => Math.AffineTransform( Orientation, Position );
	}
}
