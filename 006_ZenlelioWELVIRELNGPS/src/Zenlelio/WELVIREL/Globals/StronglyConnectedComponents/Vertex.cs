using System.Collections.Generic;

namespace Zenlelio.WELVIREL.Globals.StronglyConnectedComponents
{
	/// <summary>
	/// A node of a dependency graph: a value and the vertices it depends on.
	/// </summary>
	public class Vertex<T>
	{
		public T Value { get; set; }

		public List<Vertex<T>> Dependencies { get; } = new List<Vertex<T>>();

		// Working state of StronglyConnectedComponentFinder; -1 means not visited yet.
		internal int Index = -1;
		internal int LowLink;
	}
}
