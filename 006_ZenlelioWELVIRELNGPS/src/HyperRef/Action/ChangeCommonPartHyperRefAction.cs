/*
 * Rebinds the current page, or every page of the report, to a new common part of the inspection
 * plan. The target part is the stored Parent path, or, when none is set, one the user picks in a
 * parts-only path selection dialog. Each page then changes its binding and is asked to update only
 * when the binding actually changed. Parent, AllPages and ReplaceFullPath are written to and read
 * back from XML nodes, so the configuration persists with the report.
 */
namespace Zenlelio.WELVIREL.NGPS.HyperRef.Action
{
	using System;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using Zenlelio.WELVIREL.NGPS.Attributes;
	using Zenlelio.WELVIREL.NGPS.Element;
	using Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel;
	using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
	using Zenlelio.WELVIREL.PiWeb.Common.Localization;
	using Zenlelio.WELVIREL.NGPS.Data.Qdb.CadDataProvider;
	using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
	using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
	using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
	using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
	using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

	/// <summary>
	///     Action to set a new common part for a page
	/// </summary>
	[I18NDescription("Name", typeof(ChangeCommonPartHyperRefAction))]
	[HyperRefConfigurationEditor(typeof(ChangeCommonPartHyperRefActionViewModel), typeof(View.ChangeCommonPartHyperRefActionEditor))]
	public class ChangeCommonPartHyperRefAction : HyperRefAction
	{
		private readonly IInspectionPlanService _InspectionPlanService;
		private readonly ICadDataProvider _CadDataProvider;

		#region Constructors
		/// <summary>
		/// Both services are required, so a null argument fails here at construction instead of
		/// later inside ExecuteAsync.
		/// </summary>
		public ChangeCommonPartHyperRefAction(IInspectionPlanService inspectionPlanService, ICadDataProvider cadDataProvider)
		{
			_InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
			_CadDataProvider = cadDataProvider ?? throw new ArgumentNullException(nameof(cadDataProvider));
		}
		#endregion

		public bool AllPages { get; set; }
		public PathInformation Parent { get; set; }

		public bool ReplaceFullPath { get; set; }

		#region Public Properties
		public override string Description => ResourceHelper.Get<ChangeCommonPartHyperRefAction>("Name");

		/// <summary>
		/// Rebinding every page can take a while, so the long-running flag simply follows AllPages.
		/// </summary>
		public override bool IsLongRunning => this.AllPages;
		#endregion

		#region Public Methods

		public override Task ExecuteAsync(IHyperRefExecutionContext context, Notifier notifier, CancellationToken cancelToken)
		{
			try
			{
				// Without a connection the action returns a completed task and does nothing, not
				// even showing the dialog.
				if (!_InspectionPlanService.IsConnected)
				{
					return Task.FromResult(true);
				}

				var parentPath = this.Parent;
				if (parentPath == null)
				{
					//Show the search dialog
					var inspectionPlanModel = new FilteringInspectionPlanModel(_InspectionPlanService.InspectionPlanModel, new Data.Qdb.InspectionPlan.Filter.Filter())
					{
						ShowPartsOnly = true
					};

					var srcVM = new Data.Qdb.Controls.Wpf.Viewmodels.PathSelectionViewModel(inspectionPlanModel, _InspectionPlanService.Connection, LoginRequestHandlerFactory.CreateFromMessenger(context.Messenger), null, true)
					{
						Title = ResourceHelper.Get<ChangeCommonPartHyperRefAction>("SelectPartTitle")
					};

					// A null or false dialog result counts as cancelled and ends the action
					// without touching any page.
					var result = context.Messenger.RequestView(srcVM);
					if (!(result ?? false))
					{
						return Task.CompletedTask;
					}

					parentPath = srcVM.SelectedPath;
				}

				//Select the page to change
				var pages = new[] { context.Page };
				// By default only the page the action was run from is changed; AllPages replaces
				// it with an array of all the report's pages.
				if (this.AllPages)
				{
					pages = context.Report.Pages.ToArray();
				}

				//Set the new fixed data binding for the page
				foreach (var page in pages)
				{
					// ChangePageBinding reports whether anything changed, so pages whose binding
					// stays the same are not refreshed.
					if (page.ChangePageBinding(parentPath, this.ReplaceFullPath, _CadDataProvider))
					{
						page.RequestUpdate();
					}
				}
			}
			catch (Exception e)
			{
				// The error is logged and rethrown with the innermost exception's message, and the
				// caught exception is kept as the inner exception.
				Log.Error(ResourceHelper.Format<ChangeCommonPartHyperRefAction>("HyperRefError_Message", e.GetBaseException().Message), e);
				throw new Exception(ResourceHelper.Format<ChangeCommonPartHyperRefAction>("HyperRefError_Message", e.GetBaseException().Message), e);
			}

			return Task.FromResult(true);
		}

		public override string ToString(Element ownerElement)
		{
			if (this.Parent == null)
			{
				return this.Description;
			}

			// The result is the description followed by the path in parentheses, with the root
			// path shown as the localized RootPart text instead of its own string.
			var path = this.Parent.IsRoot ? ResourceHelper.Get<ChangeCommonPartHyperRefAction>("RootPart") : this.Parent.ToString();
			return this.Description + " (" + path + ")";
		}

		public override void Serialize(IWritableNode node)
		{
			base.Serialize(node);

			if (this.Parent != null)
			{
				// Each path element becomes a child "node" element, with its entity type in the
				// "type" attribute and its value as text; Deserialize reads this same shape back.
				node.PushNode(nameof(this.Parent));
				foreach (var pathElement in this.Parent)
				{
					node.PushNode("node");
					node.WriteEnumAttribute("type", pathElement.Type);
					node.WriteString(pathElement.Value);
					node.PopNode();
				}

				node.PopNode();
			}

			node.WriteBooleanElement(nameof(this.AllPages), this.AllPages);
			node.WriteBooleanElement(nameof(this.ReplaceFullPath), this.ReplaceFullPath);
		}

		public override bool Deserialize(IReadableNode node)
		{
			// The base class gets the first chance at each node; only nodes it does not handle are
			// matched here, and returning false marks the node as unknown.
			if (base.Deserialize(node))
			{
				return true;
			}

			switch (node.Name)
			{
				case nameof(this.AllPages):
					this.AllPages = node.ReadBooleanElement();
					return true;
				case nameof(this.ReplaceFullPath):
					this.ReplaceFullPath = node.ReadBooleanElement();
					return true;
				case nameof(this.Parent):
					// The elements are rebuilt in document order, so the path keeps the order in
					// which Serialize wrote it.
					var pathItems = node.ReadNodes().Select(pathNode => new PathElement(pathNode.ReadEnumAttribute<InspectionPlanEntity>("type"), pathNode.ReadStringElement()));
					this.Parent = new PathInformation(pathItems);
					return true;
				default:
					return false;
			}
		}
		#endregion
	}
}
