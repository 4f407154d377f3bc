namespace Zenlelio.WELVIREL.NGPS.Element.Label
{
	/// <summary>
	/// Descendent of <see cref="ElementBackgroundStyle"/> to unify access to the element's type <typeparamref name="TDefinition"/>.
	/// </summary>
	public abstract class ElementBackgroundStyle<TDefinition, TStyle> : ElementBackgroundStyle
		where TDefinition : BackgroundStyle<TDefinition, TStyle>
		where TStyle : ElementBackgroundStyle<TDefinition, TStyle>
	{
		/// <summary>
		/// Cached on first access, so the cast runs only once per renderer.
		/// </summary>
		private TDefinition _StyleDefinition;

		/// <summary>
		/// Returns the <see cref="BackgroundStyle"/> of the <see cref="ElementStyle">element.</see>.
		/// </summary>
		protected new TDefinition StyleDefinition
		{
			// The cast throws if the definition given at initialisation is not a TDefinition.
			get { return _StyleDefinition ?? (_StyleDefinition = (TDefinition) base.StyleDefinition); }
		}

		/// <summary>
		/// Initializes with the specified reference to the current <see cref="ElementStyleDefinition">StyleDefinition</see>.
		/// </summary>
		protected sealed override void OnInitialize(ElementStyleDefinition styleDefinition)
		{
			// The sealed override routes every initialisation through the typed overload. A
			// definition of the wrong type throws InvalidCastException here.
			OnInitialize((TDefinition) styleDefinition);
		}

		/// <summary>
		/// Initializes with the specified reference to the current <see cref="ElementStyleDefinition">StyleDefinition</see>.
		/// </summary>
		protected virtual void OnInitialize(TDefinition styleDefinition)
		{
			base.OnInitialize(styleDefinition);
		}
	}
}
