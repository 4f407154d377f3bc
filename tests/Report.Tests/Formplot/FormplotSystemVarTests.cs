using System;
using Xunit;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars;
using Zenlelio.WELVIREL.NGPS.Element.Formplots;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;

namespace Report.Tests.Formplot
{
	/// <summary>
	/// The form plot system variable (Qdb.Property), as the expression stand-in describes and samples it, and the
	/// raw data its plots are fetched from. Its value needs the element that it is evaluated for and that element's page
	/// (WPF at run time): FormplotFileSystemVars.GetPropertyValue takes the first of the element's plots that has the
	/// property, which is followed through the code only.
	/// </summary>
	public class FormplotSystemVarTests
	{
		private static readonly PiWebSystemVarUserData NoElement = new PiWebSystemVarUserData((MeasurementDataUserData)null);

		private static FormplotSystemVar Variable(Func<SystemVar, object[], string> createDescription = null, Func<SystemVar, Zenlelio.WELVIREL.NGPS.Element.Element, int, SystemVarSampleValue[]> createSampleValues = null) =>
			new FormplotSystemVar("Qdb.Property", BasicSystemVarCategories.Global, "Form plot property", new FormplotConsumerOptions(), createDescription, createSampleValues);

		[Fact]
		public void TheDescriptionComesFromItsHandlerUnlessThatGivesNoneOrFails()
		{
			Assert.Equal("Operator", Variable((variable, arguments) => (string)arguments[0]).GetDescriptionText(new object[] { "Operator" }));
			Assert.Equal("Form plot property", Variable((variable, arguments) => null).GetDescriptionText(new object[0]));
			Assert.Equal("Form plot property", Variable((variable, arguments) => (string)arguments[0]).GetDescriptionText(new object[0]));
		}

		[Fact]
		public void SamplesComeFromItsFactoryWhichFailingGivesNone()
		{
			var sample = new SystemVarSampleValue("${Qdb.Property(\"Operator\")}", "Operator", "Anna", SystemVarOrderAttribute.Priority2000);

			Assert.False(Variable().HasSampleSystemVariables(NoElement));
			Assert.True(Variable(createSampleValues: (variable, element, index) => new[] { sample }).HasSampleSystemVariables(NoElement));
			Assert.Same(sample, Assert.Single(Variable(createSampleValues: (variable, element, index) => new[] { sample }).CreateSampleSystemVariables(NoElement)));
			Assert.Empty(Variable(createSampleValues: (variable, element, index) => throw new InvalidOperationException()).CreateSampleSystemVariables(NoElement));
		}

		[Fact]
		public void PlotsAreFetchedFromFormPlotFilesOfEveryKindOfEntity()
		{
			var options = new FormplotConsumerOptions();

			Assert.True(options.Matches("Bore.PLTX", "application/octet-stream"));
			Assert.True(options.Matches("formplotdata.xml", "text/xml"));
			Assert.True(options.Matches("Properties.prpx", "application/octet-stream"));
			Assert.True(options.Matches("Scan.dat", FormplotFiles.FormplotMimeType));
			Assert.False(options.Matches("Report.pdf", "application/pdf"));
			Assert.All(new[] { RawDataEntity.Part, RawDataEntity.Characteristic, RawDataEntity.Measurement, RawDataEntity.Value }, entity => Assert.True(options.Matches(entity)));
		}
	}
}
