using System;
using System.ComponentModel;
using System.Drawing;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.InteractiveElements;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.SystemVariables;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.ViewModels
{
	/// <summary>
	/// Class InteractiveRadioButtonElementViewModel is a view model for the element InteractiveRadioButtonElement.
	/// </summary>
	public class InteractiveRadioButtonElementViewModel : InteractiveElementViewModelBase<InteractiveRadioButtonElement>
	{
		#region Fields

		private FontStyle _FontStyle;

		private ContentAlignment _TextAlignment;

		private bool _IsEnabled;

		private string _Text;

		private bool _IsChecked;

		private string _ErrorText;

		private string _GroupName;

		#endregion

		public InteractiveRadioButtonElementViewModel(InteractiveRadioButtonElement element) : base(element)
		{
			RefreshProperties();
		}

		#region Properties

		/// <summary>
		/// Gets the font style.
		/// </summary>
		/// <value>The font style.</value>
		public FontStyle FontStyle
		{
			get => this._FontStyle;

			private set => this.Set(ref this._FontStyle, value);
		}


		/// <summary>
		/// Gets the text alignment.
		/// </summary>
		/// <value>The text alignment.</value>
		public ContentAlignment TextAlignment
		{
			get => this._TextAlignment;

			private set => this.Set(ref this._TextAlignment, value);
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

		/// <summary>
		/// Gets the text.
		/// </summary>
		/// <value>The text.</value>
		public string Text
		{
			get => this._Text;

			private set => this.Set(ref this._Text, value);
		}

		public bool IsChecked
		{
			get => this._IsChecked;

			set
			{
				// Writes to the model only on a real change; clearing the other radio buttons in
				// the same group relies on each one's own binding.
				if (this.Set(ref this._IsChecked, value))
				{
					Model.IsChecked = value;
				}
			}
		}

		public string GroupName
		{
			get => this._GroupName;

			private set => this.Set(ref this._GroupName, value);
		}

		public string ErrorText
		{
			get => this._ErrorText;

			private set => this.Set(ref this._ErrorText, value);
		}

		#endregion

		#region Methods

		private void ElementOnChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(InteractiveRadioButtonElement.Font):
				case nameof(InteractiveRadioButtonElement.IsChecked):
				case nameof(InteractiveRadioButtonElement.TextAlignment):
				case nameof(InteractiveRadioButtonElement.Text):
				case nameof(InteractiveRadioButtonElement.Enabled):
					RefreshProperties();
					break;
			}
		}

		private void ElementOnValueUpdated(object sender, EventArgs e)
		{
			RefreshProperties();
		}

		private void ElementOnWriteError(object sender, WriteErrorEventArgs e)
		{
			ErrorText = e.Error;
		}

		/// <summary>
		/// Refreshes the properties.
		/// </summary>
		private void RefreshProperties()
		{
			// Radio buttons sharing a parent container form one group, keyed by the container ID;
			// without a parent the name is empty.
			GroupName = Model.ParentContainer?.ID.ToString() ?? string.Empty;

			TextAlignment = Model.TextAlignment;

			var variable = SystemVarHelper.GetVariable(Model) as IWritableSystemVar;

			// Disabled when the bound writable variable rejects writes from this element; an
			// unbound or read-only variable leaves only Enabled deciding.
			IsEnabled = Model.Enabled && (variable?.CanWrite(Model) ?? true);
			var font = Model.Font;
			var value = Model.Value;

			if (Model.DesignMode)
			{
				if (Model.HasInvalidExpression)
				{
					value = Model.Text;
					font = new FontStyle(System.Windows.Media.Colors.Red, font);
				}
				else if (Model.CalculatedValue == null)
				{
					font = new FontStyle(System.Windows.Media.Colors.LightGray, font);
					Globals.Globals.TryGetVariableDescription(Model, Model.Text, out value);
				}
			}

			FontStyle = font;
			Text = value;

			// Updates the field without the setter so the model is not written to again, then
			// notifies the view.
			_IsChecked = Model.IsChecked;
			RaisePropertyChanged(nameof(IsChecked));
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
			Model.Changed += ElementOnChanged;
			Model.ValueUpdated += ElementOnValueUpdated;
			// Write errors arrive only while navigated to and remain in ErrorText until the next
			// error.
			Model.WriteError += ElementOnWriteError;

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
			Model.ValueUpdated -= ElementOnValueUpdated;
			Model.WriteError -= ElementOnWriteError;

			return true;
		}

		#endregion
	}
}
