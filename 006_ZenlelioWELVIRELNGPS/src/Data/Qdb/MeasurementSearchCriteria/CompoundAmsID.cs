using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
	/// <summary>
	/// Eindeutige ID eines Elements, welches auf einer Seite liegt.
	/// </summary>
	internal struct CompoundAmsID
	{
		#region public CompoundAmsID(PageID pageID, AmsID amsID)
		/// <summary>
		/// Erzeugt ein CompoundAmsID
		/// </summary>
		/// <param name="pageID">ID der Seite</param>
		/// <param name="amsID">Das Element</param>
		public CompoundAmsID(PageID pageID, AmsID amsID)
		{
			PageID = pageID;
			AmsID = amsID;
		}
		#endregion

		#region public PageID PageID
		/// <summary>
		/// Die <see cref="PageID"/>.
		/// </summary>
		public PageID PageID
		{
			get;
		}
		#endregion

		#region public AmsID AmsID
		/// <summary>
		/// Die <see cref="AmsID"/>.
		/// </summary>
		public AmsID AmsID
		{
			get;
		}
		#endregion

		#region public override int GetHashCode()
		/// <summary>
		/// Gibt einen Hashcode zurück.
		/// </summary>
		public override int GetHashCode()
		{
			// XOR of the two part hashes, so equal ids always hash equal; ids whose parts swap
			// hash values collide, which costs speed in a hash set but not correctness.
			return AmsID.GetHashCode() ^ PageID.GetHashCode();
		}
		#endregion

		#region public override bool Equals(object obj)
		/// <summary>
		/// Vergleicht ein Object mit diesem
		/// </summary>
		/// <param name="obj">das Vergleichsobjekt</param>
		/// <returns>true wenn gleich</returns>
		public override bool Equals(object obj)
		{
			// Anything that is not a boxed CompoundAmsID, including null, is unequal.
			if (obj is CompoundAmsID)
			{
				CompoundAmsID otherCompundKey = (CompoundAmsID)obj;
				// Uses AmsID's == operator while the typed overload uses Equals, so the two
				// overloads agree only while those two agree on AmsID.
				if (otherCompundKey.AmsID == AmsID)
				{
					return otherCompundKey.PageID == PageID;
				}
			}
			return false;
		}
		#endregion

		#region public bool Equals(CompoundAmsID obj)
		/// <summary>
		/// Vergleicht ein CompoundAmsID mit diesem
		/// </summary>
		/// <param name="obj">das Vergleichsobjekt</param>
		/// <returns>true wenn gleich</returns>
		public bool Equals(CompoundAmsID obj)
		{
			// Compares the element first and checks the page only when the elements match; both
			// parts must be equal for a match.
			if (obj.AmsID.Equals(AmsID))
			{
				return obj.PageID.Equals(PageID);
			}
			return false;
		}
		#endregion

		#region public static bool operator ==(CompoundAmsID id1,CompoundAmsID id2)
		/// <summary>
		/// Vergleichsoperator == 
		/// </summary>
		/// <param name="id1">id 1</param>
		/// <param name="id2">id 2</param>
		/// <returns>wahr wenn gleich</returns>
		public static bool operator ==(CompoundAmsID id1, CompoundAmsID id2)
		{
			return id1.Equals(id2);
		}
		#endregion

		#region public static bool operator !=(CompoundAmsID id1,CompoundAmsID id2)
		/// <summary>
		/// Vergleichsoperator !=
		/// </summary>
		/// <param name="id1">id 1</param>
		/// <param name="id2">id 2</param>
		/// <returns>true if differen</returns>
		public static bool operator !=(CompoundAmsID id1, CompoundAmsID id2)
		{
			return !id1.Equals(id2);
		}
		#endregion

		#region public override string ToString()
		/// <summary>
		/// Konvertiert zu einem Strnig
		/// </summary>
		/// <returns>das Ergebnis</returns>
		public override string ToString()
		{
			// The pipe separator gives text for display; Deserialize never parses this string
			// back.
			return PageID + "|" + AmsID;
		}
		#endregion

		#region public void Serialize(IWritableNode node)

		/// <summary>
		/// Serialisiert die CompoundAmsID.
		/// </summary>
		/// <param name="node">Der Writable Node.</param>
		public void Serialize(IWritableNode node)
		{
			PageID.Serialize(node, nameof(PageID));
			// Writes the element id under the node name "ElementID", not "AmsID"; Deserialize
			// matches that literal, so both names must change together or stored settings no
			// longer load.
			AmsID.Serialize(node, "ElementID");
		}

		#endregion

		#region public static CompoundAmsID Deserialize(IReadableNode rootNode)

		/// <summary>
		/// Deserialisiert die CompoundAmsID.
		/// </summary>
		/// <param name="rootNode">Der Readable Node.</param>
		/// <returns>Die CompoundAmsID.</returns>
		public static CompoundAmsID Deserialize(IReadableNode rootNode)
		{
			AmsID amsID = AmsID.Empty;
			PageID pageID = PageID.Empty;
			// Child nodes with any other name are skipped, and a missing child leaves that part at
			// its Empty value rather than failing. When a name repeats, the last one read wins.
			foreach (IReadableNode childNode in rootNode.ReadNodes())
			{
				switch (childNode.Name)
				{
					case nameof(PageID):
						pageID = PageID.Deserialize(childNode);
						break;
					case "ElementID":
						amsID = AmsID.Deserialize(childNode);
						break;
				}
			}

			return new CompoundAmsID(pageID, amsID);
		}

		#endregion

		#region empty

		/// <summary>
		/// Stellt einen leeren CompoundAmsID.
		/// </summary>
		public static readonly CompoundAmsID Empty = new CompoundAmsID(PageID.Empty, AmsID.Empty);

		#endregion
	}
}
