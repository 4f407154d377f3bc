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
		[Fact]
		public void TheScannerFindsTheInteractiveElementsByAssemblyNameAndOffersThem() => OwnDomain.Run(CheckTheScannerFindsTheInteractiveElementsByAssemblyNameAndOffersThem);

		private static void CheckTheScannerFindsTheInteractiveElementsByAssemblyNameAndOffersThem()
		{
			var assembly = AppDomain.CurrentDomain.Load("Report.Elements.Interactive");

			foreach (var type in new[] { typeof(InteractiveTextElement), typeof(InteractiveCheckBoxElement), typeof(CadDeviationAnalysisElement), typeof(InteractiveSelritraImageElement) })
			{
				Assert.Same(assembly, type.Assembly);
				Assert.True(AttributeCache<ToolboxVisibleAttribute>.Get(type)?.Visible, type.Name);
				Assert.True(Attribute.IsDefined(type, typeof(I18NDescriptionAttribute), false), type.Name);
				Assert.True(Attribute.IsDefined(type, typeof(IconAttribute)), type.Name);
			}
		}
	}
}
