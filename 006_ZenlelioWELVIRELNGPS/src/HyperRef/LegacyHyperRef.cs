using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.HyperRef.Action;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.HyperRef
{
	/// <summary>
	/// Reads the single "HyperRef" link of elements from files older than the action list. The
	/// old link held its settings as child nodes that the actions took over under the same names
	/// ("ReportPath", "PageNumber", "ApplySearchCriteria", "ApplyMselFile", "Msel", ...), so the
	/// kind of link follows from the names present, and the action reads the same nodes.
	/// </summary>
	public static class LegacyHyperRef
	{
		/// <summary>
		/// Creates the action that the old link stands for. A link that names no target becomes
		/// a page navigation without a page, which goes nowhere.
		/// </summary>
		public static HyperRefAction Deserialize(IReadableNode node)
		{
			if (node == null)
				throw new ArgumentNullException(nameof(node));

			var names = new HashSet<string>(node.ReadNodes().Where(n => !n.IsEmpty).Select(n => n.Name), StringComparer.Ordinal);

			var action = Create(GetActionType(names), node);
			node.Deserialize(action);

			return action;
		}

		private static Type GetActionType(ICollection<string> names)
		{
			if (names.Contains("ReportPath"))
				return typeof(ReportNavigationHyperRefAction);

			if (names.Contains("Application"))
				return typeof(ShellExecuteHyperRefAction);

			if (names.Contains("NavigationType"))
				return typeof(SimpleNavigationHyperRefAction);

			return typeof(PageNavigationHyperRefAction);
		}

		/// <summary>
		/// Actions that navigate need the report's services; they come, as for the action list,
		/// from the resolver of the deserialization.
		/// </summary>
		private static HyperRefAction Create(Type actionType, IReadableNode node)
		{
			var resolver = node.Context?.InstanceResolver;
			if (resolver != null)
				return (HyperRefAction)resolver.Resolve(actionType);

			if (actionType.GetConstructor(Type.EmptyTypes) == null)
				throw new InvalidOperationException($"The old hyperlink needs a {actionType.Name}, which can only be made while a report is read.");

			return (HyperRefAction)Activator.CreateInstance(actionType);
		}
	}
}
