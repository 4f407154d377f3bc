using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Views.Connection
{
	/// <summary>
	/// Combo box of database connections; its comparer also orders the connection menus.
	/// </summary>
	public class ConnectionComboBox : ComboBox
	{
		/// <summary>
		/// Orders connections by their shown name; a preferred connection, if given, comes first.
		/// </summary>
		public class ConnectionComparer : IComparer<DatabaseConnection>
		{
			private readonly DatabaseConnection _Preferred;
			private readonly bool _Ascending;

			public ConnectionComparer(DatabaseConnection preferred, bool ascending)
			{
				_Preferred = preferred;
				_Ascending = ascending;
			}

			public int Compare(DatabaseConnection x, DatabaseConnection y)
			{
				if (ReferenceEquals(x, y))
					return 0;

				if (_Preferred != null)
				{
					if (Equals(x, _Preferred))
						return -1;
					if (Equals(y, _Preferred))
						return 1;
				}

				var result = StringComparer.CurrentCultureIgnoreCase.Compare(x?.ToString(), y?.ToString());
				return _Ascending ? result : -result;
			}
		}
	}
}
