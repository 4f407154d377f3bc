using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.MathTools;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Controls.Wizard.Steps.PrintOptions
{
	/// <summary>
	/// Describes the viewmodel of a landscape report or a table report.
	/// </summary>
	public class ReportMetaDataViewModel : ViewModelBase<BackgroundReportMetadata>
	{
		#region Fields

		/// <summary>
		/// Cached so the command, and the CanExecute state bound to it, keep the same instance.
		/// </summary>
		private ICommand _ShowInExplorerCommand;

		#endregion // Fields

		#region Construction

		/// <summary>
		/// Creates a new instance of <see cref="ReportMetaDataViewModel"/>.
		/// </summary>
		/// <param name="model"> Raw model data. </param>
		/// <param name="reportType"> Only landscape reports can be show in the file explorer. The file will be null on table reports. </param>
		public ReportMetaDataViewModel( BackgroundReportMetadata model, ReportType reportType )
			: base( model )
		{
			ReportType = reportType;
			// A weak handler, so the model does not keep this view model alive. The empty property
			// name tells bindings that every property has changed.
			WeakEventManager<BackgroundReportMetadata, EventArgs>.AddHandler( model, nameof( BackgroundReportMetadata.Changed ), ( sender, args ) => { RaisePropertyChanged( string.Empty ); } );
		}

		#endregion // Construction

		#region Commands

		/// <summary>
		/// Represents a <see cref="RelayCommand"/> to show a given landscape report in file explorer.
		/// </summary>
		public ICommand ShowInExplorerCommand => _ShowInExplorerCommand ?? ( _ShowInExplorerCommand = new RelayCommand( ExecuteShowInExplorer, CanShowInExplorer ) );

		#endregion // Commands

		#region Properties

		/// <summary>
		/// If still true, thumbnail etc. is being loaded.
		/// </summary>
		public bool IsProcessing => Model.IsProcessing;

		/// <summary>
		/// Gets the report author.
		/// </summary>
		public string Author => string.IsNullOrWhiteSpace( Model.ReportAttributes?.Creator ) ? ResourceHelper.Get<ReportMetaDataViewModel>( "Unknown" ) : Model.ReportAttributes.Creator;

		/// <summary>
		/// Gets the creation date.
		/// </summary>
		public DateTime? CreationDate => Model.ReportAttributes?.Created;

		/// <summary>
		/// Gets the file path of the report.
		/// </summary>
		public string FilePath => ReportType == ReportType.Landscape ? Model.ReportPath : null;

		/// <summary>
		/// Gets the last editor. This is who saved the report last.
		/// </summary>
		public string LastEditor => string.IsNullOrWhiteSpace( Model.ReportAttributes?.LastModifiedBy ) ? ResourceHelper.Get<ReportMetaDataViewModel>( "Unknown" ) : Model.ReportAttributes.LastModifiedBy;

		/// <summary>
		/// Gets the modification date.
		/// </summary>
		public DateTime? ModificationDate => Model.ReportAttributes?.LastModified;

		/// <summary>
		/// Gets the name of the report.
		/// </summary>
		public string Name => Model.ReportAttributes?.GetLocalizedReportDisplayName() ?? Path.GetFileName( Model.ReportPath );

		/// <summary>
		/// Gets the number of pages in the report.
		/// </summary>
		public int? NumberOfPages => Model.ReportAttributes?.PageDescriptions.Length;

		/// <summary>
		/// Gets the <see cref="ReportType"/> of the report.
		/// </summary>
		public ReportType ReportType { get; }

		/// <summary>
		/// Gets the file size of the report.
		/// </summary>
		public string Size => Model.FileSize == null ? "Unknown" : FileSize.BytesToString( Model.FileSize.Value );

		/// <summary>
		/// Gets the thumbnail of the report.
		/// </summary>
		public BitmapImage Thumbnail => Model.Thumbnail;

		public bool HasError => Model.HasError;

		public bool IsExisting => Model.IsExisting;

		/// <summary>
		/// A blank description is returned as null, so the view can treat "no description" in one
		/// way.
		/// </summary>
		public string Description
		{
			get
			{
				var localizedDescription = Model.ReportAttributes?.GetLocalizedReportDescription();
				if( string.IsNullOrWhiteSpace( localizedDescription ) == false )
				{
					return localizedDescription;
				}

				return null;
			}
		}

		#endregion // Properties

		#region Methods

		/// <summary>
		/// Checks the disk on every query. This is false for table reports, whose path is null.
		/// </summary>
		private bool CanShowInExplorer()
		{
			return File.Exists( Model.ReportPath );
		}

		private void ExecuteShowInExplorer()
		{
			if( CanShowInExplorer() == false )
			{
				return;
			}

			// Starts the Windows explorer with /select so the file is shown highlighted inside its
			// folder. The path is put in quotes because it may contain spaces.
			System.Diagnostics.Process.Start( Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.Windows ), "explorer.exe" ), "/select,\"" + Model.ReportPath + "\"" );
		}

		#endregion // Methods
	}
}
