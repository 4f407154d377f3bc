using System;
using System.ComponentModel;
using System.Drawing;

using Zenlelio.WELVIREL.NGPS.Element.Label.Formatting;

namespace Zenlelio.WELVIREL.NGPS.Element.Label
{
	/// <summary>
	/// Describes an element with changeable text.
	/// </summary>
  /// <seealso cref="INotifyPropertyChanged" />
	public interface ILabelElement
	{
		/// <summary>
		/// Gets the auto size mode.
		/// </summary>
		LabelSizeMode AutoSizeMode { get; }

		/// <summary>
		/// Provides the text template of the element.
		/// </summary>
		string Text { get; set; }

    /// <summary>
    /// Provides the content of the <see cref="ILabelElement"/>.
    /// </summary>
    string Value { get; }
    /// <summary>
    /// Obtains the calculated value of this element. 
    /// </summary>
    object CalculatedValue { get; }
		/// <summary>
		/// Obtains whether the value has been calculated before. 
		/// </summary>
		bool IsValueCalculated { get; }

		/// <summary>
		/// Gets the name of the element.
		/// </summary>
		string Name { get; set; }

		/// <summary>
		/// Defines the font of the text lines.
		/// </summary>
		FontStyle Font { get; set; }

		/// <summary>
		/// Gets or sets the background brush style of the label.
		/// </summary>
		BrushStyle BackgroundBrush { get; set; }

    /// <summary>
    /// Defines the background of the element.
    /// </summary>
    BackgroundStyle BackgroundStyle { get; set; }

		/// <summary>
		/// Gets or sets the text alignment of the label.
		/// </summary>
		/// <value>
		/// The text alignment.
		/// </value>
		ContentAlignment TextAlignment { get; set; }

    /// <summary>
    /// Provides generic formatter creating generic output (data formatted) from the tokenized text (data not formatted).
    /// </summary>
    LabelDataFormatter Formatter { get; }

    /// <summary>
    /// Invoked whenever a property value is changed to refresh dependent <see cref="ILabelElement.Value"/>.
    /// </summary>
    event PropertyChangedEventHandler Changed;

		/// <summary>
		/// Triggers recalculation of <see cref="CalculatedValue"/>.
		/// </summary>
		void UpdateValue();

		/// <summary>
		/// Notifies UI that <see cref="CalculatedValue"/> changed.
		/// </summary>
		event EventHandler ValueUpdated;
	}
}
