using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.SystemVariables.ViewModels
{
	/// <summary>
	/// A view model wrapping <see cref="SystemVarParameterInfo"/>.
	/// </summary>
	public class SystemVariableParameterViewModel : ViewModelBase<SystemVarParameterInfo>
	{
		#region fields

		private string _Value;
		private bool _IsAvailable;
		private SystemVarDataTypeId _CalculatedDataType;
		private OptionValueViewModel _SelectedOption;

		#endregion

		#region construction

		/// <summary>
		/// Creates a new instance of the <see cref="SystemVariableParameterViewModel"/> class.
		/// </summary>
		/// <param name="model">The model.</param>
		/// <param name="variable">The system variable.</param>
		/// <param name="sampleValues">The sample values.</param>
		/// <param name="isOptional">Whether the parameter is optional.</param>
		public SystemVariableParameterViewModel( SystemVarParameterInfo model, SystemVariableViewModel variable, IReadOnlyCollection<SystemVarSampleValue> sampleValues, bool isOptional )
			: base( model )
		{
			Variable = variable;
			IsOptional = isOptional;

			// Starts equal to the declared type so that TypedValue converts correctly before
			// anyone overrides it.
			CalculatedDataType = DataType;
			DefaultValue = TypeTools.ValueToExpression( Model.GetDefaultValue(), CultureInfo.InvariantCulture );
			// This reads IsOptional, so it must run after IsOptional is assigned above.
			DescriptionHeader = CreateDescriptionHeader();

			List<OptionValueViewModel> sampleOptions = new List<OptionValueViewModel>();
			StringBuilder description = new StringBuilder( Model.Description );
			if( sampleValues != null && sampleValues.Count > 0 )
			{
				foreach( SystemVarSampleValue sampleValue in sampleValues )
				{
					OptionValueViewModel option = new OptionValueViewModel( sampleValue.Text, sampleValue.Description, sampleValue.PreviewValue );
					sampleOptions.Add( option );
					description.AppendLine().Append( option.Text );
				}
			}

			// Options must be assigned before Value is set below. The Value setter calls
			// UpdateSelectedOption, which searches Options.
			Options = sampleOptions.AsReadOnly();
			Description = description.ToString();

			if( Model.HasCustomDefaultValue )
			{
				Value = Model.GetDefaultLiteral( CultureInfo.InvariantCulture );
			}

			// Without a custom default, Value stays null. The selection then matches an option
			// equal to DefaultValue.
			UpdateSelectedOption();
		}

		#endregion

		#region properties

		/// <summary>
		/// The name of the parameter.
		/// </summary>
		public string Name
		{
			get { return Model.Name; }
		}

		/// <summary>
		/// The header of the description.
		/// </summary>
		public string DescriptionHeader { get; }

		/// <summary>
		/// The description of the parameter and its possible samples in a single string.
		/// </summary>
		public string Description { get; }

		/// <summary>
		/// The current value of the parameter.
		/// </summary>
		public string Value
		{
			get
			{
				return _Value;
			}
			set
			{
				if( Set( ref _Value, value, nameof( Value ) ) )
				{
					RaisePropertyChanged( nameof( TypedValue ) );
					RaisePropertyChanged( nameof( HasDefaultValue ) );

					// Setting SelectedOption here assigns Value again. Set sees the same value, so
					// the two setters do not loop.
					UpdateSelectedOption();
				}
			}
		}

		/// <summary>
		/// The default value of the parameter.
		/// </summary>
		public string DefaultValue { get; }

		/// <summary>
		/// Gets the value if it is set and the default value otherwise.
		/// </summary>
		public string ValueOrDefaultValue
		{
			get
			{
				// Whitespace-only text also falls back to the default.
				return !string.IsNullOrWhiteSpace( Value ) ? Value : DefaultValue;
			}
		}

		/// <summary>
		/// A collection of possible sample values for the the parameter.
		/// </summary>
		public ReadOnlyCollection<OptionValueViewModel> Options { get; }

		/// <summary>
		/// The selected sample value of null.
		/// </summary>
		public OptionValueViewModel SelectedOption
		{
			get
			{
				return _SelectedOption;
			}
			set
			{
				// Clearing the selection to null leaves Value unchanged.
				if( Set( ref _SelectedOption, value, nameof( SelectedOption ) ) && _SelectedOption != null )
				{
					Value = _SelectedOption.Value;
				}
			}
		}

		/// <summary>
		/// The variable this parameter belongs to.
		/// </summary>
		public SystemVariableViewModel Variable { get; }

		/// <summary>
		/// Indicates whether the parameter is optional.
		/// </summary>
		public bool IsOptional { get; }

		/// <summary>
		/// Indicates whether this parameter has no value or its default value.
		/// </summary>
		public bool HasDefaultValue
		{
			get
			{
				// A null or empty value counts as the default, as does text equal to DefaultValue.
				return string.IsNullOrEmpty( Value ) || Equals( Value, DefaultValue );
			}
		}

		/// <summary>
		/// Indicates whether this parameter value is available for currently active measurement value.
		/// </summary>
		public bool IsAvailable
		{
			get
			{
				return _IsAvailable;
			}
			set
			{
				Set( ref _IsAvailable, value, nameof( IsAvailable ) );
			}
		}

		/// <summary>
		/// Gets the data type of the parameter.
		/// </summary>
		public SystemVarDataTypeId DataType
		{
			get
			{
				return Model.DataType.TypeId;
			}
		}

		/// <summary>
		/// The data type used for calculating the expression for realized values.
		/// </summary>
		public SystemVarDataTypeId CalculatedDataType
		{
			get
			{
				return _CalculatedDataType;
			}
			set
			{
				if( Set( ref _CalculatedDataType, value, nameof( CalculatedDataType ) ) )
				{
					RaisePropertyChanged( nameof( TypedValue ) );
				}
			}
		}

		/// <summary>
		/// The current value converted to the data type of the parameter.
		/// </summary>
		public object TypedValue
		{
			get
			{
				if( CalculatedDataType == SystemVarDataTypeId.String )
				{
					string value = Value ?? string.Empty;

					// Every single quote is removed, not just the outer pair.
					if( value.FirstOrDefault() == '\'' ) // Expression is a tuple separated by '
					{
						return value.Replace( "'", "" );
					}

					if( value.FirstOrDefault() == '\"' ) //remove leading "
					{
						value = value.Substring( 1 );
					}

					if( value.LastOrDefault() == '\"' ) //remove trailing "
					{
						value = value.Substring( 0, value.Length - 1 );
					}

					// Unescapes in the reverse order of the setter. For example, "a\"b" becomes
					// a"b.
					return value.Replace( "\\\"", "\"" ).Replace( "\\$", "$" ).Replace( "\\\\", "\\" );
				}
				else if( CalculatedDataType == SystemVarDataTypeId.Float )
				{
					if( double.TryParse( Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double floatValue ) )
					{
						return floatValue;
					}
				}
				else if( CalculatedDataType == SystemVarDataTypeId.Int )
				{
					if( int.TryParse( Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int intValue ) )
					{
						// Int values are returned as double, the same as Float values.
						return (double)intValue;
					}
				}

				return null;
			}
			set
			{
				object val = value;
				if( CalculatedDataType == SystemVarDataTypeId.String )
				{
					string text = val?.ToString() ?? "";
					// Keeps the single-quoted form when the current value already uses it and the
					// new text has no single quote. For example, new text x becomes 'x'.
					if( text.Contains( '\'' ) == false && Value?.FirstOrDefault() == '\'' )
					{
						val = "'" + text.Replace( "'", "" ) + "'";
					}
					else
					{
						// Backslashes are escaped first, so the backslashes added for $ and " are
						// not doubled. For example, a"b becomes "a\"b".
						val = "\"" + text.Replace( @"\", @"\\" ).Replace( "$", @"\$" ).Replace( "\"", @"\""" ) + "\"";
					}
				}
				else if( CalculatedDataType == SystemVarDataTypeId.Float && val is double )
				{
					val = ( (double)val ).ToString( CultureInfo.InvariantCulture );
				}
				else if( CalculatedDataType == SystemVarDataTypeId.Int && val is int )
				{
					val = ( (int)val ).ToString( CultureInfo.InvariantCulture );
				}
				else
				{
					// Covers any other type and any value not already of the matching type. These
					// pass through ToString unchanged.
					val = val?.ToString();
				}

				// Assigns only on a real change, so no redundant notifications or reselection
				// happen.
				if( !Equals( Value, val ) )
				{
					Value = val?.ToString();
				}
			}
		}

		#endregion

		#region private methods

		private string CreateDescriptionHeader()
		{
			StringBuilder result = new StringBuilder( "[" );
			result.Append( ResourceHelper.Get<SystemVariableParameterViewModel>( Model.DataType.ToString() ) );
			if( IsOptional )
			{
				result.Append( ", " );
				result.Append( ResourceHelper.Get<SystemVariableParameterViewModel>( "Optional" ) );
			}

			result.Append( "] " );
			result.Append( Model.Name );

			return result.ToString();
		}

		private void UpdateSelectedOption()
		{
			string value = ValueOrDefaultValue;
			SelectedOption = Options.FirstOrDefault( o => o.Value == value );
		}

		#endregion
	}
}
