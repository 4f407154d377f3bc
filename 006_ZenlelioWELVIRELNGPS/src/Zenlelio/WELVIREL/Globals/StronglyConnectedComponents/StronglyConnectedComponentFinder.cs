using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.Globals.StronglyConnectedComponents
{
	/// <summary>
	/// Splits a dependency graph into its strongly connected components (Tarjan's algorithm), which shows the
	/// cycles in it.
	/// </summary>
	public class StronglyConnectedComponentFinder<T>
	{
		private List<StronglyConnectedComponent<T>> _Components;
		private Stack<Vertex<T>> _Stack;
		private int _Index;

		/// <summary>
		/// Returns every component of the graph; a component that <see cref="StronglyConnectedComponent{T}.IsCycle"/>
		/// or <see cref="StronglyConnectedComponent{T}.HasSelfReference"/> is a cycle.
		/// </summary>
		public IList<StronglyConnectedComponent<T>> DetectCycle(IEnumerable<Vertex<T>> graph)
		{
			if (graph == null)
				throw new ArgumentNullException(nameof(graph));

			_Components = new List<StronglyConnectedComponent<T>>();
			_Stack = new Stack<Vertex<T>>();
			_Index = 0;

			foreach (var vertex in graph)
				vertex.Index = -1;
			foreach (var vertex in graph)
			{
				if (vertex.Index < 0)
					StrongConnect(vertex);
			}

			return _Components;
		}

		private void StrongConnect(Vertex<T> vertex)
		{
			vertex.Index = _Index;
			vertex.LowLink = _Index;
			_Index++;
			_Stack.Push(vertex);

			foreach (var dependency in vertex.Dependencies)
			{
				if (dependency.Index < 0)
				{
					StrongConnect(dependency);
					vertex.LowLink = Math.Min(vertex.LowLink, dependency.LowLink);
				}
				else if (_Stack.Contains(dependency))
				{
					vertex.LowLink = Math.Min(vertex.LowLink, dependency.Index);
				}
			}

			if (vertex.LowLink != vertex.Index)
				return;

			var component = new StronglyConnectedComponent<T>();
			Vertex<T> member;
			do
			{
				member = _Stack.Pop();
				component.Add(member);
			}
			while (member != vertex);
			_Components.Add(component);
		}
	}
}
