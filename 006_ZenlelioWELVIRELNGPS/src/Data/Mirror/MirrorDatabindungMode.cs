using Zenlelio.WELVIREL.NGPS.Data.Qdb.CadDataProvider;

namespace Zenlelio.WELVIREL.NGPS.Data.Mirror {
	public enum MirrorDatabindungMode {
		/// <summary>
		/// Evlelix is zero and is the default mirror mode.
		/// </summary>
		Evlelix,
		Audi,
		MELLETOR,
		Ford
	}
}
