using System;
using System.Globalization;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	///     A factor that is either computed by the element (<see cref="Auto" />) or set by the user.
	///     A new instance is automatic with the factor 1.
	/// </summary>
	public class AutoValue : ISerializable
	{
		private bool _Auto = true;
		private double _Factor = 1;

		/// <summary>
		///     Occurs when <see cref="Auto" /> or <see cref="Factor" /> has changed.
		/// </summary>
		public event EventHandler Changed;

		/// <summary>
		///     Gets or sets whether the element computes the factor.
		/// </summary>
		public bool Auto
		{
			get => _Auto;
			set
			{
				if (_Auto == value)
					return;

				_Auto = value;
				Changed?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		///     Gets or sets the factor; in automatic mode the element writes the factor it computed.
		/// </summary>
		public double Factor
		{
			get => _Factor;
			set
			{
				if (_Factor.IsEqualTo(value))
					return;

				_Factor = value;
				Changed?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <inheritdoc />
		public override string ToString()
		{
			// In automatic mode the localized "Auto" text is shown instead of the factor.
			return Auto ? ResourceHelper.Get(typeof(AutoValue), "Auto") : Factor.ToString(CultureInfo.CurrentUICulture);
		}

		/// <summary>
		///     Writes the mode and the factor; the factor is kept in automatic mode as well.
		/// </summary>
		public void Serialize(IWritableNode node)
		{
			node.WriteBooleanElement(nameof(Auto), Auto);
			node.WriteDoubleElement(nameof(Factor), Factor);
		}

		/// <summary>
		///     Reads one child node; the fields are set directly, so reading raises no <see cref="Changed" />.
		/// </summary>
		public bool Deserialize(IReadableNode node)
		{
			switch (node.Name)
			{
				case nameof(Auto):
					_Auto = node.ReadBooleanElement();
					return true;
				case nameof(Factor):
					_Factor = node.ReadDoubleElement();
					return true;
			}

			return false;
		}
	}
}
