using System;
using System.Collections.Generic;
using System.IO;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Comparer.Measurement;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Element.Formplots;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Data;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Plot = Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Formplot;

namespace Report.Tests.Formplot
{
	/// <summary>
	/// Form plot files as the engine hands them to the part's provider: raw data fetched from the database, converted by
	/// <see cref="FormplotProvider"/>. The engine's fetch itself runs per report page and element, which need WPF at run
	/// time, so the provider is opened up for its two steps on fetched raw data (<see cref="OpenFormplotProvider"/>).
	/// </summary>
	internal static class FormplotFiles
	{
		public const string FormplotMimeType = "application/x-zenlelio-piweb-formplot";

		public static readonly string DataDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Formplot", "Data");

		/// <summary>A fresh directory for the files one test writes.</summary>
		public static string NewDirectory()
		{
			var directory = Path.Combine(Path.GetTempPath(), "formplot-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(directory);
			return directory;
		}

		/// <summary>The plot in the form plot file format.</summary>
		public static byte[] Write(Plot plot)
		{
			using (var stream = new MemoryStream())
			{
				plot.WriteTo(stream);
				return stream.ToArray();
			}
		}

		/// <summary>A file as the raw data service returns it, attached to the given entity.</summary>
		public static RawData Attachment(byte[] data, string fileName, string mimeType, RawDataTargetEntity target)
		{
			return new RawData(new RawDataInformation(target, 1) { FileName = fileName, MimeType = mimeType }, data);
		}

		public static RawData PartAttachment(byte[] data, string fileName, string mimeType = FormplotMimeType) =>
			Attachment(data, fileName, mimeType, RawDataTargetEntity.CreateForPart(Guid.NewGuid()));

		/// <summary>The provider with the engine's inspection plan and raw data services over an unconnected database.</summary>
		public static OpenFormplotProvider CreateProvider()
		{
			var service = new DataProviderInspectionPlanService(QualityDatabaseFactory.Instance);
			return new OpenFormplotProvider(service, new InspectionPlanModelBasedRawDataService(service.BaseModel));
		}
	}

	internal sealed class OpenFormplotProvider : FormplotProvider
	{
		public OpenFormplotProvider(IInspectionPlanLookupService inspectionPlanLookupService, IRawDataService rawDataService)
			: base(inspectionPlanLookupService, new NoDataBinding(), new NoMeasurements(), rawDataService)
		{
		}

		/// <summary>The items of a fetched file (no grouped measurement: the engine has one only for measurement raw data).</summary>
		public IReadOnlyCollection<FormplotItem> Convert(RawData data) => CreateAssetsFromRawData(data, null);

		/// <summary>The items of a file converted before, handed out again for another raw data target.</summary>
		public IEnumerable<FormplotItem> FromCache(RawDataInformation information, IEnumerable<FormplotItem> items) => UpdateCachedRawData(information, null, items);

		/// <summary>The engine's fetch uses these to pick the measurements; converting a file needs none of them.</summary>
		private sealed class NoDataBinding : IDataBindingService
		{
			public IReadOnlyList<IInspectionPlanEntity> GetEntities(IDataBindingSource dataBindingSource, bool sortEntities = false) => throw new NotSupportedException();
			public IReadOnlyList<IInspectionPlanEntity> GetParentParts(IDataBindingSource dataBindingSource) => throw new NotSupportedException();
		}

		private sealed class NoMeasurements : IMeasurementService
		{
			public event EventHandler<MeasurementValuesChangedEventArgs> MeasurementValuesChanged { add { } remove { } }
			public SearchCriteriaSelector[] SearchCriteriaSelectors => throw new NotSupportedException();
			public Measurement[] AllMeasurements => throw new NotSupportedException();
			public Measurement this[Guid measurementUuid] => throw new NotSupportedException();
			public IMeasurementViewCollection GetAllMeasurements(SearchCriteriaSelector selector) => throw new NotSupportedException();
			public bool ContainsData(SearchCriteriaSelector selector) => throw new NotSupportedException();
			public IMeasurementViewCollection GetMeasurements(IDataBindingSource dataBindingSource) => throw new NotSupportedException();
			public IMeasurementView GetCurrentMeasurement(IDataBindingSource dataBindingSource) => throw new NotSupportedException();
			public IMeasurementViewCollection GetMeasurementsByIndex(IDataBindingSource element, int? measurementIndex) => throw new NotSupportedException();
			public IMeasurementViewCollection GetFilteredMeasurements(SearchCriteriaSelector searchCriteriaSelector, List<IPlotDataFilter> measurementFilters, MeasurementComparer comparer) => throw new NotSupportedException();
		}
	}
}
