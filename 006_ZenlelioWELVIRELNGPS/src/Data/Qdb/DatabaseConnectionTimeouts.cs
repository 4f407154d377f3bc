/*
 * Holds the process-wide connection timeouts, set once in the static constructor. The built-in
 * defaults are 5 minutes, 5 seconds and 15 seconds, and each is replaced by the configured value
 * in milliseconds when that value is positive. For example, a configured DefaultTestTimeout of
 * 2000 gives 2 seconds, while 0 or a negative number keeps 5 seconds.
 */
using System;
using log4net;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	public static class DatabaseConnectionTimeouts
	{
		public static readonly TimeSpan DefaultTimeout;
		public static readonly TimeSpan DefaultTestTimeout;
		public static readonly TimeSpan DefaultPkiTestTimeout;

		static DatabaseConnectionTimeouts()
		{
			DefaultTimeout = TimeSpan.FromMinutes(5);
			DefaultTestTimeout = TimeSpan.FromSeconds(5);
			DefaultPkiTestTimeout = TimeSpan.FromSeconds(15);

			try
			{
				DefaultTimeout = QdbConfiguration.Configuration.DefaultTimeout > 0
					? TimeSpan.FromMilliseconds(QdbConfiguration.Configuration.DefaultTimeout)
					: DefaultTimeout;

				DefaultTestTimeout = QdbConfiguration.Configuration.DefaultTestTimeout > 0
					? TimeSpan.FromMilliseconds(QdbConfiguration.Configuration.DefaultTestTimeout)
					: DefaultTestTimeout;

				DefaultPkiTestTimeout = QdbConfiguration.Configuration.DefaultPkiTestTimeout > 0
					? TimeSpan.FromMilliseconds(QdbConfiguration.Configuration.DefaultPkiTestTimeout)
					: DefaultPkiTestTimeout;
			}
			catch (Exception ex)
			{
				// A configuration failure is only logged at debug level. Timeouts overridden
				// before the exception keep their configured values, and the rest keep the
				// defaults.
				LogManager.GetLogger(nameof(DatabaseConnectionTimeouts)).Debug("Configuration error:", ex);
			}
		}
	}
}
