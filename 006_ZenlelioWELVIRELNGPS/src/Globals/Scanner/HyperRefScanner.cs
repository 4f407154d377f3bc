/*
 * Collects concrete, licensed HyperRefAction subclasses exported by this assembly and by a set of
 * optional assemblies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Zenlelio.WELVIREL.Globals.Features;
using Zenlelio.WELVIREL.NGPS.HyperRef.Action;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Reflection;

namespace Zenlelio.WELVIREL.NGPS.Globals.Scanner
{
	public class HyperRefScanner : Zenlelio.WELVIREL.PiWeb.Common.Reflection.Scanner
	{
		#region Properties

		protected override Assembly[] ScannableAssemblies
		{
			get
			{
				// This assembly is always first; an optional assembly that fails to load is logged
				// by TryLoadAssembly and left out, so the scan goes on with the rest.
				var result = new List<Assembly> { GetType().Assembly };
				result.AddIfNotNull(TryLoadAssembly("Report.Elements"));
				result.AddIfNotNull(TryLoadAssembly("Cmm"));
				result.AddIfNotNull(TryLoadAssembly("Report.Elements.Interactive"));
				result.AddIfNotNull(TryLoadAssembly("Report.Elements.Defect"));
				return result.ToArray();
			}
		}
		#endregion

		#region Methods

		private Assembly TryLoadAssembly(string name)
		{
			try
			{
				return AppDomain.CurrentDomain.Load(name);
			}
			catch (Exception ex)
			{
				Log.Error("Failed to load assembly " + name, ex);
			}

			// Reached only after a failed load; returning null lets AddIfNotNull drop the entry.
			return null;
		}

		protected override Type[] ScanAssembly(Assembly assembly)
		{
			return assembly.GetExportedTypes().Where(t => !t.IsAbstract && t.IsSubclassOf(typeof(HyperRefAction)) && PiWebFeatureSwitch.IsLicensed(t)).ToArray();
		}
		#endregion
	}
}
