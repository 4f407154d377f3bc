// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Serialization.Xml.String2Type: turns types into stored names
// ("AssemblyName:Full.Type.Name") and back.
using System;
using System.Collections.Concurrent;
using System.IO;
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
				// The named assembly first, then those that hold it as a dotted part of their name (the hint "Elements"
				// stands for "Report.Elements" and the element assemblies "Report.Elements.Audit" ...), then all others.
				assemblies = assemblies
					.OrderBy(a => a.GetName().Name == assemblyName ? 0 : HasNamePart(a.GetName().Name, assemblyName) ? 1 : 2)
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
					// The assembly is not there; try those beside the program whose name holds the hint.
				}

				return FindInApplicationFolder(assemblyName, typeName);
			}

			return null;
		}

		private static bool HasNamePart(string name, string part)
		{
			return name.EndsWith("." + part, StringComparison.Ordinal) || name.IndexOf("." + part + ".", StringComparison.Ordinal) >= 0;
		}

		/// <summary>
		/// Loads, by name, the not yet loaded assemblies of the application folder whose name holds
		/// <paramref name="assemblyName"/> as a dotted part, and looks for the type in them.
		/// </summary>
		private static Type FindInApplicationFolder(string assemblyName, string typeName)
		{
			string[] files;
			try
			{
				files = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll");
			}
			catch (Exception)
			{
				return null;
			}

			var loaded = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name).ToList();
			foreach (var name in files.Select(Path.GetFileNameWithoutExtension).Where(n => HasNamePart(n, assemblyName) && !loaded.Contains(n)))
			{
				try
				{
					var type = Assembly.Load(name).GetType(typeName, false);
					if (type != null)
						return type;
				}
				catch (Exception)
				{
					// Not a loadable assembly; go on with the next one.
				}
			}

			return null;
		}
	}
}
