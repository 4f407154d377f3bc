using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using TabControl = System.Windows.Controls.TabControl;
using TabItem = System.Windows.Controls.TabItem;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.Label;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.Globals.Scanner;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.Report.GaugeSupport;

namespace ReportHost
{
	/// <summary>
	/// The start of the report program: opens the report file named on the command line (or a new report) with the
	/// engine, on the measurement data of SampleData.xml beside the program, prints what it opened and shows its pages.
	/// "ReportHost --make-sample FILE" writes the sample report instead.
	/// </summary>
	internal static class Program
	{
		[STAThread]
		private static int Main(string[] args)
		{
			var connection = new DatabaseConnection { Name = "Sample", DatabaseUrl = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleData.xml") };
			var fileName = args.LastOrDefault();
			Console.WriteLine($"Report: {fileName ?? "(new)"}, data: {connection.DatabaseUrl}");

			try
			{
				var context = CreateContext();
				if (args.Length == 2 && args[0] == "--make-sample")
				{
					MakeSample(context, connection, fileName);
					return 0;
				}

				var report = fileName != null ? Report.LoadFrom(context, fileName, initializeDataProvider: false) : new Report(context);
				report.DataProvider.Initialize(connection, null, LoginRequestHandlerFactory.CreateWithoutContext());
				Print(report);
				ShowPages(report);
				return 0;
			}
			catch (Exception e) when (NeedsWpf(e))
			{
				Console.WriteLine($"Stopped where WPF is needed, which does not run here: {e.GetBaseException().Message}");
				return 1;
			}
		}

		/// <summary>
		/// The services of the host: the stand-in measurement database, the raw data asset providers of the elements and
		/// a gauge service without devices.
		/// </summary>
		private static ReportContext CreateContext()
		{
			var context = ReportContext.CreateForCurrentDispatcher();
			return new ReportContext(context.Dispatcher, context.DatabaseFileHandling, context.QualityDatabaseFactory, new RawDataAssetProviderFactory(), new NoDeviceGaugeServiceFactory())
				.With(QualityDatabaseFactory.Instance);
		}

		private static void Print(Report report)
		{
			Console.WriteLine("Elements offered:");
			foreach (var type in new ElementScanner().Scan())
				Console.WriteLine($"  {type.FullName} ({I18NDescriptionAttribute.GetDescription(type)})");

			foreach (var page in report.Pages)
			{
				report.UpdatePage(page, null, CancellationToken.None);
				Console.WriteLine($"Page {page.PageIndex + 1}: {page.PageDescription}");
				foreach (var element in page.FindAll<Element>(true))
					Console.WriteLine(element is ILabelElement label ? $"  {element.GetType().Name}: {label.Text} = {label.Value}" : $"  {element.GetType().Name}");
			}
		}

		/// <summary>
		/// Needs WPF: a window with the pages, each in the engine's page viewer.
		/// </summary>
		private static void ShowPages(Report report)
		{
			var tabs = new TabControl { ItemsSource = report.Pages.Select(page => new TabItem { Header = page.PageDescription, Content = new WpfPageViewer { Page = page } }).ToArray() };
			new Application().Run(new Window { Title = report.FileName ?? "Report", Content = tabs });
		}

		/// <summary>
		/// Writes the sample report: one page with a label of report variables and one bound to the part in the sample data.
		/// </summary>
		private static void MakeSample(ReportContext context, DatabaseConnection connection, string fileName)
		{
			var report = new Report(context);
			report.DataProvider.Initialize(connection, null, LoginRequestHandlerFactory.CreateWithoutContext());
			var page = report.ServiceContainer.InstanceResolver.Resolve<Page>();
			report.Pages.Add(page);
			page.Content.Children.Add(CreateLabel(report, "${PageXOfYPages}", null, 20));
			page.Content.Children.Add(CreateLabel(report, "${Qdb.InspectionPlanEntity.Name}", new DataBinding(PathHelper.String2PartPathInformation("Shaft")), 30));
			report.Save(fileName, null);
		}

		private static LabelElement CreateLabel(Report report, string text, DataBinding dataBinding, double top)
		{
			var label = report.ServiceContainer.ElementResolver.Create<LabelElement>();
			ElementInitializer.InitializeElement(label);
			label.Transform.Location = new UnitPoint(new Point(20, top));
			label.Text = text;
			if (dataBinding != null)
				label.DataBinding = dataBinding;
			return label;
		}

		/// <summary>
		/// Mono has no PresentationCore/PresentationFramework: the types that use them fail to load.
		/// </summary>
		private static bool NeedsWpf(Exception e)
		{
			for (; e != null; e = e.InnerException)
			{
				if (e.Message.Contains("PresentationCore") || e.Message.Contains("PresentationFramework") || (e as ReflectionTypeLoadException)?.LoaderExceptions.Any(NeedsWpf) == true)
					return true;
			}

			return false;
		}
	}
}
