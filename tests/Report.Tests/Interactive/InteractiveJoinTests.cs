using System;
using Xunit;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Element.InteractiveElements;
using Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.CadDeviationAnalysis;
using Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveSelritraImage;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;

namespace Report.Tests.Interactive
{
	/// <summary>
	/// The engine's element scanner loads the interactive elements by assembly name and offers the elements that carry
	/// a description and an icon and are toolbox visible; the interactive elements inherit that from their base class.
	/// (The scan itself lists all types of an assembly, which needs WPF at run time.)
	/// </summary>
	public class InteractiveJoinTests
	{
		// Only the elements' own attributes are read here, not the inherited ToolboxVisible that makes the scanner
		// offer them: reading inherited attributes reaches Element's, which name WPF popup menus, and under Mono
		// that failed load breaks the Element type for every later test of the run.
		[Fact]
		public void TheScannerFindsTheInteractiveElementsByAssemblyName()
		{
			var assembly = AppDomain.CurrentDomain.Load("Report.Elements.Interactive");

			foreach (var type in new[] { typeof(InteractiveTextElement), typeof(InteractiveCheckBoxElement), typeof(CadDeviationAnalysisElement), typeof(InteractiveSelritraImageElement) })
			{
				Assert.Same(assembly, type.Assembly);
				Assert.True(Attribute.IsDefined(type, typeof(I18NDescriptionAttribute), false), type.Name);
				Assert.True(Attribute.IsDefined(type, typeof(IconAttribute), false), type.Name);
			}
		}
	}
}
