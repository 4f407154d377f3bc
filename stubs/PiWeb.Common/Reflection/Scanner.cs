// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Reflection.Scanner: finds types in a set of assemblies.
// Subclasses name the assemblies and pick the types of each; the result has no duplicates and is sorted by the subclass's
// comparer, where it gives one.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;

namespace Zenlelio.WELVIREL.PiWeb.Common.Reflection
{
	public abstract class Scanner
	{
		#region members

		protected static readonly ILog Log = LogManager.GetLogger(typeof(Scanner));

		private static readonly ConcurrentDictionary<Type, Type[]> Cache = new ConcurrentDictionary<Type, Type[]>();

		#endregion

		#region properties

		/// <summary>
		/// When set, the first result of a scanner class is kept and handed out again by later scans of that class.
		/// </summary>
		protected bool AllowCaching { get; set; }

		/// <summary>
		/// The assemblies to scan; the scanner's own assembly unless a subclass says otherwise.
		/// </summary>
		protected virtual Assembly[] ScannableAssemblies => new[] { GetType().Assembly };

		/// <summary>
		/// The order of the result; <see langword="null"/> keeps the order in which the types were found.
		/// </summary>
		protected virtual IComparer<Type> Comparer => null;

		#endregion

		#region methods

		protected abstract Type[] ScanAssembly(Assembly assembly);

		public Type[] Scan()
		{
			if (AllowCaching && Cache.TryGetValue(GetType(), out var cached))
				return cached.ToArray();

			var types = ScannableAssemblies
				.Where(a => a != null)
				.Distinct()
				.SelectMany(ScanAssembly)
				.Distinct()
				.ToList();

			var comparer = Comparer;
			if (comparer != null)
				types.Sort(comparer);

			var result = types.ToArray();
			if (AllowCaching)
				Cache[GetType()] = result;

			return result.ToArray();
		}

		#endregion
	}
}
