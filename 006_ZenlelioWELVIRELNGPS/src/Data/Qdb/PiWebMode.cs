namespace Zenlelio.WELVIREL.NGPS.Data.Qdb {
	/// <summary>
	/// Used to migrate the database
	/// </summary>
	public enum PiWebMode {
		/// <summary>
		/// changes nothing
		/// </summary>
		Default,
		/// <summary>
		/// Default is zero, and any other member selects a migration variant.
		/// </summary>
		Valvivia
	}
}
