// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Util.ClipboardSecure: the clipboard, tried again a few
// times while another program holds it; when it stays unreachable, reading gives nothing and writing is skipped.
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace Zenlelio.WELVIREL.PiWeb.UI.Util
{
	public static class ClipboardSecure
	{
		private const int Attempts = 5;
		private static readonly TimeSpan RetryDelay = TimeSpan.FromMilliseconds(50);

		public static bool ContainsText() => Try(Clipboard.ContainsText, false);

		public static bool ContainsData(string format) => Try(() => Clipboard.ContainsData(format), false);

		public static string GetText() => Try(Clipboard.GetText, string.Empty);

		public static object GetData(string format) => Try(() => Clipboard.GetData(format), null);

		public static IDataObject GetDataObject() => Try(Clipboard.GetDataObject, null);

		public static void SetText(string text) => Try(() => Clipboard.SetText(text ?? string.Empty));

		public static void SetData(string format, object data) => Try(() => Clipboard.SetData(format, data));

		public static void SetDataObject(object data) => Try(() => Clipboard.SetDataObject(data));

		public static void SetDataObject(object data, bool copy) => Try(() => Clipboard.SetDataObject(data, copy));

		private static void Try(Action action)
		{
			Try(() =>
			{
				action();
				return true;
			}, false);
		}

		private static T Try<T>(Func<T> function, T fallback)
		{
			for (var attempt = 1; ; attempt++)
			{
				try
				{
					return function();
				}
				catch (ExternalException) when (attempt < Attempts)
				{
					Thread.Sleep(RetryDelay);
				}
				catch (ExternalException)
				{
					return fallback;
				}
			}
		}
	}
}
