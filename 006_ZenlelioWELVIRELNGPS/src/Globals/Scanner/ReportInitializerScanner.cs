/*
 * Collects concrete IReportInitializer implementations exported by this assembly and three report
 * element assemblies, with the base class's AllowCaching flag set in the constructor.
 */
using System;
using System.Linq;
using System.Reflection;
using Zenlelio.WELVIREL.PiWeb.Common.Reflection;

namespace Zenlelio.WELVIREL.NGPS.Globals.Scanner
{
	public class ReportInitializerScanner : Zenlelio.WELVIREL.PiWeb.Common.Reflection.Scanner
	{
		#region Constructor

		public ReportInitializerScanner()
		{
			AllowCaching = true;
		}

		#endregion

		#region Properties

		protected override Assembly[] ScannableAssemblies => new []
		{
			GetType().Assembly,
			AppDomain.CurrentDomain.Load("Report.Elements"),
			AppDomain.CurrentDomain.Load("Report.Elements.Defect"),
			AppDomain.CurrentDomain.Load("Report.Elements.Formplot")
		};

		#endregion

		#region Methods

		protected override Type[] ScanAssembly(Assembly assembly)
		{
			// Interfaces count as abstract in reflection, so IReportInitializer and interfaces
			// derived from it are excluded along with abstract classes.
			return assembly.GetExportedTypes().Where(t => !t.IsAbstract && typeof(IReportInitializer).IsAssignableFrom(t)).ToArray();
		}
		#endregion
	}
}
