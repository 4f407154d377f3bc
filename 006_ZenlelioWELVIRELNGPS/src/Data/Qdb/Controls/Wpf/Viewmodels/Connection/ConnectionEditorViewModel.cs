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
		/// The name of the edited connection.
		/// </summary>
		public string Name
		{
			get => Model.Name;
			set => Set(() => Model.Name, value);
		}

		/// <summary>
		/// The address (URL or file path) of the database the edited connection leads to.
		/// </summary>
		public string Url
		{
			get => Model.DatabaseUrl;
			set => Set(() => Model.DatabaseUrl, value);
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
