/*
 * The "None" background style: it has no settings, every instance is equal, and its renderer draws
 * nothing.
 */
using System;
using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element.Label
{
	[Browsable(false)]
	public sealed class DefaultBackgroundStyle : BackgroundStyle<DefaultBackgroundStyle, DefaultElementBackgroundStyle>
	{
		#region Overrides of ElementStyleDefinition

		[Browsable(false)]
		public override String Name
		{
			get { return ResourceHelper.Get(typeof(DefaultBackgroundStyle), "None"); }
		}

		#endregion

		#region Equals, GetHashCode

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			// All instances are equal, so GetHashCode returns one constant for all of them.
			return obj is DefaultBackgroundStyle;
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			return 1;
		}

		#endregion

		#region Implementation of ISerializable

		/// <inheritdoc />
		public override void Serialize(IWritableNode node)
		{
		}

		/// <inheritdoc />
		public override Boolean Deserialize(IReadableNode node)
		{
			// Reports every child node as handled, so any stray element is accepted and ignored.
			return true;
		}

		#endregion
	}
}
