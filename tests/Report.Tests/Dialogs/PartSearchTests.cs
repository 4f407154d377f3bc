using System;
using System.IO;
using System.Linq;
using Xunit;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Report.Tests.Dialogs
{
	// The part search dialog itself cannot be created under Mono (its tree view is WPF in an
	// ElementHost, and every dialog's constructor reaches Globals, whose type initializer reads WPF's
	// SystemParameters). This follows what it does on loading and on each typed text, without the view.
	public class PartSearchTests
	{
		private static readonly string DatabaseFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dialogs", "Data", "Parts.xml");

		/// <summary>The model the dialog builds in OnLoad, with its filter.</summary>
		private static FilteringInspectionPlanModel Load(Filter filter)
		{
			var model = new PartsOnlyInspectionPlanModel(QualityDatabaseFactory.Instance);
			model.Connect(new DatabaseConnection { DatabaseUrl = DatabaseFile }, LoginRequestHandlerFactory.CreateWithoutContext());
			return new FilteringInspectionPlanModel(model, filter) { HideFilteredItems = true, ShowPartsOnly = true, PathRestrictions = null };
		}

		/// <summary>The search the dialog's timer runs: text without a wildcard becomes a contains-search.</summary>
		private static string[] Search(FilteringInspectionPlanModel model, Filter filter, string typed)
		{
			filter.CharacteristicName = typed.IndexOf('*') < 0 ? "*" + typed + "*" : typed;
			return model.EnumerateDescendants(PathInformation.Root).Where(filter.IsDirectMatch).Select(e => e.Path.Name).OrderBy(n => n).ToArray();
		}

		[Fact]
		public void TypedTextFindsThePartsWhoseNameHoldsIt()
		{
			var filter = new Filter();
			var model = Load(filter);

			Assert.Equal(6, model.EnumerateDescendants(PathInformation.Root, EnumerationMode.OnlyParts).Count());
			Assert.Equal(new[] { "Bolt M10", "Bolt M8" }, Search(model, filter, "bolt"));
			// A wildcard typed by the user is taken as it stands.
			Assert.Equal(new[] { "Bolt M10", "Nut M10" }, Search(model, filter, "*m10"));
		}

		[Fact]
		public void AnEmptySearchTextMatchesEveryPart()
		{
			var filter = new Filter();
			var model = Load(filter);

			// The dialog then highlights nothing and only opens the root.
			Assert.Equal(model.EnumerateDescendants(PathInformation.Root).Count(), Search(model, filter, "").Length);
		}
	}
}
