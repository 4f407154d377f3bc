// Stand-in for the connection library: remembered user names and passwords per database URL, kept for this session.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.Persistence
{
	public sealed class QdbLoginData
	{
		private static List<Entry> _Saved = new List<Entry>();

		private readonly List<Entry> _Entries = new List<Entry>();

		/// <summary>A copy of the entries last saved in this session.</summary>
		public static QdbLoginData LoadPasswordList()
		{
			var data = new QdbLoginData();
			data._Entries.AddRange(_Saved);
			return data;
		}

		public void SavePasswordList()
		{
			// A new list each time, so a list handed out by Load is never changed afterwards.
			_Saved = new List<Entry>(_Entries);
		}

		public string[] GetUserNamesForUri( string uri ) => _Entries.Where( e => Matches( e, uri ) ).Select( e => e.UserName ).ToArray();

		/// <summary>The last entry added for the URL, or null.</summary>
		public Entry GetEntryForUri( string uri ) => _Entries.LastOrDefault( e => Matches( e, uri ) );

		public string GetPassword( string uri, string userName ) => _Entries.LastOrDefault( e => Matches( e, uri ) && e.UserName == userName )?.Password;

		public void Add( string uri, string userName, string password )
		{
			Remove( uri, userName );
			_Entries.Add( new Entry( uri, userName, password ) );
		}

		public void Remove( string uri, string userName ) => _Entries.RemoveAll( e => Matches( e, uri ) && e.UserName == userName );

		private static bool Matches( Entry entry, string uri ) => string.Equals( entry.Uri, uri, StringComparison.OrdinalIgnoreCase );

		public sealed class Entry
		{
			public Entry( string uri, string userName, string password )
			{
				Uri = uri;
				UserName = userName;
				Password = password;
			}

			public string Uri { get; }

			public string UserName { get; }

			public string Password { get; }
		}
	}
}
