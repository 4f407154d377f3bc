using System;
using GalaSoft.MvvmLight;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;

namespace Zenlelio.WELVIREL.NGPS.Controls.Wizard.Steps.CaptionPlaceholders
{
	/// <summary>
	/// Wraps around the <see cref="SampleValue"/> model and provides UI interaction.
	/// </summary>
	public sealed class SampleValueViewModel : ViewModelBase, IComparable
	{
		#region Fields

		private bool _IsSelected;

		#endregion // Fields

		#region Construction

		/// <summary>
		/// Creates an instance of <see cref="SampleValueViewModel"/>.
		/// </summary>
		/// <param name="value"> The wrapped model. </param>
		public SampleValueViewModel( SampleValue value )
		{
			SampleValue = value;
		}

		#endregion // Construction

		#region Properties

		/// <summary>
		/// Gets the text to display in the UI.
		/// </summary>
		public string DisplayName => SampleValue.Text;

		/// <summary>
		/// Gets the text to display in the UI wich are masked with quotation marks.
		/// </summary>
		public string MaskedDisplayName => SampleValue.Text.Mask( '"', ';' );

		/// <summary>
		/// Gets or sets the value wether the item is selected in the UI.
		/// </summary>
		public bool IsSelected
		{
			get { return _IsSelected; }
			set { Set( ref _IsSelected, value ); }
		}

		/// <summary>
		/// Gets the wrapped source instance of the value.
		/// </summary>
		public SampleValue SampleValue { get; }

		/// <summary>
		/// Gets the value of the SampleValue to compare between objects.
		/// </summary>
		public string Value => SampleValue.Value;

		#endregion // Properties

		#region Methods

		/// <summary>
		/// Basic comparison between two instances of <see cref="SampleValueViewModel"/>.
		/// </summary>
		/// <param name="other"> The instance to compare with. </param>
		/// <returns>A value that indicates the relative order of the objects being compared. The return value has these meanings:
		/// Value 
		/// Meaning 
		/// Less than zero 
		/// <c>this</c> precedes other in the sort order. 
		/// Zero 
		/// This instance has the same <see cref="DisplayName"/> as other. 
		/// Greater than zero 
		/// This instance <paramref name="other"/> follows other in the sort order. 
		/// </returns>
		public int CompareTo( object other )
		{
			// Natural order by DisplayName, so "Item2" sorts before "Item10". Any other that is
			// not a SampleValueViewModel, including null, throws InvalidCastException.
			return StringLogicalComparer.Default.Compare( DisplayName, ((SampleValueViewModel)other).DisplayName);
		}

		#endregion // Methods
	}
}
