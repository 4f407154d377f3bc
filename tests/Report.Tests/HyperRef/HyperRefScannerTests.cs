using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Zenlelio.WELVIREL.NGPS.Globals.Scanner;
using Zenlelio.WELVIREL.NGPS.HyperRef.Action;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;

namespace Report.Tests.HyperRef
{
	// Under Mono the scanner cannot list the engine's own actions: GetExportedTypes of Report.Framework
	// loads its WPF views and throws. Carrying an action out needs WPF as well (the execution context's
	// messenger, the report and its pages), so this checks the scanner's rule on an assembly without WPF.
	public class HyperRefScannerTests
	{
		/// <summary>The engine's scanner, kept to this test assembly (the element assemblies it also loads hold WPF types).</summary>
		private sealed class TestAssemblyHyperRefScanner : HyperRefScanner
		{
			protected override Assembly[] ScannableAssemblies => new[] { GetType().Assembly };
		}

		[Fact]
		public void ScannerFindsTheConcreteHyperlinkActionsOnly()
		{
			var found = new TestAssemblyHyperRefScanner().Scan();

			Assert.Contains(typeof(ConcreteTestAction), found);
			Assert.DoesNotContain(typeof(AbstractTestAction), found);
			Assert.All(found, t => Assert.True(t.IsSubclassOf(typeof(HyperRefAction))));
		}
	}

	public abstract class AbstractTestAction : HyperRefAction
	{
	}

	public sealed class ConcreteTestAction : AbstractTestAction
	{
		public override string Description => "test";

		public override Task ExecuteAsync(IHyperRefExecutionContext context, Notifier notifier, CancellationToken cancelToken) => Task.FromResult(true);
	}
}
