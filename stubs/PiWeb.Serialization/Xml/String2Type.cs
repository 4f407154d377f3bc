// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Serialization.Xml.String2Type: turns types into stored names
// ("AssemblyName:Full.Type.Name") and back.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml
{
	public static class String2Type
	{
		private static readonly ConcurrentDictionary<string, Type> Cache = new ConcurrentDictionary<string, Type>();

		/// <summary>
		/// Returns the stored name of <paramref name="type"/>: its full name, led by its assembly's name and a colon when
		/// <paramref name="withAssembly"/> is set.
		/// </summary>
		public static string TypeToString(Type type, bool withAssembly = true)
		{
			if (type == null)
				throw new ArgumentNullException(nameof(type));

			return withAssembly ? type.Assembly.GetName().Name + ":" + type.FullName : type.FullName;
		}

		/// <summary>
		/// Returns the type of a stored name, or <see langword="null"/> when no loaded or loadable assembly holds it. The
		/// assembly part is a hint: a type of the same full name in another assembly is found as well.
		/// </summary>
		public static Type StringToType(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;

			if (Cache.TryGetValue(name, out var cached))
				return cached;

			var type = Find(name);
			if (type != null)
				Cache[name] = type;

			return type;
		}

		private static Type Find(string name)
		{
			string assemblyName = null;
			var typeName = name;
			var separator = name.IndexOf(':');
			if (separator >= 0)
			{
				assemblyName = name.Substring(0, separator);
				typeName = name.Substring(separator + 1);
			}

			var type = Type.GetType(typeName, false);
			if (type != null)
				return type;

			var assemblies = AppDomain.CurrentDomain.GetAssemblies();
			if (assemblyName != null)
			{
				// The named assembly first, then those whose name ends with it, then all others.
				assemblies = assemblies
					.OrderBy(a => a.GetName().Name == assemblyName ? 0 : a.GetName().Name.EndsWith("." + assemblyName) ? 1 : 2)
					.ToArray();
			}

			foreach (var assembly in assemblies)
			{
				type = assembly.GetType(typeName, false);
				if (type != null)
					return type;
			}

			if (assemblyName != null)
			{
				try
				{
					return Assembly.Load(assemblyName).GetType(typeName, false);
				}
				catch (Exception)
				{
					// The assembly is not there; the type stays unknown.
				}
			}

			return null;
		}
	}
}
