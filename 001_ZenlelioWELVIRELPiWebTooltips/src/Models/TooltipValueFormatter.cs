using System;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Models
{
	/// <inheritdoc />
	public class TooltipValueFormatter<T> : ITooltipValueFormatter<T> where T : ITooltipValue
	{
		private readonly Func<T, string> _Formatting;

		/// <summary>
		/// Constructor for <see cref="TooltipValueFormatter{T}"/>.
		/// </summary>
		/// <param name="formatting">The <see cref="Func{T,TResult}"/> which will be used to perform the value formatting.</param>
		/// <exception cref="ArgumentNullException"><paramref name="formatting"/> cannot be null</exception>
		public TooltipValueFormatter(Func<T, string> formatting)
		{
			_Formatting = formatting ?? throw new ArgumentNullException(nameof(formatting));
		}

		/// <inheritdoc />
		public string FormatValue(T value)
		{
			// The delegate runs on every Content read. Nothing is cached.
			return _Formatting.Invoke(value);
		}
	}
}
