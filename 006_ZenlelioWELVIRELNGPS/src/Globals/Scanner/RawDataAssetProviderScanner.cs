using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Zenlelio.WELVIREL.NGPS.Data.RawData;

namespace Zenlelio.WELVIREL.NGPS.Globals.Scanner
{
	/// <summary>
	/// Finds the raw data asset providers of the framework and of the element assemblies.
	/// </summary>
	public class RawDataAssetProviderScanner : Zenlelio.WELVIREL.PiWeb.Common.Reflection.Scanner
	{
		#region Constructor

		public RawDataAssetProviderScanner()
		{
			AllowCaching = true;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Element assemblies that are not installed are skipped, so a missing one costs only its providers.
		/// </summary>
		protected override Assembly[] ScannableAssemblies => new[]
			{
				"Report.Elements",
				"Report.Elements.Formplot",
				"Report.Elements.Interactive",
				"Report.Elements.Defect",
				"Report.Elements.Audit"
			}
			.Select(TryLoad)
			.Prepend(GetType().Assembly)
			.ToArray();

		#endregion

		#region Methods

		protected override Type[] ScanAssembly(Assembly assembly)
		{
			return assembly.GetExportedTypes().Where(t => !t.IsAbstract && !t.IsGenericTypeDefinition && GetProvidedAssetInterfaces(t).Any()).ToArray();
		}

		/// <summary>
		/// The typed provider interfaces (<see cref="IRawDataAssetProvider{TItem}"/>) that <paramref name="providerType"/> implements.
		/// </summary>
		public static IEnumerable<Type> GetProvidedAssetInterfaces(Type providerType)
		{
			return providerType.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IRawDataAssetProvider<>));
		}

		private static Assembly TryLoad(string assemblyName)
		{
			try
			{
				return AppDomain.CurrentDomain.Load(assemblyName);
			}
			catch (FileNotFoundException)
			{
				return null;
			}
		}

		#endregion
	}
}
