// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Localization.ResourceHelper: looks up the localized text
// of a key in the string resources named after a type ("Full.Type.Name.resources" in the type's assembly). Where no text
// exists, the key itself is the answer.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace Zenlelio.WELVIREL.PiWeb.Common.Localization
{
	public static class ResourceHelper
	{
		#region members

		private static readonly ConcurrentDictionary<Type, ResourceManager> ResourceManagers = new ConcurrentDictionary<Type, ResourceManager>();

		#endregion

		#region methods

		/// <summary>
		/// Returns the text of <paramref name="key"/> for the current UI culture, or <paramref name="key"/> where there is none.
		/// </summary>
		public static string Get(Type type, string key)
		{
			return Lookup(type, key, CultureInfo.CurrentUICulture) ?? key;
		}

		public static string Get<T>(string key)
		{
			return Get(typeof(T), key);
		}

		/// <summary>
		/// Returns the culture independent text of <paramref name="key"/>, or <paramref name="key"/> where there is none.
		/// </summary>
		public static string GetInvariant(Type type, string key)
		{
			return Lookup(type, key, CultureInfo.InvariantCulture) ?? key;
		}

		/// <summary>
		/// Returns the text of <paramref name="key"/> with the placeholders filled by <paramref name="args"/>.
		/// </summary>
		public static string Format(Type type, string key, params object[] args)
		{
			var text = Get(type, key);
			if (args == null || args.Length == 0)
				return text;

			try
			{
				return string.Format(CultureInfo.CurrentCulture, text, args);
			}
			catch (FormatException)
			{
				return text;
			}
		}

		public static string Format<T>(string key, params object[] args)
		{
			return Format(typeof(T), key, args);
		}

		public static Stream GetEmbeddedResourceStream(Assembly assembly, string name)
		{
			return assembly.GetManifestResourceStream(name);
		}

		private static string Lookup(Type type, string key, CultureInfo culture)
		{
			if (type == null || key == null)
				return null;

			var manager = ResourceManagers.GetOrAdd(type, CreateResourceManager);
			try
			{
				return manager?.GetString(key, culture);
			}
			catch (MissingManifestResourceException)
			{
				return null;
			}
		}

		private static ResourceManager CreateResourceManager(Type type)
		{
			var baseName = type.FullName;
			try
			{
				if (!type.Assembly.GetManifestResourceNames().Contains(baseName + ".resources"))
					return null;
			}
			catch (NotSupportedException)
			{
				// Dynamic assemblies carry no resources.
				return null;
			}

			return new ResourceManager(baseName, type.Assembly);
		}

		#endregion
	}
}
