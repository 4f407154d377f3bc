/*
 * Byte-sized flags that combine, so Prepare | Update is 3. Report.UpdatePage requests Prepare
 * first and then Update.
 */
using System;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb {
	[Flags]
	public enum RequestDataMode : byte {
		None = 0,
		Prepare = 1,
		Update = 2
	}
}
