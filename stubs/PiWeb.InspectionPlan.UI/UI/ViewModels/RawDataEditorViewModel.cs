// Stand-in for the outside inspection plan UI library: the view model of the raw data editor, which lists the raw data (files) of an entity.
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.ViewModels
{
	/// <summary>What the raw data editor offers.</summary>
	[Flags]
	public enum RawDataEditorModes
	{
		None = 0,
		BrowseOnly = 1,
		Add = 2,
		EditFiles = 4,
		AddNewFile = 8,
		Save = 16,
		SaveAs = 32,
		Import = 64,
		Export = 128,
		DeletingAllowed = 256,
		EnableSchemaUpload = 512,
		EnableDefaultAction = 1024,
		EnableAdHocUpload = 2048
	}

	/// <summary>An action that the editor offers for raw data.</summary>
	public interface IRawDataActionItem
	{ }

	public class RawDataEditorViewModel : ViewModelBase
	{
		public RawDataEditorViewModel( RawDataModel model, RawDataTargetEntity target, string title, INotificationReceiver notifications, RawDataEditorModes modes, IEnumerable<IRawDataActionItem> actions = null )
		{
			Model = model ?? throw new ArgumentNullException( nameof( model ) );
			Target = target;
			Title = title;
			Notifications = notifications;
			Modes = modes;
			Actions = actions?.ToArray() ?? new IRawDataActionItem[ 0 ];
		}

		public RawDataModel Model { get; }

		public RawDataTargetEntity Target { get; }

		public string Title { get; }

		public INotificationReceiver Notifications { get; }

		public RawDataEditorModes Modes { get; }

		public IRawDataActionItem[] Actions { get; }
	}

	/// <summary>The view model of the dialog that asks for the name of a new part.</summary>
	public class PartCreateViewModel : ViewModelBase
	{
		private readonly string[] _ExistingNames;

		public PartCreateViewModel( IEnumerable<string> existingNames )
		{
			_ExistingNames = existingNames?.ToArray() ?? new string[ 0 ];
		}

		public string Name { get; set; } = string.Empty;

		/// <summary>How names are compared to the existing ones.</summary>
		public StringComparison StringComparison { get; set; } = StringComparison.Ordinal;

		/// <summary>The names of the siblings, which the new name must differ from.</summary>
		public IReadOnlyList<string> ExistingNames => _ExistingNames;
	}
}
