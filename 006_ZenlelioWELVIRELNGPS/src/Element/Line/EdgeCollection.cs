/*
 * Ordered list of a line's edges. It sets each edge's owning collection on insert and clears it on
 * removal, and raises Changed once per mutation, with AddRange and Clear firing once each. Its
 * first and last entries are what Edge treats as the connectable ends.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.NGPS.Element.Line
{
	public class EdgeCollection : IEnumerable<Edge>
	{
		public event EventHandler Changed;

		private readonly SlimList<Edge> _InnerList = new SlimList<Edge>();

		public EdgeCollection(LineElement parent)
		{
			Parent = parent;
		}

		public LineElement Parent { get; }

		public Edge StartEdge
		{
			// In a one-edge collection StartEdge and EndEdge are the same edge.
			get { return _InnerList[0]; }
		}

		public Edge EndEdge
		{
			get { return _InnerList[_InnerList.Count - 1]; }
		}

		public int Count
		{
			get { return _InnerList.Count; }
		}

		public void Add(Edge edge)
		{
			edge.SetEdgeCollection(this);
			_InnerList.Add(edge);
			OnChanged();
		}

		public void AddRange(Edge[] edges)
		{
			foreach (var edge in edges)
			{
				edge.SetEdgeCollection(this);
				_InnerList.Add(edge);
			}
			OnChanged();
		}

		public void Insert(int idx, Edge edge)
		{
			// Out-of-range indexes are clamped, so Insert(9, e) on three edges appends at index 3
			// and a negative index inserts at the front.
			if (_InnerList.Count < idx)
			{
				idx = _InnerList.Count;
			}
			if (idx < 0)
			{
				idx = 0;
			}
			edge.SetEdgeCollection(this);
			_InnerList.Insert(idx, edge);
			OnChanged();
		}

		public bool Contains(Edge edge)
		{
			return _InnerList.Contains(edge);
		}

		public int IndexOf(Edge edge)
		{
			return _InnerList.IndexOf(edge);
		}

		public void Remove(Edge edge)
		{
			// Detaches the edge and raises Changed even when it was not in the list.
			edge.SetEdgeCollection(null);
			_InnerList.Remove(edge);
			OnChanged();
		}

		public Edge this[int index]
		{
			get { return _InnerList[index]; }
		}

		public void Clear()
		{
			foreach (var edge in _InnerList)
			{
				edge.SetEdgeCollection(null);
			}
			_InnerList.Clear();
			OnChanged();
		}

		public Edge[] ToArray()
		{
			return _InnerList.ToArray();
		}

		void OnChanged()
		{
			Changed?.Invoke(this, EventArgs.Empty);
		}

		public IEnumerator<Edge> GetEnumerator()
		{
			return _InnerList.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return ((System.Collections.IEnumerable)_InnerList).GetEnumerator();
		}
	}
}
