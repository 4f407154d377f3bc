// Stand-in for the outside file dialog messages of Zenlelio.WELVIREL.PiWeb.UI.Messaging: ask the view side to let the
// user pick files; the view answers through Respond, which calls the sender's callback.
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.IO;

namespace Zenlelio.WELVIREL.PiWeb.UI.Messaging
{
	public abstract class FileDialogMessage : IMessage
	{
		#region constructors

		protected FileDialogMessage(object sender)
		{
			Sender = sender;
		}

		#endregion

		#region properties

		public object Sender { get; }

		public string Title { get; set; }

		public string FileName { get; set; }

		public string InitialPath { get; set; }

		public IEnumerable<FileExtensionFilter> Filters { get; set; }

		#endregion

		#region methods

		/// <summary>
		/// Turns a filter text of the form "Description|*.ext1;*.ext2|Description2|*.ext3" into filters.
		/// </summary>
		public static FileExtensionFilter[] ToFileExtensionFilters(string filter, bool showExtensions)
		{
			var result = new List<FileExtensionFilter>();
			var parts = (filter ?? string.Empty).Split('|');
			for (var i = 0; i + 1 < parts.Length; i += 2)
				result.Add(new FileExtensionFilter(parts[i], parts[i + 1], showExtensions));

			return result.ToArray();
		}

		#endregion
	}

	public class OpenFileDialogMessage : FileDialogMessage
	{
		private readonly Action<bool?, string[]> _Callback;

		public OpenFileDialogMessage(Action<bool?, string[]> callback) : this(null, callback)
		{
		}

		public OpenFileDialogMessage(object sender, Action<bool?, string[]> callback) : base(sender)
		{
			_Callback = callback;
		}

		public bool MultiSelect { get; set; }

		public bool FoldersOnly { get; set; }

		public bool EnsureFileExists { get; set; }

		public bool EnsurePathExists { get; set; }

		public string DefaultFileName { get; set; }

		/// <summary>Called by the view side with the dialog result and the chosen files.</summary>
		public void Respond(bool? result, string[] files)
		{
			_Callback?.Invoke(result, files ?? new string[0]);
		}
	}

	public class SaveFileDialogMessage : FileDialogMessage
	{
		private readonly Action<bool?, string> _Callback;

		public SaveFileDialogMessage(Action<bool?, string> callback) : this(null, callback)
		{
		}

		public SaveFileDialogMessage(object sender, Action<bool?, string> callback) : base(sender)
		{
			_Callback = callback;
		}

		/// <summary>Called by the view side with the dialog result and the chosen file.</summary>
		public void Respond(bool? result, string file)
		{
			_Callback?.Invoke(result, file);
		}
	}
}
