/*
 * Finds the report element types offered in the toolbox by scanning this assembly and the named
 * element assemblies. It keeps exported, concrete Element subclasses that carry a description and
 * an icon, are toolbox-visible (unless hidden ones are requested) and are licensed, and sorts them
 * by description. The assembly list, filter and comparer are overrides of the base Scanner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Reflection;

namespace Zenlelio.WELVIREL.NGPS.Globals.Scanner
{
	public class ElementScanner : Zenlelio.WELVIREL.PiWeb.Common.Reflection.Scanner
	{
		#region Fields

		/// <summary>
		/// When true, IsVisible accepts every type regardless of its ToolboxVisibleAttribute.
		/// </summary>
		private readonly bool _IncludeHiddenElements;

		#endregion

		#region Constructor

		public ElementScanner(bool includeHiddenElements = false)
		{
			_IncludeHiddenElements = includeHiddenElements;
		}

		#endregion

		#region Properties

		protected override IComparer<Type> Comparer => new ElementComparer();

		/// <summary>
		/// Each get builds a new array and loads the assemblies by name, so an assembly that cannot
		/// be found makes Load throw instead of being skipped.
		/// </summary>
		protected override Assembly[] ScannableAssemblies => new []
		{
			GetType().Assembly,
			AppDomain.CurrentDomain.Load("Report.Elements"),
			AppDomain.CurrentDomain.Load("Report.Elements.Formplot"),
			AppDomain.CurrentDomain.Load("Report.Elements.Interactive"),
			AppDomain.CurrentDomain.Load("Report.Elements.ScriptedPlot"),
			AppDomain.CurrentDomain.Load("Report.Elements.Defect"),
			AppDomain.CurrentDomain.Load("Report.Elements.KpiPlot"),
			AppDomain.CurrentDomain.Load("Report.Elements.Audit"),
		};

		#endregion

		#region Methods

		protected override Type[] ScanAssembly(Assembly assembly)
		{
			return assembly.GetExportedTypes()
				.Where(IsSupportedElement)
				.Where(IsVisible)
				.Where(IsLicensed)
				.ToArray();
		}

		private static bool IsSupportedElement(Type type)
		{
			// IsSubclassOf excludes Element itself; the description must be declared on the type
			// itself (inherit false), while the icon may come from a base class.
			return !type.IsAbstract &&
				type.IsSubclassOf(typeof(Element.Element)) &&
				Attribute.IsDefined(type, typeof(I18NDescriptionAttribute), false) &&
				Attribute.IsDefined(type, typeof(IconAttribute));
		}

		private bool IsVisible(Type type)
		{
			// A type without ToolboxVisibleAttribute counts as hidden.
			return _IncludeHiddenElements || (AttributeCache<ToolboxVisibleAttribute>.Get(type)?.Visible ?? false);
		}

		private static bool IsLicensed(Type type)
		{
			var attributes = (LicenseAttribute[])type.GetCustomAttributes(typeof(LicenseAttribute), false);
			// No LicenseAttribute means licensed; only the first attribute found is consulted.
			return (attributes.Length == 0) || (attributes[0].IsLicensed);
		}

		private class ElementComparer : IComparer<Type>
		{
			public int Compare(Type x, Type y)
			{
				// Orders types by their localized description text.
				return I18NDescriptionAttribute.GetDescription(x).CompareTo(I18NDescriptionAttribute.GetDescription(y));
			}
		}

		#endregion
	}
}
