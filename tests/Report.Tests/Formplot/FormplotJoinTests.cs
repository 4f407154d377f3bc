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
		public void TheScannersFindTheFormPlotElementsInitializerAndAssetProviderByAssemblyName()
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
					// the element's own attributes only: reading inherited ones reaches Element's, which name WPF popup
					// menus, and under Mono that failed load breaks the Element type for every later test of the run
					Assert.True(((ToolboxVisibleAttribute)Attribute.GetCustomAttribute(type, typeof(ToolboxVisibleAttribute), false))?.Visible, type.Name);
					Assert.True(Attribute.IsDefined(type, typeof(I18NDescriptionAttribute), false) && Attribute.IsDefined(type, typeof(IconAttribute), false), type.Name);
				});
		}
	}
}
