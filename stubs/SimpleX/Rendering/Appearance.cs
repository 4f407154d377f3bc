// Stand-in for the outside classes Zenlelio.DortaRa.SimpleX.Appearance and AppearanceBuilder: the look of a shape
// (colours, opacity, line width, texture). Data only; nothing is rendered.
namespace Zenlelio.DortaRa.SimpleX
{
	public sealed class Appearance
	{
		public Appearance()
		{
		}

		public Appearance( Color3 color )
		{
			DiffuseColor = color;
			AmbientColor = color;
		}

		public Appearance( Color3 color, byte opacity ) : this( color )
		{
			Opacity = opacity;
		}

		internal Appearance( Appearance other )
		{
			if( other == null )
				return;
			DiffuseColor = other.DiffuseColor;
			AmbientColor = other.AmbientColor;
			SpecularColor = other.SpecularColor;
			SpecularPower = other.SpecularPower;
			Opacity = other.Opacity;
			LineWidth = other.LineWidth;
			Texture = other.Texture;
			TextureSamplingParameters = other.TextureSamplingParameters;
		}

		public Color3? DiffuseColor { get; internal set; }
		public Color3? AmbientColor { get; internal set; }
		public Color3? SpecularColor { get; internal set; }
		public float? SpecularPower { get; internal set; }
		public byte? Opacity { get; internal set; }
		public float? LineWidth { get; internal set; }
		public TextureReference Texture { get; internal set; }
		public TextureSamplingParameters TextureSamplingParameters { get; internal set; }
	}

	public sealed class AppearanceBuilder
	{
		private readonly Appearance _Appearance;

		private AppearanceBuilder( Appearance start )
		{
			_Appearance = new Appearance( start );
		}

		public static AppearanceBuilder Create() => new AppearanceBuilder( null );

		public static AppearanceBuilder Create( Appearance appearance ) => new AppearanceBuilder( appearance );

		public AppearanceBuilder SetColor( Color3 color )
		{
			_Appearance.DiffuseColor = color;
			_Appearance.AmbientColor = color;
			return this;
		}

		public AppearanceBuilder SetDiffuseColor( Color3 color )
		{
			_Appearance.DiffuseColor = color;
			return this;
		}

		public AppearanceBuilder SetAmbientColor( Color3 color )
		{
			_Appearance.AmbientColor = color;
			return this;
		}

		public AppearanceBuilder SetSpecularColor( Color3 color )
		{
			_Appearance.SpecularColor = color;
			return this;
		}

		public AppearanceBuilder SetSpecularPower( float power )
		{
			_Appearance.SpecularPower = power;
			return this;
		}

		public AppearanceBuilder SetOpacity( byte opacity )
		{
			_Appearance.Opacity = opacity;
			return this;
		}

		public AppearanceBuilder SetLineWidth( float lineWidth )
		{
			_Appearance.LineWidth = lineWidth;
			return this;
		}

		public AppearanceBuilder SetTexture( TextureReference texture )
		{
			_Appearance.Texture = texture;
			return this;
		}

		public AppearanceBuilder SetTextureSamplingParameters( TextureSamplingParameters parameters )
		{
			_Appearance.TextureSamplingParameters = parameters;
			return this;
		}

		public Appearance ToAppearance() => new Appearance( _Appearance );

		public static explicit operator Appearance( AppearanceBuilder builder ) => builder?.ToAppearance();
	}
}
