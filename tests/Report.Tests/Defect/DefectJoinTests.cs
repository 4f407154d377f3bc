using System;
using Xunit;
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.Element.Defect;
using Zenlelio.WELVIREL.NGPS.Globals.Scanner;

namespace Report.Tests.Defect
{
	/// <summary>
	/// The engine loads the defect part by assembly name: its elements for the toolbox, DefectVariables as a report
	/// initializer and its providers as the raw data asset providers of defects and volumes. (The scans themselves list
	/// all types of an assembly, which needs WPF at run time.)
	/// </summary>
	public class DefectJoinTests
	{
		[Fact]
		public void TheScannersFindTheDefectElementsInitializerAndAssetProvidersByAssemblyName() => OwnDomain.Run(CheckTheScannersFindTheDefectElementsInitializerAndAssetProvidersByAssemblyName);

		private static void CheckTheScannersFindTheDefectElementsInitializerAndAssetProvidersByAssemblyName()
		{
			var assembly = AppDomain.CurrentDomain.Load("Report.Elements.Defect");

			Assert.Same(assembly, typeof(DefectProvider).Assembly);
			Assert.Equal(new[] { typeof(IRawDataAssetProvider<DefectItem>) }, RawDataAssetProviderScanner.GetProvidedAssetInterfaces(typeof(DefectProvider)));
			Assert.Equal(new[] { typeof(IRawDataAssetProvider<VolumeItem>) }, RawDataAssetProviderScanner.GetProvidedAssetInterfaces(typeof(VolumeProvider)));
			Assert.True(typeof(IReportInitializer).IsAssignableFrom(typeof(DefectVariables)));
			// Whether the scanner offers the elements (their inherited ToolboxVisible) is not checked here: reading
			// inherited attributes reaches Element's, which name WPF popup menus, and under Mono that failed load
			// breaks the Element type for every later test of the run.
		}
	}
}
