using System;

namespace Zenlelio.WELVIREL.NGPS.Element.Label
{
	/// <summary>
	/// Contains information about invalidated styles.
	/// </summary>
	public class ElementStyleInvalidateEventArgs : EventArgs
	{
		/// <summary>
		/// Carries the options for a style invalidation.
		/// </summary>
		public ElementStyleInvalidateEventArgs(ElementStyleInvalidateOptions options)
		{
			Options = options;
		}

		public ElementStyleInvalidateOptions Options { get; }
	}
}
