namespace Zenlelio.WELVIREL.NGPS.Data.Qdb {
	/// <summary>
	/// Undefined is zero, so an untested result is also the default value, and only Successful
	/// means the connection works.
	/// </summary>
	public enum ConnectionTestResult {
		/// <summary>
		/// The test has not been executed yet.
		/// </summary>
		Undefined,
		/// <summary>
		/// The test has succeeded. The test has measured the roundtrip time.
		/// </summary>
		Successful,
		/// <summary>
		/// The configured service type is not supported.
		/// </summary>
		UnknownType,
		/// <summary>
		/// No webfile configured or file not found at given location.
		/// </summary>
		FileNotFound,
		/// <summary>
		/// The endpoint could no be found.
		/// </summary>
		EndpointNotFound,
		/// <summary>
		/// A failure has occurred while checking the connection.
		/// </summary>
		ConnectionFailed
	}
}
