using System.ComponentModel;
using System.Windows.Ink;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.InteractiveElements;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.ViewModels
{
	/// <summary>
	/// Class InteractiveInkCanvasElementViewModel is a view model for the element InteractiveInkCanvasElement.
	/// </summary>
	public class InteractiveInkCanvasElementViewModel : InteractiveElementViewModelBase<InteractiveInkCanvasElement>
	{
		#region Fields

		private string _ToolTip;

		private StrokeCollection _Strokes;

		private BrushStyle _Background;

		private PenStyle _PenStyle;

		private bool _IsEnabled;

		#endregion

		public InteractiveInkCanvasElementViewModel(InteractiveInkCanvasElement element) : base(element)
		{
			RefreshProperties();
		}

		#region Properties

		/// <summary>
		/// Gets the tool tip.
		/// </summary>
		/// <value>The tool tip.</value>
		public string ToolTip
		{
			get => this._ToolTip;

			private set => this.Set(ref this._ToolTip, value);
		}

		/// <summary>
		/// The model's stroke collection is exposed as it is, so strokes drawn in the view go into
		/// the same instance the model returns.
		/// </summary>
		public StrokeCollection Strokes
		{
			get => this._Strokes;

			private set => this.Set(ref this._Strokes, value);
		}

		public BrushStyle Background
		{
			get => this._Background;

			private set => this.Set(ref this._Background, value);
		}

		public PenStyle PenStyle
		{
			get => this._PenStyle;

			private set => this.Set(ref this._PenStyle, value);
		}

		/// <summary>
		/// Gets a value indicating whether this instance is enabled.
		/// </summary>
		/// <value><c>true</c> if this instance is enabled; otherwise, <c>false</c>.</value>
		public bool IsEnabled
		{
			get => this._IsEnabled;

			private set => this.Set(ref this._IsEnabled, value);
		}

		#endregion
		
		#region Methods

		/// <summary>
		/// Only these property names trigger a refresh; there is no ValueUpdated subscription
		/// because nothing here depends on a calculated value.
		/// </summary>
		private void ElementOnChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(Element.BackgroundBrush):
				case nameof(InteractiveInkCanvasElement.Strokes):
				case nameof(InteractiveInkCanvasElement.InkColor):
				case nameof(InteractiveInkCanvasElement.PenWidth):
				case nameof(InteractiveInkCanvasElement.Tooltip):
				case nameof(InteractiveInkCanvasElement.Enabled):
					RefreshProperties();
					break;
			}
		}

		private void RefreshProperties()
		{
			Background = Model.BackgroundBrush;
			Strokes = Model.Strokes;
			// A new PenStyle is created on every refresh, even when the colour and width are
			// unchanged.
			PenStyle = new PenStyle(Model.InkColor, Model.PenWidth);
			ToolTip = Model.Tooltip;
			IsEnabled = Model.Enabled;
		}

		#endregion

		#region Overrides 

		/// <summary>
		/// Given an object, navigates to the object. The object is provided within <see cref="BaseViewModel.Model" /> property.
		/// <para>
		/// In order to support navigating from and to this <see cref="BaseViewModel" /> the overloaded methods
		/// <see cref="NavigateTo" /> and <see cref="NavigateFrom" /> must be overridden.
		/// </para>
		/// </summary>
		/// <returns><c>true</c>, if navigation was successful, <c>false</c> otherwise.</returns>
		public override bool NavigateTo()
		{
			// Subscribed here and removed in NavigateFrom; the subscription holds this view model
			// alive for as long as the element is.
			Model.Changed += ElementOnChanged;
			RefreshProperties();

			return true;
		}

		/// <summary>
		/// Given a destination view model, navigates to the destination. The object is provided within
		/// <see cref="BaseViewModel.Model" /> property.
		/// <para>
		/// In order to support navigating from and to this <see cref="BaseViewModel" /> the overloaded methods
		/// <see cref="NavigateTo" /> and <see cref="NavigateFrom" /> must be overridden.
		/// </para>
		/// </summary>
		/// <param name="closing">if set to <c>true</c>, this is the last chance to navigate from this view model.</param>
		/// <returns><c>true</c>, if navigated was successful, <c>false</c> otherwise.</returns>
		public override bool NavigateFrom(bool closing)
		{
			Model.Changed -= ElementOnChanged;

			return true;
		}

		#endregion
	}
}
