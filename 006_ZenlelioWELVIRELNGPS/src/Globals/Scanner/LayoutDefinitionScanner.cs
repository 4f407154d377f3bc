/*
 * Collects every type assignable to LayoutDefinition in this assembly and the two layout
 * assemblies, as long as the type itself declares both a tooltip and a description attribute.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Zenlelio.WELVIREL.NGPS.Layout;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Reflection;

namespace Zenlelio.WELVIREL.NGPS.Globals.Scanner
{
	public class LayoutDefinitionScanner : Zenlelio.WELVIREL.PiWeb.Common.Reflection.Scanner
	{
		#region Properties

		protected override Assembly[] ScannableAssemblies => new []
		{
			GetType().Assembly,
			AppDomain.CurrentDomain.Load("Report.Elements"),
			AppDomain.CurrentDomain.Load("Report.Framework.Layouts")
		};
		#endregion

		#region Methods

		protected override Type[] ScanAssembly(Assembly assembly)
		{
			var result = new List<Type>();
			foreach (var candidate in assembly.GetTypes())
			{
				// IsAssignableFrom is also true for LayoutDefinition itself, and attributes
				// inherited from a base class do not count because inherit is false.
				if (typeof(LayoutDefinition).IsAssignableFrom(candidate) &&
				    Attribute.IsDefined(candidate, typeof(I18NTooltipAttribute), false) &&
				    Attribute.IsDefined(candidate, typeof(I18NDescriptionAttribute), false))
				{
					result.Add(candidate);
				}
			}

			return result.ToArray();
		}
		#endregion
	}
}
