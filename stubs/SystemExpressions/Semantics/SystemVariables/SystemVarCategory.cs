// Stand-in for the outside expression library: a named, ordered group of system variables.
namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables
{
	public class SystemVarCategory
	{
		public SystemVarCategory(string key, string name, int order = 0)
		{
			Key = key;
			Name = name;
			Order = order;
		}

		/// <summary>
		/// The identifier; categories with the same key are equal.
		/// </summary>
		public string Key { get; }

		/// <summary>
		/// The display name.
		/// </summary>
		public string Name { get; }

		public int Order { get; }

		public override bool Equals(object obj)
		{
			return obj is SystemVarCategory other && other.Key == Key;
		}

		public override int GetHashCode()
		{
			return Key?.GetHashCode() ?? 0;
		}

		public override string ToString()
		{
			return Name ?? Key;
		}
	}
}
