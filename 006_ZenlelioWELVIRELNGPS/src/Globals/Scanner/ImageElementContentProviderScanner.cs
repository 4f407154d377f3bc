/*
 * Collects concrete ImageElementContentProvider subclasses from this assembly, Report.Elements and
 * Editor that are explicitly marked browsable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Reflection;

namespace Zenlelio.WELVIREL.NGPS.Globals.Scanner
{
	public class ImageElementContentProviderScanner : Zenlelio.WELVIREL.PiWeb.Common.Reflection.Scanner
	{
		#region Properties

		protected override Assembly[] ScannableAssemblies => new []
		{
			GetType().Assembly,
			AppDomain.CurrentDomain.Load("Report.Elements"),
			AppDomain.CurrentDomain.Load("Editor")
		};

		#endregion

		#region Methods

		protected override Type[] ScanAssembly(Assembly assembly)
		{
			var result = new List<Type>();
			// GetTypes also returns non-public types, so internal providers are included.
			foreach (var type in assembly.GetTypes())
			{
				if (!type.IsAbstract && type.IsSubclassOf(typeof(ImageElementContentProvider)))
				{
					var brAttr = AttributeCache<BrowsableAttribute>.Get(type);
					// A type without BrowsableAttribute is skipped, so a provider must opt in with
					// Browsable(true).
					if (brAttr != null && brAttr.Browsable)
					{
						result.Add(type);
					}
				}
			}
			return result.ToArray();
		}
		#endregion
	}
}
