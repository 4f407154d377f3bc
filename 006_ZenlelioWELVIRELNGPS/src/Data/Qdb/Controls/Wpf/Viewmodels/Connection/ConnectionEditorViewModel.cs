using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels.Connection
{
	/// <summary>
	/// Edits a database connection. Callers pass a copy and take <see cref="ViewModelBase{T}.Model"/>
	/// back only when the editor is confirmed.
	/// </summary>
	public class ConnectionEditorViewModel : ViewModelBase<DatabaseConnection>
	{
		private readonly IDatabaseFileHandling _DatabaseFileHandling;
		private readonly IQualityDatabaseFactory _QualityDatabaseFactory;
		private readonly DynamicDatabaseCreator _DynamicDatabaseCreator;
		private bool _IsReadonlyMode;

		public ConnectionEditorViewModel(DatabaseConnection model, IDatabaseFileHandling databaseFileHandling, IQualityDatabaseFactory qualityDatabaseFactory, DynamicDatabaseCreator dynamicDatabaseCreator = null)
			: base(model)
		{
			_DatabaseFileHandling = databaseFileHandling;
			_QualityDatabaseFactory = qualityDatabaseFactory;
			_DynamicDatabaseCreator = dynamicDatabaseCreator;
		}

		/// <summary>
		/// Shows the connection without letting it be changed.
		/// </summary>
		public bool IsReadonlyMode
		{
			get { return _IsReadonlyMode; }
			set { Set(ref _IsReadonlyMode, value); }
		}
	}
}
