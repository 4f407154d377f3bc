using System;
using System.Collections;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS
{
	/// <summary>
	/// User defined name and value pairs of a page, read by the page information variable. Names
	/// are compared ignoring case.
	/// </summary>
	public class AdditionalPageInformation : IEnumerable<KeyValuePair<string, string>>, IExtendedSerializable
	{
		private readonly Dictionary<string, string> _Values = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

		/// <summary>
		/// Null for an unknown or null name.
		/// </summary>
		public string GetValue(string key)
		{
			if (key == null)
				return null;

			return _Values.TryGetValue(key, out var value) ? value : null;
		}

		/// <summary>
		/// Adds the pair or replaces the value of an existing name. A blank name is ignored.
		/// </summary>
		public void SetValue(string key, string value)
		{
			if (string.IsNullOrWhiteSpace(key))
				return;

			_Values[key] = value ?? string.Empty;
		}

		public void RemoveValue(string key)
		{
			if (key != null)
				_Values.Remove(key);
		}

		public void Clear()
		{
			_Values.Clear();
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
		{
			return _Values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#region IExtendedSerializable

		public void Serialize(IWritableNode node)
		{
			foreach (var pair in _Values)
			{
				node.PushNode("Information");
				node.WriteStringAttribute("Key", pair.Key);
				node.WriteString(pair.Value);
				node.PopNode();
			}
		}

		public bool Deserialize(IReadableNode node)
		{
			if (node.Name != "Information")
				return false;

			SetValue(node.ReadStringAttribute("Key"), node.ReadStringElement());
			return true;
		}

		/// <summary>
		/// Clears first, so reading into a used instance replaces its pairs.
		/// </summary>
		public void BeginDeserialization(Version version)
		{
			_Values.Clear();
		}

		public void EndDeserialization(Version version)
		{
		}

		#endregion
	}
}
