// Stand-in for the outside expression library: settings of the data behind a display, read when first needed.
using System;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation
{
	public class DisplayTextFormatEnvironment
	{
		private readonly Lazy<DeferredDisplayTextFormatSettings> _Settings;

		public DisplayTextFormatEnvironment(Func<DeferredDisplayTextFormatSettings> settings)
		{
			if (settings == null)
				throw new ArgumentNullException(nameof(settings));
			_Settings = new Lazy<DeferredDisplayTextFormatSettings>(settings);
		}

		/// <summary>
		/// The decimal places the data asks for, or null.
		/// </summary>
		public ushort? DecimalPrecision => _Settings.Value.DecimalPrecision;

		/// <summary>
		/// The unit symbol of the data, or null.
		/// </summary>
		public string Unit => _Settings.Value.Unit;

		public struct DeferredDisplayTextFormatSettings
		{
			public ushort? DecimalPrecision { get; set; }

			public string Unit { get; set; }
		}
	}

	/// <summary>
	/// Hands a formatter the settings of the data it displays.
	/// </summary>
	public class DefaultBindingFormatter : IDisplayTextFormater
	{
		private readonly IDisplayTextFormater _Formatter;
		private readonly DisplayTextFormatEnvironment _Environment;

		public DefaultBindingFormatter(IDisplayTextFormater formatter, DisplayTextFormatEnvironment environment)
		{
			_Formatter = formatter ?? throw new ArgumentNullException(nameof(formatter));
			_Environment = environment;
		}

		public SystemVariables.SystemVarDataType SupportedType => _Formatter.SupportedType;

		public string FormatValue(object value, IFormatProvider provider, DisplayTextFormatEnvironment env = null)
		{
			return _Formatter.FormatValue(value, provider, env ?? _Environment);
		}

		public object ParseValue(string value, IFormatProvider provider, DisplayTextFormatEnvironment env = null)
		{
			return _Formatter.ParseValue(value, provider, env ?? _Environment);
		}

		public string TryFormat(object value, IFormatProvider provider, DisplayTextFormatEnvironment env)
		{
			return _Formatter.TryFormat(value, provider, env ?? _Environment);
		}

		public object TryParse(string value, IFormatProvider provider, DisplayTextFormatEnvironment env)
		{
			return _Formatter.TryParse(value, provider, env ?? _Environment);
		}
	}
}
