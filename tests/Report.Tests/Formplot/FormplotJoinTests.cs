using System;
using Xunit;
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.Element.Formplots;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Data;
using Zenlelio.WELVIREL.NGPS.Globals.Scanner;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;

namespace Report.Tests.Formplot
{
	/// <summary>
	/// The engine loads the form plot part by assembly name (ElementScanner, ReportInitializerScanner and
	/// RawDataAssetProviderScanner): its elements for the toolbox, FormplotFileSystemVars as a report initializer and
	/// FormplotProvider as the raw data asset provider of form plots. (The scans themselves list all types of an
	/// assembly, which needs WPF at run time.)
	/// </summary>
	public class FormplotJoinTests
	{
		[Fact]
		public void TheScannersFindTheFormPlotElementsInitializerAndAssetProviderByAssemblyName() => OwnDomain.Run(CheckTheScannersFindTheFormPlotElementsInitializerAndAssetProviderByAssemblyName);

		private static void CheckTheScannersFindTheFormPlotElementsInitializerAndAssetProviderByAssemblyName()
		{
			var assembly = AppDomain.CurrentDomain.Load("Report.Elements.Formplot");

			Assert.Same(assembly, typeof(FormplotProvider).Assembly);
			Assert.Equal(new[] { typeof(IRawDataAssetProvider<FormplotItem>) }, RawDataAssetProviderScanner.GetProvidedAssetInterfaces(typeof(FormplotProvider)));
			Assert.True(typeof(IReportInitializer).IsAssignableFrom(typeof(FormplotFileSystemVars)));
			Assert.All(new[]
				{
					typeof(AxialityplotElement), typeof(BorepatternplotElement), typeof(CircleplotElement), typeof(CircleprofileplotElement),
					typeof(CurveplotElement), typeof(CylinderplotElement), typeof(FilletPlotElement), typeof(FlushAndGapPlotElement),
					typeof(FourierplotElement), typeof(LineplotElement), typeof(PitchplotElement), typeof(PlaneplotElement),
					typeof(RoughnessplotElement), typeof(SurfaceLineplotElement)
				},
				type =>
				{
					Assert.True(AttributeCache<ToolboxVisibleAttribute>.Get(type)?.Visible, type.Name);
					Assert.True(Attribute.IsDefined(type, typeof(I18NDescriptionAttribute), false) && Attribute.IsDefined(type, typeof(IconAttribute)), type.Name);
				});
		}
	}
}
