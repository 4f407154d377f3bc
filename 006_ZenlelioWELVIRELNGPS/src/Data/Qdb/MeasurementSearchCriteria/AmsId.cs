using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
	/// <summary>
	/// Represents an ams id.
	/// </summary>
	public struct AmsID
	{
		/// <summary>
		/// Represents the default id
		/// </summary>
		public static AmsID Empty = new AmsID(LinkID.Empty);
		/// <summary>
		/// An id wraps a link id; equality, hashing and serialization all go through it.
		/// </summary>
		private readonly LinkID _ID;

		private AmsID(LinkID id)
		{
			_ID = id;
		}

		/// <summary>
		/// Create an <see cref="AmsID"/> instance.
		/// </summary>
		public static AmsID Create()
		{
			return new AmsID(LinkID.Create());
		}

		/// <summary>
		/// Parses a string to an <see cref="AmsID"/> instance.
		/// </summary>
		public static AmsID Parse(string id)
		{
			return new AmsID(LinkID.Parse(id));
		}

		/// <summary>
		/// String representation.
		/// </summary>
		public string ToInvariantString()
		{
			return _ID.ToString();
		}

		/// <summary>
		/// Checks for equality (object).
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj is AmsID && ((AmsID)obj)._ID.Equals(_ID);
		}

		/// <summary>
		/// Checks for equality (AmsId).
		/// </summary>
		public bool Equals(AmsID obj)
		{
			return obj._ID.Equals(_ID);
		}

		/// <summary>
		/// Hash code.
		/// </summary>
		public override int GetHashCode()
		{
			return _ID.GetHashCode();
		}

		/// <summary>
		/// String representation.
		/// </summary>
		public override string ToString()
		{
			// The empty id prints as "Default"; any other is shown with a leading "#".
			var invariantString = _ID == LinkID.Empty
									  ? "Default"
									  : $"#{_ID}";

			return $"[Ams] {invariantString}";
		}

		/// <summary>
		/// Is equal operator.
		/// </summary>
		public static bool operator ==(AmsID id1, AmsID id2)
		{
			return id1._ID == id2._ID;
		}

		/// <summary>
		/// Not equal operator.
		/// </summary>
		public static bool operator !=(AmsID id1, AmsID id2)
		{
			return id1._ID != id2._ID;
		}

		/// <summary>
		/// Serializes the id to the specified node.
		/// </summary>
		public void Serialize(IWritableNode node, string name)
		{
			_ID.Serialize(node, name);
		}

		/// <summary>
		/// Deserializes an id from the specified node.
		/// </summary>
		public static AmsID Deserialize(IReadableNode node)
		{
			return new AmsID(LinkID.Deserialize(node));
		}
	}
}
