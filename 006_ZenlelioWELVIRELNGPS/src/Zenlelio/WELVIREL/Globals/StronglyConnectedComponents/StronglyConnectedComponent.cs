using System.Collections;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.Globals.StronglyConnectedComponents
{
	/// <summary>
	/// A set of vertices that all depend on each other, directly or through the others.
	/// </summary>
	public class StronglyConnectedComponent<T> : IEnumerable<Vertex<T>>
	{
		private readonly List<Vertex<T>> _Vertices = new List<Vertex<T>>();

		internal void Add(Vertex<T> vertex)
		{
			_Vertices.Add(vertex);
		}

		public int Count => _Vertices.Count;

		/// <summary>More than one vertex: the vertices depend on each other in a cycle.</summary>
		public bool IsCycle => _Vertices.Count > 1;

		/// <summary>A single vertex that depends on itself.</summary>
		public bool HasSelfReference => _Vertices.Count == 1 && _Vertices[0].Dependencies.Contains(_Vertices[0]);

		public IEnumerator<Vertex<T>> GetEnumerator()
		{
			return _Vertices.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
