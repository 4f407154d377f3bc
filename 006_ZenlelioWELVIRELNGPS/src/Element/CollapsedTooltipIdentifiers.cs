/*
 * Keeps a process-wide set of collapsed tooltip identifiers and a HideEmptyEntries flag, persisted
 * as XML in the user settings directory. The single instance loads the file when it is
 * constructed. A shared lock guards every read and change, and any real change sets a modified
 * flag. Dispose, or the finalizer, writes the file only when that flag is set. Read and write
 * errors are swallowed, so a missing or unreadable file leaves an empty set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zenlelio.WELVIREL.PiWeb.Common.Environment;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	public class CollapsedTooltipIdentifiers : IDisposable
	{
		public static CollapsedTooltipIdentifiers Instance { get; } = new CollapsedTooltipIdentifiers();

		private readonly string _TooltipFile;

		private readonly object _CriticalSection = new object();

		private readonly HashSet<string> _Entries = new HashSet<string>();

		private bool _IsModified;

		private bool _HideEmptyEntries;

		private CollapsedTooltipIdentifiers()
		{
			if (string.IsNullOrWhiteSpace(_TooltipFile))
			{
				_TooltipFile = Path.Combine(Directories.PiWebUserSettingsDir, "TooltipConfiguration.xml");
			}

			LoadFromFile();
			// Loading sets HideEmptyEntries through its setter, which marks the state modified, so
			// the flag is cleared to avoid rewriting an unchanged file.
			_IsModified = false;
		}

		public bool HideEmptyEntries
		{
			get
			{
				lock (_CriticalSection)
				{
					return _HideEmptyEntries;
				}
			}
			set
			{
				lock (_CriticalSection)
				{
					if (_HideEmptyEntries != value)
					{
						_HideEmptyEntries = value;
						_IsModified = true;
					}
				}
			}
		}

		public void Add(string item)
		{
			lock (_CriticalSection)
			{
				if (_Entries.Add(item))
				{
					_IsModified = true;
				}
			}
		}

		public void Remove(string item)
		{
			lock (_CriticalSection)
			{
				if (_Entries.Remove(item))
				{
					_IsModified = true;
				}
			}
		}

		public bool Contains(string item)
		{
			lock (_CriticalSection)
			{
				return _Entries.Contains(item);
			}
		}

		private void LoadFromFile()
		{
			if (!File.Exists(_TooltipFile))
			{
				return;
			}

			try
			{
				lock (_CriticalSection)
				{
					// Clears the set so the file contents replace whatever was held before.
					_Entries.Clear();
					using (FileStream stream = new FileStream(_TooltipFile, FileMode.Open))
					{
						Deserialize(stream);
					}
				}
			}
			// ReSharper disable once EmptyGeneralCatchClause
			catch
			{
			}
		}

		private void SaveFile()
		{
			lock (_CriticalSection)
			{
				if (!_IsModified)
				{
					return;
				}

				try
				{
					// FileMode.Create overwrites any existing file.
					using (FileStream stream = new FileStream(_TooltipFile, FileMode.Create))
					{
						Serialize(stream);
					}

					// Cleared only after a successful write, so a failed save stays pending for
					// the next Dispose.
					_IsModified = false;
				}
				// ReSharper disable once EmptyGeneralCatchClause
				catch
				{
				}
			}
		}

		private void Serialize(Stream stream)
		{
			using (Serializer serializer = Serializer.CreateXmlStreamSerializer(stream, null, ResourceHandling.Default, false))
			{
				serializer.PushNode("CollapsedTooltips");

				serializer.PushNode("Settings");

				SaveSettings(serializer);

				serializer.PopNode();
				
				foreach (string entry in _Entries)
				{
					serializer.WriteStringElement("Entry", entry);
				}

				serializer.PopNode();
			}
		}

		private void SaveSettings(IWritableNode node)
		{
			node.WriteBooleanElement("HideEmptyEntries", HideEmptyEntries);
		}

		private void Deserialize(Stream stream)
		{
			// Matches root children by name and ignores the rest, so Settings and Entry elements
			// may come in any order.
			foreach (IReadableNode item in Deserializer.CreateXmlStreamDeserializer(stream).ReadNodes())
			{
				switch (item.Name)
				{
					case "Entry":
						_Entries.Add(item.ReadStringElement());
						break;
					case "Settings":
						LoadSettings(item);
						break;
				}
			}
		}

		private void LoadSettings(IReadableNode rootNode)
		{
			foreach (IReadableNode subNode in rootNode.ReadNodes())
			{
				if (subNode.Name == "HideEmptyEntries")
				{
					HideEmptyEntries = subNode.ReadBooleanElement();
				}
			}
		}

		~CollapsedTooltipIdentifiers()
		{
			Dispose();
		}

		/// <summary>
		/// Can be called repeatedly; later calls write nothing until something changes again.
		/// </summary>
		public void Dispose()
		{
			SaveFile();
		}
	}
}
